using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Security.Cryptography;
using Synotec.Common;
using Synotec.Common.Enums;
using Synotec.Common.ServiceModel;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.Utils;
using Synotec.Mobile.Enums;
using Synotec.Mobile.Utils;
using Synotec.Mobile.Workers;
using LiteDB;
using ServiceStack;
using ServiceStack.Text;
using Exception = System.Exception;
using IgnoreAttribute = SQLite.IgnoreAttribute;

namespace Synotec.Mobile.Models
{
    /// <summary>
    /// The model responsible for storing account info to disk
    /// </summary>
    public class AppUser : ModelBase
    {
        private string _configJsv;

        /// <summary>
        /// Cache filled lazily from _configJsv. The ConfigJsv setter resets it to null, so the next
        /// read parses the new value.
        /// </summary>
        private Common.AppUserConfig _config;
        private string _metaDataJsv;
        private string _userGroupsJsv;
        /// <summary>
        /// The JSV setters null this cache and the one below, so each is rebuilt from the current
        /// string.
        /// </summary>
        private List<KeyValue> _metaData;

        private List<KeyValue> _userGroups;
        private List<Guid> _screenIds;
        private List<Guid> _docIds;

        /// <summary>
        /// Id of the user in the database
        /// </summary>
        [BsonId]
        public int Id { get; set; }

        /// <summary>
        /// First name
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Last name
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Email address
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// The login id unique to a specific provider
        /// </summary>
        public string LoginId { get; set; }

        /// <summary>
        /// The config received from the server in JSV format
        /// </summary>
        public string ConfigJsv { get => _configJsv; set { _configJsv = value; _config = null; } }

        /// <summary>
        /// The user config object
        /// </summary>
        [Ignore, BsonIgnore]
        public Common.AppUserConfig Config => _config ??= (_configJsv ?? string.Empty).FromJsv<Common.AppUserConfig>();

        /// <summary>
        /// Date account was created
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// The unique device id for login purposes. This will sync across users for a specific app, but will be different between apps
        /// Encrypted with 'Password'
        /// </summary>
        public string DeviceIdSecure { get; set; }

        /// <summary>
        /// The PNS id for this device/installation
        /// Encrypted with 'Password'
        /// </summary>
        public string PnsIdSecure { get; set; }

        /// <summary>
        /// The key used to prefix files for a user
        /// Encrypted with 'Password'
        /// </summary>
        public string FileKey { get; set; }

        /// <summary>
        /// The secure login name for file downloads
        /// Encrypted with DeviceId
        /// </summary>
        public string UserExternalIdSecure { get; set; }

        /// <summary>
        /// The font size preference (1-2) with 1 being NO scaling
        /// </summary>
        public int FontSizePref { get; set; }

        /// <summary>
        /// The starting screen guid
        /// </summary>
        public Guid StartScreenKey { get; set; }

        /// <summary>
        /// The last time content was checked
        /// </summary>
        public DateTime LastContentCheck { get; set; }

        /// <summary>
        /// The last check for tasks
        /// </summary>
        public DateTime LastTaskCheck { get; set; }

        /// <summary>
        /// The last time for PNs
        /// </summary>
        public DateTime LastNoticeCheck { get; set; }

        /// <summary>
        /// A log of the last n notices received
        /// </summary>
        public List<PushMessageDto> NoticeLog { get; set; }

        /// <summary>
        /// The last password change on the server
        /// </summary>
        public DateTime LastPasswordChange { get; set; }

        private bool _rememberAnswers { get; set; }

        /// <summary>
        /// Saves if the user changed the default remember answers behaviour
        /// </summary>
        public bool RememberAnswers
        {
            // A provider that disables remembering answers overrides the stored preference both
            // when it is read and when it is written. A missing provider or config counts as not
            // disabled.
            get => _rememberAnswers && !(AppConfig.Provider?.Config?.DisableRememberAnswers ?? false);
            set => _rememberAnswers = value && !(AppConfig.Provider?.Config?.DisableRememberAnswers ?? false);
        }

        /// <summary>
        /// Whether it requires a login and logout
        /// </summary>
        public bool RequiresWebLogin { get; set; }

        /// <summary>
        /// Level of info to log to the server
        /// </summary>
        public int LogLevel { get; set; }

