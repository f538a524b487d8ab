using Synotec.Mobile.Models;

namespace Synotec.Mobile.Utils
{
    /// <summary>
    /// The older SQLite store. It is used for reading during migration and for the icon upgrade.
    /// </summary>
    public static class DeprecatedSqliteDbHelper
    {
        /// <summary>
        /// The version is written to dbversion.txt after the upgrades run. Raise it whenever a new
        /// upgrade step is added.
        /// </summary>
        private const int DBVERSION = 32; // Should be one ahead of the highest upgrade available (in UpgradeDatabase)
        private const string DBVERSION_NAME = "dbversion.txt"; 
        private const string DATABASE_NAME = "app.db";
        private const string USERDB_NAME = "users.db";
        private const int DBTIMEOUT = 1000; // Time in MS to wait for DB to become available
        private static DeprecatedSqliteSerializedConnection _singleUsersConn = null; // Shared connection for Users Db (SQLite is Thread Safe), usersTables are global 
        private static DeprecatedSqliteSerializedConnection _singleDbConn = null; // Shared connection for App Db (SQLite is Thread Safe)

        public static int InstalledVersion { get; private set; } // Version of Database on device
        public static string UsersDbPath { get; private set; } // After initialisation a readonly path to database used
        public static string AppDbPath { get; private set; } // After initialisation a readonly path to database used

        /// <summary>
        ///  Once users have registered this method will upgrade the db, once and only once
        /// </summary>
        public static void UpgradeInstalledVersion()
        {
            // The file stores DBVERSION, so a device that is already upgraded returns at once.
            if (InstalledVersion >= DBVERSION)
                return;

            // Devices at version 31 or lower, including fresh ones at 0, get the icon conversion.
            if (InstalledVersion <= 31)
                V430Upgrade();

            var dbVersion = System.IO.Path.Combine(AppConfig.FileSystem.UserRoot, DBVERSION_NAME);
            // The version is written even if V430Upgrade logged an error, so the upgrade never
            // runs twice.
            AppConfig.FileSystem.FileWriteText(dbVersion, DBVERSION.ToString(), false);
            InstalledVersion = DBVERSION;
        }

        /// <summary>
        /// Changes icons from integer to string (for 4.3.0) 
        /// </summary>
        private static void V430Upgrade()
        {
            // The order is significant, because a stored integer is an index into this list. For
            // example, 2 becomes "Book" and 39 becomes "List".
            var list = new System.Collections.Generic.List<string> {
                "None",
                "Airplane",
                "Book",
                "Building",
                "Science",
                "Clipboard",
                "Clock",
                "Organisation",
                "Documents",
                "Flag",
                "Contact",
                "Globe",
                "Group",
                "Help",
                "Home",
                "Info",
                "Bug",
                "LightBulb",
                "Marker",
                "MedicalCase",
                "Power",
                "PriceTag",
                "Roller",
                "AddressBook",
                "SignPost",
                "SpeechBubble",
                "Star",
                "TrafficLight",
                "Report",
                "Truck",
                "Rain",
                "UnderConstruction",
                "User",
                "Warning",
                "Hammer",
                "Anchor",
                "Announce",
                "Calendar",
                "Drill",
                "List"
            };

            try
            {
                var screens = Screen.GetAll<Screen>();
                foreach (var s in screens)
                {
                    int iconInt = -1;
                    // Only numeric icons are converted. Icons already stored as names fail to
                    // parse and stay as they are, so running this again has no effect.
                    if (int.TryParse(s.Icon, out iconInt))
                    {
                        // Indexes outside the list fall back to a default name, which is "Form"
                        // for screens and "Documents" for doc definitions.
                        var icon = "Form";
                        if (iconInt >= 0 && iconInt < list.Count)
                            icon = list[iconInt];
                        s.Icon = icon;
                        s.Update();
                    }
                }
                var dds = DocDefinition.GetAll();
                foreach (var dd in dds)
                {
                    int iconInt = -1;
                    if (int.TryParse(dd.Icon, out iconInt))
                    {
                        var icon = "Documents";
                        if (iconInt >= 0 && iconInt < list.Count)
                            icon = list[iconInt];
                        dd.Icon = icon;
                        dd.Update();
                    }
                }
            }
            catch (System.Exception e)
            {
                AppConfig.Logger.Error("DbHelper.V430Upgrade", e);
            }
        }

        /// <summary>
        /// Initialise User database, migrate from SQLite if required
        /// </summary>
        /// <returns>True if the db had to be initialised</returns>
        public static bool InitUsers()
        {
            // This sits under AppRoot, the same place as the LiteDB users file, so the migration
            // can find it there.
            UsersDbPath = System.IO.Path.Combine(AppConfig.FileSystem.AppRoot, USERDB_NAME);
            var created = !AppConfig.FileSystem.FileExists(UsersDbPath);

            using (var db = GetUsersConnection())
            {
                // CreateTable also adds columns for new properties, so this keeps the schema up to
                // date and is safe to repeat.
                db.CreateTable<AppUser>();
                db.CreateTable<DeviceEvent>();
            }
            return created;
        }

