using Synotec.Mobile.Models;
using ServiceStack;
using System;
using System.Linq;

namespace Synotec.Mobile.Utils
{
    /// <summary>
    /// Holds one shared LiteDB connection per database file. Every Get...Connection call takes that
    /// connection's mutex, and disposing it releases the mutex, so callers must wrap it in a using
    /// block.
    /// </summary>
    public static class DbHelper
    {

        private const string DATABASE_NAME = "app.ldb";
        private const string USERDB_NAME = "users.ldb";
        private const int DBTIMEOUT = 1000; // Time in MS to wait for DB to become available
        private static SerializedLiteDatabase _singleUsersConn = null; // Shared connection for Users Db (LiteDb is Thread Safe), usersTables are global
        private static SerializedLiteDatabase _singleDbConn = null; // Shared connection for App Db (LiteDb is Thread Safe)
        public static int InstalledVersion { get; private set; } // Version of Database on device
        public static string UsersDbPath { get; private set; } // After initialisation a readonly path to database used
        public static string AppDbPath { get; private set; } // After initialisation a readonly path to database used

        /// <summary>
        /// Initialise User database, migrate from SQLite if required
        /// </summary>
        /// <returns>True if the db had to be initialised</returns>
        public static bool InitUsers()
        {
            // The users database sits under AppRoot rather than UserRoot, so it is shared by all
            // users on the device.
            UsersDbPath = System.IO.Path.Combine(AppConfig.FileSystem.AppRoot, USERDB_NAME);
            // This must be checked before any connection is opened, because opening a LiteDB
            // connection creates the file.
            var created = !AppConfig.FileSystem.FileExists(UsersDbPath);

            // The old SQLite file has the same name with a .db extension, for example users.ldb
            // becomes users.db.
            var sqliteDbPath = UsersDbPath.Replace(".ldb", ".db");
            // Migration only happens when the new file is absent, so records are copied once. A
            // later launch finds users.ldb and skips this step.
            if (created && AppConfig.FileSystem.FileExists(sqliteDbPath))
            {
                MigrateUsersSqliteToLiteDb();
            }
            return created;
        }

        /// <summary>
        ///  Migrate Users table from SQLite to LiteDB
        /// </summary>
        private static void MigrateUsersSqliteToLiteDb()
        {
            // GetUsersConnection calls InitUsers only when UsersDbPath is null. The path is
            // already set at this point, so this call does not recurse.
            using (var newDb = GetUsersConnection())
            using (var sqliteDb = DeprecatedSqliteDbHelper.GetUsersConnection())
            {
                

                foreach (var au in sqliteDb.Table<AppUser>())
                {
                    // SQLite-net gives back DateTimes with an unspecified Kind. The Kind is set to
                    // Utc without shifting the value, because the connection is opened with
                    // Utc=true.
                    au.CreationDate = DateTime.SpecifyKind(au.CreationDate, DateTimeKind.Utc);
                    au.LastContentCheck = DateTime.SpecifyKind(au.LastContentCheck, DateTimeKind.Utc);
                    au.LastTaskCheck = DateTime.SpecifyKind(au.LastTaskCheck, DateTimeKind.Utc);
                    au.LastNoticeCheck = DateTime.SpecifyKind(au.LastNoticeCheck, DateTimeKind.Utc);
                    au.LastPasswordChange = DateTime.SpecifyKind(au.LastPasswordChange, DateTimeKind.Utc);
                    newDb.Insert(au);
                }

                foreach (var de in sqliteDb.Table<DeviceEvent>())
                {
                    de.EventDate = DateTime.SpecifyKind(de.EventDate, DateTimeKind.Utc);
                    newDb.Insert(de);
                }
            }
        }

        /// <summary>
        /// Connection to LiteDB. As LiteDB is on a file basis, this only 
        /// performs an initialisation if the DB doesn't exist
        /// Use GetConnection instead
        /// </summary>
        /// <returns>SerializedLiteDatabase connection</returns>
        public static SerializedLiteDatabase GetUsersConnection()
        {
            // The path is set on first use, so callers do not have to call InitUsers themselves.
            if (UsersDbPath == null)
                InitUsers();

            if (_singleUsersConn == null)
            {
                _singleUsersConn = new SerializedLiteDatabase(UsersDbPath);
            }

            // This blocks until no other holder has the mutex. The mutex is released only when the
            // caller disposes the connection.
            _singleUsersConn.WaitUntilSafe();
            return _singleUsersConn;
        }

        /// <summary>
        /// Clears without recreating (initialises) all Users database
        /// </summary>
        public static void DropUsersDatabase()
        {
            // The path is rebuilt here so the delete still works before initialisation. The shared
            // connection is left open, so use ResetConnections first if it exists.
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
            // A file from older installs is renamed to the old SQLite name before the existence
            // check, so its contents are migrated like any other SQLite database.
            var tapto = System.IO.Path.Combine(userRoot, "tapto.db"); // was tapto.db (<= version 2.7)
            if (AppConfig.FileSystem.FileExists(tapto))
            {
                AppConfig.FileSystem.FileCopy(tapto, AppDbPath.Replace(".ldb", ".db"));
                AppConfig.FileSystem.FileDelete(tapto);
            }

            var created = !AppConfig.FileSystem.FileExists(AppDbPath);

            // For example, app.ldb becomes app.db, which is the file that DeprecatedSqliteDbHelper
            // uses.
            var sqliteDbPath = AppDbPath.Replace(".ldb", ".db");
            if (created && AppConfig.FileSystem.FileExists(sqliteDbPath))
            {
                MigrateAppSqliteToLiteDb();
            }
            return created;
        }