        /// <summary>
        /// The last date/time a dump was requested
        /// </summary>
        public string LastDumpRequest { get; set; }

        /// <summary>
        /// A list of guids of completed requests
        /// </summary>
        public List<string> CompletedFileRequests { get; set; }

        /// <summary>
        /// Meta data from the service
        /// </summary>
        public string MetaDataJsv { get => _metaDataJsv; set { _metaDataJsv = value; _metaData = null; } }

        /// <summary>
        /// All the user groups this user is part of
        /// </summary>
        public string UserGroupsJsv { get => _userGroupsJsv; set { _userGroupsJsv = value; _userGroups = null; } }

        /// <summary>
        /// The user is a demo login.
        /// </summary>
        public bool IsDemoUser { get; set; }

        /// <summary>
        /// The user is a support login.
        /// </summary>
        public bool IsSupportLogin { get; set; }

        /// <summary>
        /// Any screens the user has access to
        /// </summary>
        public string ScreenIdsJsv { get; set; }

        /// <summary>
        /// Any docs the user has access to
        /// </summary>
        public string DocIdsJsv { get; set; }

        /// <summary>
        /// The authentication method last used to login
        /// </summary>
        public LoginAuthMethod AuthMethod { get; set; }

        /// <summary>
        /// The optional logout url from openid
        /// </summary>
        public string LogOutUrl { get; set; }

        /// <summary>
        /// The id of the auth provider
        /// </summary>
        public int ProviderId { get; set; }

        /// <summary>
        /// The name of the auth provider
        /// </summary>
        public string ProviderName { get; set; }

        #region Plain Text Properties not saved to disk

        /// <summary>
        /// The local password used for encryption
        /// </summary>
        [Ignore, BsonIgnore]
        public string Password { get; set; }

        /// <summary>
        /// The local password confirmed used for encryption
        /// </summary>
        [Ignore, BsonIgnore]
        public string ConfirmPassword { get; set; }

        /// <summary>
        /// The plain text file key
        /// Not stored in LiteDB
        /// </summary>
        [Ignore, BsonIgnore]
        public string FileKeyPlain { get; set; }

        /// <summary>
        /// The plain text device key
        /// Not stored in LiteDB
        /// </summary>
        [Ignore, BsonIgnore]
        public Guid DeviceIdPlain { get; set; }

        /// <summary>
        /// The plain text PNs id
        /// Not stored in LiteDB
        /// </summary>
        [Ignore, BsonIgnore]
        public string PnsIdPlain { get; set; }

        /// <summary>
        /// The plain text user external id
        /// </summary>
        [Ignore, BsonIgnore]
        public string UserExternalIdPlain { get; set; }

        /// <summary>
        /// The last time a check was requested
        /// </summary>
        [Ignore, BsonIgnore]
        public DateTime LastPnsCheck { get; set; }

        /// <summary>
        /// The parsed MetaData.
        /// Not stored in LiteDB
        /// </summary>
        [Ignore, BsonIgnore]
        public List<KeyValue> MetaData => _metaData ??= TypeSerializer.DeserializeFromString<List<KeyValue>>(MetaDataJsv ?? "[]");

        /// <summary>
        /// The parsed UserGroups
        /// Not stored in LiteDB
        /// </summary>
        [Ignore, BsonIgnore]
        public List<KeyValue> UserGroups => _userGroups ??= TypeSerializer.DeserializeFromString<List<KeyValue>>(UserGroupsJsv ?? "[]");

        /// <summary>
        /// Parsed collection of screen ids for support access
        /// </summary>
        [Ignore, BsonIgnore]
        public List<Guid> ScreenIds
        {
            get => _screenIds ??= TypeSerializer.DeserializeFromString<List<Guid>>(ScreenIdsJsv ?? "[]");
            // Stores only the serialized string and drops the cache. A null list is saved as an
            // empty list.
            set { ScreenIdsJsv = TypeSerializer.SerializeToString(value ?? new List<Guid>()); _screenIds = null; }
        }

