/*
 * Holds the service provider's settings as one database record, with app config and metadata kept
 * as JSV strings and parsed lazily on access. The static FromDownload upserts the first stored
 * provider from downloaded data, then queues logo and letterhead downloads. The instance
 * FromDownload replaces the app config and syncs custom icon files against the previous set.
 * Delete removes the record together with every data source and the provider image files.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using SQLite;
using Synotec.Mobile.Utils;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common;
using ServiceStack.Text;
using Synotec.Mobile.Activities;
using Synotec.Common.Utils;
using Synotec.Mobile.Workers;
using LiteDB;


namespace Synotec.Mobile.Models
{
    public class Provider
    {
        /// <summary>
        /// Caches parsed from AppConfigJsv and MetaDataJsv; null means parse again on the next
        /// access.
        /// </summary>
        private AppConfigData _config = null;
        private List<KeyValue> _metaData = null;

        [PrimaryKey, BsonId]
        public int Id { get; set; }
        public int VendorId { get; set; }
        public int MasterId { get; set; }
        public int BillingId { get; set; }
        public string Name { get; set; }
        public DateTime LastUpdated { get; set; }
        public bool HasLogo { get; set; }
        public bool HasLetterhead { get; set; }
        public string PrimaryUrl { get; set; }
        public string SecondaryUrl { get; set; }
        public string TertiaryUrl { get; set; }
        public string PublicKey { get; set; }
        public string ETag { get; set; }
        public string TranslationsETag { get; set; }
        public string AppConfigJsv { get; set; }
        public string MetaDataJsv { get; set; }
        public MeasurementType MeasurementType { get; set; }
        public string GlobalAppMapsUrl { get; set; }
        public bool TwoFAVerifyOnEachLogin { get; set; }
        public long? AppSessionExpiryTicks { get; set; }

        public override string ToString()
        {
            return Name;
        }

        [Ignore, BsonIgnore]
        public string LogoPath
        {
            get
            {
                if (HasLogo)
                {
                    // Null unless HasLogo is set. The file name depends on Id, so for Id 42 this
                    // is logo42.png under the providers path.
                    return Path.Combine(AppConfig.ProvidersPath, LogoFileName);
                }
                return null;
            }
        }

        [Ignore, BsonIgnore]
        public string LogoFileName
        {
            get { return "logo" + Id.ToString() + ".png"; }
        }

        [Ignore, BsonIgnore]
        public string LetterheadPath
        {
            get
            {
                if (HasLetterhead)
                {
                    // Same rule as LogoPath, giving lhead42.png for Id 42.
                    return Path.Combine(AppConfig.ProvidersPath, LetterheadFileName);
                }
                return null;
            }
        }

        [Ignore, BsonIgnore]
        public string LetterheadFileName
        {
            get { return "lhead" + Id.ToString() + ".png"; }
        }

        /// <summary>
        /// FromDownload stores PublicKey encrypted, and this decrypts it. It returns null for a
        /// null or empty value.
        /// </summary>
        public string DecryptPublicKey()
        {
            if (string.IsNullOrEmpty(PublicKey))
            {
                return null;
            }

            return AppConfig.Crypto.DecryptString(PublicKey);
        }

        [Ignore, BsonIgnore]
        public AppConfigData Config
        {
            get
            {
                if (_config == null)
                {
                    // A null AppConfigJsv parses as an empty object, giving a default
                    // AppConfigData.
                    _config = TypeSerializer.DeserializeFromString<AppConfigData>(AppConfigJsv ?? "{}");
                }
                return _config;
            }
            set
            {

                // Serialises the value, or a new default, into AppConfigJsv and clears the cache.
                // The next get therefore returns a fresh copy parsed from the string, not the
                // instance passed in. The record is not stored until Update is called.
                AppConfigJsv = TypeSerializer.SerializeToString(value ?? new AppConfigData());
                _config = null;
            }
        }

        [Ignore, BsonIgnore]
        public List<KeyValue> MetaData
        {
            get
            {
                if (_metaData != null)
                {
                    return _metaData;
                }
                // There is no setter, unlike Config, so changing MetaDataJsv also needs _metaData
                // cleared, as FromDownload does.
                _metaData = TypeSerializer.DeserializeFromString<List<KeyValue>>(MetaDataJsv ?? "[]");
                return _metaData;
            }
        }

        public static Provider Get()
        {
            using (var cnn = DbHelper.GetConnection())
            {
                // Returns the first stored provider, or null when there is none; only that first
                // record is ever used here.
                return cnn.Collection<Provider>().FindAll().FirstOrDefault();
            }
            
        }

        public void Create()
        {
            using (var cnn = DbHelper.GetConnection())
            {
                cnn.Insert(this);
            }
        }

        public void Update()
        {
            using (var cnn = DbHelper.GetConnection())
            {
                cnn.Update(this);
            }
        }

        /// <summary>
        /// Removes the record, then every data source returned by DataSource.GetAll, then the logo
        /// and letterhead files when present.
        /// </summary>
        public void Delete()
        {
            using (var cnn = DbHelper.GetConnection())
            {
                cnn.Delete(this);
            }

            var srcs = DataSource.GetAll();
            foreach (var src in srcs)
            {
                src.Delete();
            }

            if (AppConfig.FileSystem.FileExists(LogoPath))
            {
                AppConfig.FileSystem.FileDelete(LogoPath);
            }

            if (AppConfig.FileSystem.FileExists(LetterheadPath))
            {
                AppConfig.FileSystem.FileDelete(LetterheadPath);
            }
        }

        public static void FromDownload(ProviderData data)
        {
            var create = false;
            // Reuses the stored record when there is one, overwriting its Id with the downloaded
            // one; otherwise a new record is inserted.
            var provider = Provider.Get();
            if (provider == null)
            {
                provider = new Provider();
                create = true;
            }

            provider.Id = data.Id;
            provider.Name = data.Name;
            provider.MasterId = data.MasterId;
            provider.VendorId = data.VendorId;
            provider.BillingId = data.BillingId;
            provider.PrimaryUrl = AppConfig.AddAPIToUrl(data.PrimaryUrl);
            provider.SecondaryUrl = AppConfig.AddAPIToUrl(data.SecondaryUrl);
            provider.TertiaryUrl = AppConfig.AddAPIToUrl(data.TertiaryUrl);
            provider.PublicKey = AppConfig.Crypto.EncryptString(data.PublicKey);
            provider.HasLogo = data.HasLogo;
            provider.HasLetterhead = data.HasLetterhead;
            provider.ETag = data.ETag;
            provider.MetaDataJsv = data.MetaDataJsv;
            provider._metaData = null;
            provider.MeasurementType = data.MeasurementType;
            // Verification on each login applies only when two-factor is also enabled.
            provider.TwoFAVerifyOnEachLogin = data.IsTwoFAEnabled && data.TwoFAVerifyOnEachLogin;
            provider.GlobalAppMapsUrl = data.GlobalAppMapsUrl;
            provider.AppSessionExpiryTicks = data.AppSessionExpiryTicks;


            if (create)
            {
                provider.Create();
            }
            else
            {
                provider.Update();
            }

            // Runs only after the record has been written.
            AppConfig.ReloadProvider();

            var toDownload = new List<string>();

            if (provider.HasLogo)
            {
                toDownload.Add(provider.LogoPath);
            }

            if (provider.HasLetterhead)
            {
                toDownload.Add(provider.LetterheadPath);
            }

            // Queues one ProviderFile transfer per image at priority 10. The paths are non-null
            // because each was added only when its flag is set.
            foreach (var d in toDownload)
            {
                var transfer = new Transfer
                {
                    TransferType = TransferType.ProviderFile,
                    ProviderId = provider.Id,
                    FilePath = d,
                    Priority = 10
                };
                transfer.Create();
            }
        }

        public void FromDownload(AppConfigData data, Transfer fromTransfer)
        {
            // Captures the current icons before the setter clears the config cache, because they
            // are needed for comparison with the new set.
            var customIcons = Config.CustomIcons ?? new List<EntityTag>();
            Config = data;
            if (Config.CustomIcons == null)
            {
                Config.CustomIcons = new List<EntityTag>();
            }

            Update();
            AppConfig.ReloadProvider();

            //now queue icons
            foreach (var newIcon in Config.CustomIcons)
            {
                var oldIcon = customIcons.FirstOrDefault(o => o.Name == newIcon.Name);
                // An icon is queued when its name is new or its ETag or Path changed. For example,
                // with old icons A(tag1) and C and new icons A(tag2) and B, both A and B are
                // downloaded and C is removed below.
                if (oldIcon == null || (oldIcon.ETag != newIcon.ETag || oldIcon.Path != newIcon.Path))
                {
                    // The URL is the API service address with its API part stripped, plus the
                    // icon's relative path. The transfer takes the priority of the transfer that
                    // brought this config.
                    var transfer = new Transfer
                    {
                        TransferType = TransferType.PublicFile,
                        ProviderId = Id,
                        Url = AppConfig.StripAPIFromUrl(AppConfig.Settings.ApiServiceUrl) + "/" + newIcon.Path,
                        FilePath = FileLoader.GetCustomIconPath(newIcon.Name),
                        Priority = fromTransfer.Priority,
                        Details = newIcon.Name
                    };
                    transfer.Create();
                }
            }

            //clean up old ones
            foreach (var oldIcon in customIcons)
            {
                // Icons whose names are gone from the new set are removed from the icon cache and
                // deleted from disk when their file exists.
                if (Config.CustomIcons.FirstOrDefault(n => n.Name == oldIcon.Name) == null)
                {
                    var path = FileLoader.GetCustomIconPathIfExists(oldIcon.Name);
                    if (path != null)
                    {
                        AppConfig.DeviceInfo.RemoveFromIconCache(oldIcon.Name);
                        AppConfig.FileSystem.FileDelete(path);
                    }
                }
            }
        }
    }
}