        /// <summary>
        /// Connection to Sqlite. As Sqlite is on a file basis, this only 
        /// performs an initialisation if the DB doesn't exist
        /// Use GetConnection instead
        /// </summary>
        /// <returns>SQLiteConnection connection</returns>
        public static DeprecatedSqliteSerializedConnection GetUsersConnection()
        {
            // Unlike the LiteDB helper, this only sets the path and never calls InitUsers, so no
            // tables are created here.
            if (UsersDbPath == null)
                UsersDbPath = System.IO.Path.Combine(AppConfig.FileSystem.AppRoot, USERDB_NAME);

            if (_singleUsersConn == null)
            {
                _singleUsersConn = new DeprecatedSqliteSerializedConnection(UsersDbPath);
            }

            _singleUsersConn.WaitUntilSafe();
            return _singleUsersConn;
        }

        /// <summary>
        /// Clears without recreating (initialises) all Users database
        /// </summary>
        public static void DropUsersDatabase()
        {
            UsersDbPath = System.IO.Path.Combine(AppConfig.FileSystem.AppRoot, USERDB_NAME);
            if (AppConfig.FileSystem.FileExists(UsersDbPath))
            {
                AppConfig.FileSystem.FileDelete(UsersDbPath);
            }
        }

        /// <summary>
        /// Initialise databases, migrate from SQLite if required
        /// </summary>
        /// <returns>True if the db had to be initialised</returns>
        public static bool Initialise()
        {
            var userRoot = AppConfig.FileSystem.UserRoot;

            AppDbPath = System.IO.Path.Combine(userRoot, DATABASE_NAME);
            var tapto = System.IO.Path.Combine(userRoot, "tapto.db"); // was tapto.db (<= version 2.7)
            if (AppConfig.FileSystem.FileExists(tapto))
            {
                AppConfig.FileSystem.FileCopy(tapto,AppDbPath);
                AppConfig.FileSystem.FileDelete(tapto);
            }

            var created = !AppConfig.FileSystem.FileExists(AppDbPath);

            var dbVersion = System.IO.Path.Combine(AppConfig.FileSystem.UserRoot, DBVERSION_NAME);
            // An existing version file is taken as the truth. int.Parse throws if the text in it
            // is not a number.
            if (AppConfig.FileSystem.FileExists(dbVersion))
            {
                var str = AppConfig.FileSystem.FileReadText(dbVersion, false);
                InstalledVersion = int.Parse(str);
            }
            else if (InstalledVersion == DBVERSION)
            {
                // This runs only when InstalledVersion is already DBVERSION but the file is
                // missing, so the value is written back to disk.
                AppConfig.FileSystem.FileWriteText(dbVersion, DBVERSION.ToString(), false);
            }

            CreateMigrateDatabase();
            return created;
        }

        /// <summary>
        ///  Connection to Sqlite. As Sqlite is on a file basis, this only 
        ///  performs an initialisation if the DB doesn't exist
        /// </summary>
        /// <returns>SQLiteConnection connection</returns>
        public static DeprecatedSqliteSerializedConnection GetConnection()
        {
            if (AppDbPath == null)
                AppDbPath = System.IO.Path.Combine(AppConfig.FileSystem.UserRoot, DATABASE_NAME);

            if (_singleDbConn == null)
            {
                _singleDbConn = new DeprecatedSqliteSerializedConnection(AppDbPath);
            }

            _singleDbConn.WaitUntilSafe();
            return _singleDbConn;
        }

        /// <summary>
        ///  Handy method for when db corruption occurs, this forces the recreation of the 
        ///  database, currently not used really, could be used to solve Android db corruption
        ///  - or perhaps replaced with backup
        /// </summary>
        public static void ResetConnections()
        {
            if (_singleDbConn != null)
            {
                using (var singleAppConn = GetConnection())
                {
                    singleAppConn.Destroy();
                    _singleDbConn = null;
                    AppDbPath = null;
                }
            }
            if (_singleUsersConn != null)
            {
                using (var singleUsersConn = GetUsersConnection())
                {
                    singleUsersConn.Destroy();
                    _singleUsersConn = null;
                    UsersDbPath = null;
                }
            }
        }

        /// <summary>
        ///  Basically re-initialises the database - used by clear database in app settings
        /// </summary>
        public static void DropDatabase()
        {
            if (_singleDbConn != null)
            {
                using (var singleAppConn = GetConnection())
                {
                    singleAppConn.Destroy();
                    _singleDbConn = null;
                    AppDbPath = null;
                }
            }
            AppDbPath = System.IO.Path.Combine(AppConfig.FileSystem.UserRoot, DATABASE_NAME);
            if (AppConfig.FileSystem.FileExists(AppDbPath))
            {
                AppConfig.FileSystem.FileDelete(AppDbPath);
            }
            AppDbPath = null;

            // The version file is removed with the database, so the next Initialise starts from
            // version 0.
            var dbVersion = System.IO.Path.Combine(AppConfig.FileSystem.UserRoot, DBVERSION_NAME);
            if (AppConfig.FileSystem.FileExists(dbVersion))
            {
                AppConfig.FileSystem.FileDelete(dbVersion);
            }

        }

        /// <summary>
        /// Creates the POCO tables if they don't exist and migrates between POCO versions by adding new properties 
        /// </summary>
        private static void CreateMigrateDatabase()
        {
            using (var db = GetConnection())
            {
                db.CreateTable<Provider>();
                db.CreateTable<Screen>();
                db.CreateTable<DocDefinition>();
                db.CreateTable<FormEntry>();
                db.CreateTable<Transfer>();
                db.CreateTable<DataSource>();
                db.CreateTable<Task>();
                db.CreateTable<TaskActivity>();
                db.CreateTable<HistoryEntry>();
            }
        }
    }
}