        /// <summary>
        /// Parsed collection of doc ids for support access
        /// </summary>
        [Ignore, BsonIgnore]
        public List<Guid> DocIds
        {
            get => _docIds ??= TypeSerializer.DeserializeFromString<List<Guid>>(DocIdsJsv ?? "[]");
            // Same rule as ScreenIds: a null value becomes an empty list and the cache is rebuilt
            // on the next read.
            set { DocIdsJsv = TypeSerializer.SerializeToString(value ?? new List<Guid>()); _docIds = null; }
        }

        #endregion

        public string UserIdSecure { get; set; }

        /// <summary>
        /// Whether to show scrollbars on forms
        /// </summary>
        public bool? ShowScrollbars { get; set; }

        /// <summary>
        /// Whether file camera control should use better resolution
        /// </summary>
        public bool BasicCamera { get; set; }

        public bool ValidateEmail()
        {
            Messages.Clear();

            if (string.IsNullOrEmpty(EmailAddress))
                Messages.Add(new ValidationMessage("Email", AppStrings.Current.IsRequiredFormat.Fmt(AppStrings.Current.EmailAddress)));
            // The format check runs only on a non-empty value, so an empty email produces just the
            // "required" message.
            if (!string.IsNullOrEmpty(EmailAddress) && !SharedUtils.IsValidEmail(EmailAddress))
                Messages.Add(new ValidationMessage("Email", AppStrings.Current.EmailInvalid));
            return IsValid;
        }

        public bool ValidateLoginId()
        {
            Messages.Clear();
            if (string.IsNullOrEmpty(LoginId))
                Messages.Add(new ValidationMessage(nameof(LoginId), AppStrings.Current.IsRequiredFormat.Fmt(AppStrings.Current.LoginId)));
            return IsValid;
        }

        public bool Validate(bool validateAll)
        {
            Messages.Clear();
            if (validateAll)
            {
                // ValidateLoginId clears Messages itself, which is harmless here only because
                // Messages was cleared just above and nothing has been added yet.
                ValidateLoginId();
                // Passwords must be at least 6 characters long.
                if (string.IsNullOrEmpty(Password))
                    Messages.Add(new ValidationMessage(nameof(Password), AppStrings.Current.IsRequiredFormat.Fmt(AppStrings.Current.Password)));
                else if (Password.Length < 6)
                    Messages.Add(new ValidationMessage(nameof(Password), AppStrings.Current.PasswordMustBe6Long));
                if (string.IsNullOrEmpty(ConfirmPassword))
                    Messages.Add(new ValidationMessage(nameof(ConfirmPassword), AppStrings.Current.IsRequiredFormat.Fmt(AppStrings.Current.ConfirmationPassword)));
                // Checked even when both values are empty. The mismatch message is attached to
                // Password, not to ConfirmPassword.
                if (ConfirmPassword != Password)
                    Messages.Add(new ValidationMessage(nameof(Password), AppStrings.Current.PasswordsMustMatch));
            }
            else
            {
                if (string.IsNullOrEmpty(Password))
                    Messages.Add(new ValidationMessage(nameof(Password), AppStrings.Current.IsRequiredFormat.Fmt(AppStrings.Current.Password)));
                else if (Password.Length < 6)
                    Messages.Add(new ValidationMessage(nameof(Password), AppStrings.Current.PasswordMustBe6Long));
            }
            return IsValid;
        }

        public void Delete()
        {
            // Remove user from users database
            using (var userDbConnection = DbHelper.GetUsersConnection())
            {
                // The user record is removed before the user's data store is dropped.
                userDbConnection.Delete(this);
            }

            // Delete wherever the user data lives
            DbHelper.DropDatabase();
        }