        /// <summary>
        /// Connection to LiteDB. As LiteDB is on a file basis, this only 
        /// performs an initialisation if the DB doesn't exist
        /// </summary>
        /// <returns>SerializedLiteDatabase connection</returns>
        public static SerializedLiteDatabase GetConnection()
        {
            if (AppDbPath == null)
                Initialise();

            if (_singleDbConn == null)
            {
                _singleDbConn = new SerializedLiteDatabase(AppDbPath);
            }

            _singleDbConn.WaitUntilSafe();
            return _singleDbConn;
        }

        /// <summary>
        /// Handy method for Unit Tests, pre-prepared for DropDatabase
        /// </summary>
        public static void ResetConnections()
        {
            if (_singleDbConn != null)
            {
                // The connection is fetched with its mutex held before it is destroyed, so nobody
                // is using it at that moment. Destroy closes the mutex, and then Dispose at the
                // end of the using block finds a zero count and does nothing.
                using (var singleAppConn = GetConnection())
                {
                    singleAppConn.Destroy();
                    _singleDbConn = null;
                    // Clearing the path makes the next GetConnection run Initialise again.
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

            DeprecatedSqliteDbHelper.ResetConnections();
        }

        /// <summary>
        ///  Basically re-initialises the database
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
            // The path is rebuilt because it was cleared above, or was never set.
            AppDbPath = System.IO.Path.Combine(AppConfig.FileSystem.UserRoot, DATABASE_NAME);
            if (AppConfig.FileSystem.FileExists(AppDbPath))
            {
                AppConfig.FileSystem.FileDelete(AppDbPath);
            }
            // Clearing the path again makes the next GetConnection re-initialise and create a
            // fresh empty file.
            AppDbPath = null;
        }

        /// <summary>
        ///  Migrate App table from SQLite to LiteDB
        /// </summary>
        private static void MigrateAppSqliteToLiteDb()
        {
            // Both helpers keep their own connections, so holding both mutexes at once cannot
            // deadlock between the two databases.
            using (var newDb = GetConnection())
            using (var sqliteDb = DeprecatedSqliteDbHelper.GetConnection())
            {
                

                foreach (var a in sqliteDb.Table<Provider>())
                {
                    a.LastUpdated = DateTime.SpecifyKind(a.LastUpdated, DateTimeKind.Utc);
                    newDb.Insert(a);
                }
                foreach (var e in sqliteDb.Table<Screen>())
                {
                    e.LastUpdated = DateTime.SpecifyKind(e.LastUpdated, DateTimeKind.Utc);
                    newDb.Insert(e);
                }
                foreach (var d in sqliteDb.Table<DocDefinition>())
                {
                    d.LastUpdated = DateTime.SpecifyKind(d.LastUpdated, DateTimeKind.Utc);
                    newDb.Insert(d);
                }
                foreach (var f in sqliteDb.Table<FormEntry>())
                {
                    f.SavedDateTime = DateTime.SpecifyKind(f.SavedDateTime, DateTimeKind.Utc);
                    f.StartTime = DateTime.SpecifyKind(f.StartTime, DateTimeKind.Utc);
                    f.CompleteTime = DateTime.SpecifyKind(f.CompleteTime, DateTimeKind.Utc);
                    newDb.Insert(f);
                }
                foreach (var t in sqliteDb.Table<Transfer>())
                {
                    t.TransferStart = DateTime.SpecifyKind(t.TransferStart, DateTimeKind.Utc);
                    t.TransferEnd = DateTime.SpecifyKind(t.TransferEnd, DateTimeKind.Utc);
                    t.TransferCreated = DateTime.SpecifyKind(t.TransferCreated, DateTimeKind.Utc);
                    newDb.Insert(t);
                }
                foreach (var d in sqliteDb.Table<DataSource>())
                {
                    d.LastUpdated = DateTime.SpecifyKind(d.LastUpdated, DateTimeKind.Utc);
                    newDb.Insert(d);
                }
                foreach (var t in sqliteDb.Table<Task>())
                {
                    t.CompleteBy = DateTime.SpecifyKind(t.CompleteBy, DateTimeKind.Utc);
                    t.StartBy = DateTime.SpecifyKind(t.StartBy, DateTimeKind.Utc);
                    t.StartTime = DateTime.SpecifyKind(t.StartTime, DateTimeKind.Utc);
                    t.CompleteTime = DateTime.SpecifyKind(t.CompleteTime, DateTimeKind.Utc);
                    newDb.Insert(t);
                }
                foreach (var ta in sqliteDb.Table<TaskActivity>())
                {
                    ta.CompleteTime = DateTime.SpecifyKind(ta.CompleteTime, DateTimeKind.Utc);
                    newDb.Insert(ta);
                }
                
                foreach (var he in sqliteDb.Table<HistoryEntry>())
                {
                    he.ExpireDate = DateTime.SpecifyKind(he.ExpireDate, DateTimeKind.Utc);
                    he.StartTime = DateTime.SpecifyKind(he.StartTime, DateTimeKind.Utc);
                    he.CompleteTime = DateTime.SpecifyKind(he.CompleteTime, DateTimeKind.Utc);
                    newDb.Insert(he);
                }

            }
        }

    }
}