        /// <summary>
        /// Can apply a new using set up with encryption using the new <paramref name="newPassword"/>
        /// </summary>
        /// <param name="newPassword"></param>
        public void ApplyNewPassword(string newPassword)
        {
            // The public key has to be decrypted with the old AppConfig.Crypto before that
            // instance is replaced. Once the next line runs, the old password can no longer read
            // it.
            var publicKey = AppConfig.Provider != null
                            ? AppConfig.Provider.DecryptPublicKey()
                            : null;
            // Every secure field below is re-encrypted from its plain copy. Those plain copies
            // must already be filled, either by TryDecrypt or by the setters, or empty values get
            // encrypted in their place.
            AppConfig.Crypto = new CryptoHelper(newPassword, null);
            FileKey = AppConfig.Crypto.EncryptString(FileKeyPlain);
            DeviceIdSecure = AppConfig.Crypto.EncryptString(DeviceIdPlain.ToString());
            PnsIdSecure = AppConfig.Crypto.EncryptString(PnsIdPlain);
            // UserExternalIdSecure is left as it is when there is no plain value, so an id that
            // was never decrypted is not wiped.
            if (!string.IsNullOrEmpty(UserExternalIdPlain))
                UserExternalIdSecure = AppConfig.Crypto.EncryptString(UserExternalIdPlain);

            if (!string.IsNullOrEmpty(publicKey))
            {
                // reset secure public key
                AppConfig.Provider.PublicKey = AppConfig.Crypto.EncryptString(publicKey);
                AppConfig.Provider.Update();
            }
            // A missing provider or config counts as not saving the user.
            if (AppConfig.Provider?.Config?.SaveUser == true)
                AppConfig.DeviceInfo.SavedPassword = newPassword;
        }



        public void SetPnsId(string registrationId)
        {
            PnsIdPlain = registrationId;
            PnsIdSecure = AppConfig.Crypto.EncryptString(PnsIdPlain);
        }

        public void SetUserExternalId(string externalId)
        {
            UserExternalIdPlain = externalId;
            UserExternalIdSecure = AppConfig.Crypto.EncryptString(UserExternalIdPlain);
        }

        public static List<AppUser> GetUsersInOrderOfLastSync(string loginId = null, string password = null, int providerId = 0)
        {
            // Retrieve all users from disk
            IEnumerable<AppUser> allUsers = null;
            using (var userDbConnection = DbHelper.GetUsersConnection())
            {
                allUsers = userDbConnection.Collection<AppUser>().FindAll();
            }

            // Returns null here, not an empty list. Callers must handle both a null result and an
            // empty one.
            if (allUsers == null)
                return null;

            // filter by loginId if set
            if (loginId.HasValue())
                allUsers = allUsers.Where(u => u.LoginId.FastEqualsIgnoreCase(loginId) || u.EmailAddress.FastEqualsIgnoreCase(loginId));

            // filter by provider if set
            if (providerId != default)
                allUsers = allUsers.Where(u => u.ProviderId == providerId);

            // If no password, return unencrypted values
            if (!password.HasValue())
            {
                // With no password, the users are returned still encrypted and their plain fields
                // are left unset. Newest task check comes first.
                return allUsers.OrderByDescending(u => u.LastTaskCheck).ToList();
            }

            // Decrypt users that matched the tried password
            var crypto = new CryptoHelper(password);
            var users = new List<AppUser>();
            foreach (var user in allUsers)
            {
                // A user is returned only when every one of its secure fields decrypts with this
                // password. The shared AppConfig.Crypto is switched to this password's helper as
                // soon as any user matches.
                if (user.TryDecrypt(crypto))
                {
                    AppConfig.Crypto = crypto;
                    // Clears the password fields so the returned users carry no password in plain
                    // text.
                    user.Password = null;
                    user.ConfirmPassword = null;
                    users.Add(user);
                }
            }

            return users.OrderByDescending(u => u.LastTaskCheck).ToList();
        }

        /// <summary>
        /// Indicates migration has occured and a forced sync has to happen
        /// </summary>
        [Ignore, BsonIgnore]
        public bool RequiresMigrationSync { get; set; }


        /// <summary>
        /// Migrates an old user account to the id stored in the UserIdSecure property.
        /// Then moves all user data from the old location to the new location
        /// </summary>
        public void TryMigrate()
        {
            try
            {
                // Migrate to define loginId
                if (LoginId.IsNullOrEmpty() && EmailAddress.HasValue())
                {
                    // Older records had only an email address. It becomes the LoginId and is saved
                    // right away, before any of the id migration steps below can fail.
                    LoginId = EmailAddress;
                    Upsert();
                }

                // Migration needs a decrypted UserIdSecure, so it cannot go ahead without an
                // active crypto.
                if (AppConfig.Crypto == null)
                    return;

                // Store old userId
                if (!UserIdSecure.HasValue())
                    return;
                var oldId = Id;
                // UserIdSecure must decrypt to an integer. If it does not, Parse throws, the outer
                // catch logs the error, and Id is left already changed in memory.
                Id = int.Parse(AppConfig.Crypto.DecryptString(UserIdSecure));

                // The secure id is cleared so the migration does not run again once the new record
                // is stored.
                UserIdSecure = null;
                var oldPath = Path.Combine(AppConfig.FileSystem.AppRoot, oldId.ToString());
                var newPath = Path.Combine(AppConfig.FileSystem.AppRoot, Id.ToString());

                // Update transfer table
                try
                {
                    using (var conn = DbHelper.GetConnection())
                    {
                        // ToList materialises the transfers before the loop updates them inside
                        // the same connection. Only transfers that have a path are rewritten.
                        foreach (var transfer in conn.Collection<Transfer>().FindAll().ToList().Where(t => t.FilePath.HasValue()))
                        {
                            // Replace rewrites every occurrence of oldPath in the path. Paths are
                            // built as AppRoot plus the user id, for example root/12 becoming
                            // root/345.
                            transfer.FilePath = transfer.FilePath.Replace(oldPath, newPath);
                            conn.Update(transfer);
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppConfig.Logger.Error("AppUser.TryMigrate.MigrateTranferPaths", ex);
                }

                // Update all stat files
                try
                {
                    var files = (AppConfig.FileSystem.DirectoryList(FileDownloader.DownloadDir, false) ?? new string[0])
                        .Where(f => f.EndsWith(".stat"))
                        .OrderBy(f => f);
                    foreach (var statPath in files)
                    {
                        var stat = FileStat.Get(Path.GetFileName(statPath), AppConfig.FileSystem);
                        // Stat files hold absolute destination paths, so they need the same
                        // rewrite before the directory itself is moved.
                        stat.DestinationPath = stat.DestinationPath.Replace(oldPath, newPath);
                        stat.WriteToDisk();
                    }
                }
                catch (Exception ex)
                {
                    AppConfig.Logger.Error("AppUser.TryMigrate.MigrateAllStatFiles", ex);
                }

                // Move user dir location
                AppConfig.FileSystem.DirectoryMove(oldPath, newPath);

                // Move the user record
                using (var conn = DbHelper.GetUsersConnection())
                {
                    // The new record is inserted before the old one is deleted, so the user record
                    // is never absent. If no old record exists, nothing is inserted here.
                    var user = conn.Collection<AppUser>().FindOne(u => u.Id == oldId);
                    if (user != null)
                    {
                        conn.Insert(this);
                        conn.Delete(user);
                    }
                }

                // We need to update the file system root now
                AppConfig.FileSystem.SetUserRoot(Id);

                // Connection needs to migrate user site records
                AppConfig.User.RequiresMigrationSync = true;
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error("AppUser.TryMigrate", ex);
            }
        }

        /// <summary>
        /// Tries to decrypt any values with the supplied password
        /// </summary>
        /// <param name="crypto"></param>
        public bool TryDecrypt(CryptoHelper crypto)
        {
            // A null helper counts as a failed decrypt and never throws.
            if (crypto == null)
                return false;

            try
            {
                FileKeyPlain = crypto.DecryptString(FileKey);
                // DeviceIdSecure must decrypt to a valid Guid. A wrong password makes either the
                // decrypt or the parse throw, which is reported as false. Plain fields set before
                // the failure stay set.
                DeviceIdPlain = Guid.Parse(crypto.DecryptString(DeviceIdSecure));
                // PNS and external ids are optional, so empty values are skipped and do not count
                // as a failure.
                if (!string.IsNullOrEmpty(PnsIdSecure))
                    PnsIdPlain = crypto.DecryptString(PnsIdSecure);
                if (!string.IsNullOrEmpty(UserExternalIdSecure))
                    UserExternalIdPlain = crypto.DecryptString(UserExternalIdSecure);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static int UserCount()
        {
            using (var userDbConnection = DbHelper.GetUsersConnection())
            {
                // Demo logins are not counted.
                return userDbConnection.Collection<AppUser>().Find(u => u.IsDemoUser == false).Count();
            }
        }

        public void FromLoginTx(LoginTxResponse resp)
        {
            var userTx = resp.User;
            Id = userTx.UserId;
            FirstName = userTx.FirstName;
            LastName = userTx.LastName;
            // Falls back to LoginId when the server sends no email, so EmailAddress stays usable
            // for lookup by login.
            EmailAddress = userTx.Email ?? userTx.LoginId;
            LoginId = userTx.LoginId;
            LastPasswordChange = userTx.LastPasswordChange;
            MetaDataJsv = userTx.MetaDataJsv;
            ConfigJsv = userTx.ConfigJsv;
            IsDemoUser = userTx.IsDemo;
            ProviderId = resp.Provider.Id;
            ProviderName = resp.Provider.Name;
            // Re-encrypts the external id only when it changed, which needs AppConfig.Crypto to be
            // set already.
            if (UserExternalIdPlain != userTx.UserExternalId)
                SetUserExternalId(userTx.UserExternalId);
        }

        public void FromUserTx(UserTx tx)
        {
            FirstName = tx.FirstName;
            LastName = tx.LastName;
            EmailAddress = tx.Email ?? tx.LoginId;
            LoginId = tx.LoginId;
            MetaDataJsv = tx.MetaDataJsv;
            if (UserExternalIdPlain != tx.UserExternalId)
                SetUserExternalId(tx.UserExternalId);
            // Forces a logout when the server's password change is more than 24 hours (86400
            // seconds) newer than the stored one. The early return leaves LastPasswordChange
            // unchanged, so the same check fires again on the next sync until the user logs in
            // afresh.
            if ((int)(tx.LastPasswordChange.ToUniversalTime() - LastPasswordChange.ToUniversalTime()).TotalSeconds > 60 * 60 * 24)   // 24 hours
            {
                AppConfig.Navigation.LogOut(AppStrings.Current.LogOutRequiredMessage, true);
                return;
            }
            LastPasswordChange = tx.LastPasswordChange;
        }

        /// <summary>
        /// Called from the app on login success to do some initialising of the user
        /// </summary>
        /// <param name="password"></param>
        /// <param name="supportLogin"></param>
        public void Initialise(string password, SupportLogin supportLogin = null)
        {
            // Sets the shared crypto that every later encryption of this user's secure fields
            // relies on.
            AppConfig.Crypto = new CryptoHelper(password);

            EmailAddress = EmailAddress ?? LoginId;
            Password = null;
            FontSizePref = AppConfig.Styles.FontSize_M;
            CreationDate = CoreTime.UtcNow;

            // Generate defaults
            var keyBytes = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(keyBytes);
            // Builds a random numeric key in the range 100000 to int.MaxValue - 1. The random uint
            // is reduced modulo (int.MaxValue - 100000), which keeps the cast to int non-negative,
            // and adding 100000 guarantees at least six digits. For example, a random value of 5
            // gives "100005". The plain key is kept in FileKeyPlain before it is encrypted.
            FileKey = (100000 + (int)(BitConverter.ToUInt32(keyBytes, 0) % (uint)(int.MaxValue - 100000))).ToString();
            FileKeyPlain = FileKey;
            // FileKey overwrites the plain value with its encrypted form, so only the encrypted
            // key reaches disk.
            FileKey = AppConfig.Crypto.EncryptString(FileKey);

            // A support login reuses the supplied device id instead of this device's own id.
            DeviceIdPlain = supportLogin?.DeviceId ?? AppConfig.DeviceInfo.GetDeviceId();
            DeviceIdSecure = AppConfig.Crypto.EncryptString(DeviceIdPlain.ToString());
        }

        public void PrepareForInsert(string password, SupportLogin supportLogin = null) => Initialise(password, supportLogin);

        public void Save() => Upsert();

        /// <summary>
        /// Adds/updates the current user in the database.
        /// </summary>
        public void Upsert()
        {
            using (var userDbConnection = DbHelper.GetUsersConnection())
            {
                // Update or insert is decided by Id alone, so two accounts with the same Id would
                // overwrite each other.
                var u = userDbConnection.Collection<AppUser>().FindOne(x => x.Id == Id);
                if (u == null)
                    userDbConnection.Insert(this);
                else
                    userDbConnection.Update(this);
            }
        }
    }
}
