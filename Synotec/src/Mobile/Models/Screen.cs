/*
 * Keeps a locally stored screen definition: its database record, JSV text fields that are parsed
 * on demand, and a per-screen folder holding layout, config, elements, template and media files.
 * FromDownload is the main entry point. It inserts or updates the record from a ScreenData item,
 * writes the supplied files and queues Transfer records for any data sources, template and media
 * files still missing. The static query helpers each open their own connection and dispose it
 * before returning, and several of them leave out screens flagged MarkedForDeletion. Delete either
 * sets that flag or removes the record and files, depending on whether tasks or saved forms still
 * refer to the screen.
 */
using LiteDB;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Synotec.Mobile.Utils;
using ServiceStack.Text;
using System.IO;
using Synotec.Mobile.Abstraction;
using Synotec.Common;
using Synotec.Common.Utils;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.ServiceModel.Mobile;

namespace Synotec.Mobile.Models
{
    public class Screen : IDisplayable
    {
        /// <summary>
        /// Carries both the SQLite and the Bson key attributes. Each version of a screen has its
        /// own Id, and its own DataDirectory named after that Id.
        /// </summary>
        [PrimaryKey, BsonId]
        public Guid Id { get; set; }
        public int ProviderId { get; set; }
        /// <summary>
        /// Shared by all versions of one screen. GetLatest and GetAll(screenKey) group by it, and
        /// icon interactions open screens through it.
        /// </summary>
        public Guid ScreenKey { get; set; }
        public ScreenType ScreenType { get; set; }
        public ScreenStatus Status { get; set; }
        public string Name { get; set; }
        public int VersionNo { get; set; }
        public string ExternalId { get; set; }
        public string SubHeading => string.Empty;
        public string Description { get; set; }
        public DateTime LastUpdated { get; set; }
        public string Icon { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsHidden { get; set; }
        /// <summary>
        /// Soft-delete flag. Delete sets it when the screen is still referenced, several queries
        /// filter it out, and FromDownload clears it again.
        /// </summary>
        public bool MarkedForDeletion { get; set; }
        /// <summary>
        /// JSV text for a list of Guids, parsed by DataSourceIds on first read.
        /// </summary>
        public string DataSourceJsv { get; set; }
        public string MediaFileJsv { get; set; }
        /// <summary>
        /// Caches the parsed lists. They are filled on the first read of DataSourceIds or
        /// MediaFiles.
        /// </summary>
        protected List<Guid> _dataSourceIds;
        protected List<string> _mediaFiles;
        private string _baseConfigJsv;
        private ScreenConfig _baseConfig;
        /// <summary>
        /// The setter drops the cached config, so the next BaseConfig read parses the new text.
        /// </summary>
        public string BaseConfigJsv
        {
            get => _baseConfigJsv;
            set
            {
                _baseConfigJsv = value;
                _baseConfig = null;
            }
        }
        public string AppTemplateName { get; set; }
        public bool IsEditable => true;
        public string ETag { get; set; }

        public override string ToString()
        {
            return Name ?? string.Empty;
        }

        /// <summary>
        /// Computed members carry Ignore and BsonIgnore, so neither store persists them.
        /// </summary>
        [Ignore, BsonIgnore]
        public bool HasPrintingTemplate => !string.IsNullOrEmpty(AppTemplateName);

        /// <summary>
        /// Resolves to AppConfig.ScreensPath/&lt;Id&gt;, for example ScreensPath/3f2a…, and
        /// GetFilePath keeps every screen file inside it.
        /// </summary>
        [Ignore, BsonIgnore]
        public string DataDirectory => Path.Combine(AppConfig.ScreensPath, Id.ToString());

        [Ignore, BsonIgnore]
        public List<Guid> DataSourceIds
        {
            get
            {
                // Null or empty JSV yields null rather than an empty list, so callers such as
                // GetBindingSourceId and FromDownload check for null first.
                if (string.IsNullOrEmpty(DataSourceJsv))
                    return null;
                if(_dataSourceIds == null)
                {
                    _dataSourceIds = TypeSerializer.DeserializeFromString<List<Guid>>(DataSourceJsv);
                }
                return _dataSourceIds;
            }
        }

        [Ignore, BsonIgnore]
        public List<string> MediaFiles
        {
            get
            {
                if (string.IsNullOrEmpty(MediaFileJsv))
                    return null;
                if(_mediaFiles == null)
                {
                    _mediaFiles = TypeSerializer.DeserializeFromString<List<string>>(MediaFileJsv);
                }
                return _mediaFiles;
            }
        }

        [Ignore, BsonIgnore]
        public ScreenConfig BaseConfig
        {
            get
            {
                if (_baseConfig != null)
                    return _baseConfig;
                // Parsed once and cached. Without text, an empty ScreenConfig is created and
                // cached, so repeated reads return the same instance.
                if (_baseConfigJsv.HasValue())
                    return _baseConfig = TypeSerializer.DeserializeFromString<ScreenConfig>(_baseConfigJsv);
                return _baseConfig = new ScreenConfig();
            }
        }

        [Ignore, BsonIgnore]
        public string ConfigJsvPath => GetFilePath("config.jsv");

        [Ignore, BsonIgnore]
        public string ElementsJsvPath => GetFilePath("elements.jsv");

        [Ignore, BsonIgnore]
        public string LayoutJsvPath => GetFilePath("layout.jsv");

        /// <summary>
        /// Only Form, Detail and Listing are mapped. Reading AppView for any other type, such as
        /// Mapping, throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public static Dictionary<ScreenType, AppView> ScreenToViewMap
            = new Dictionary<ScreenType, AppView>
            {
                { ScreenType.Form, AppView.Form },
                { ScreenType.Detail, AppView.Detail },
                { ScreenType.Listing, AppView.Listing },
            };

        [Ignore, BsonIgnore]
        public AppView AppView => ScreenToViewMap[ScreenType];

        [Ignore, BsonIgnore]
        public bool HasFormulaParameter
        {
            get
            {
                // True only for Mapping and Listing screens.
                return ScreenType == ScreenType.Mapping || ScreenType == ScreenType.Listing;
            }
        }

        public Guid GetBindingSourceId()
        {
            // The binding source is the first listed data source. Guid.Empty stands for none.
            if (DataSourceIds is null || DataSourceIds.Count == 0)
                return Guid.Empty;
            return DataSourceIds[0];
        }

        public string GetFilePath(string fileName)
        {
            // Normalises the folder and adds exactly one trailing separator, so the prefix test
            // cannot match a sibling folder. For example, a base of …/abc/ does not prefix
            // …/abcd/x. A name like "../other/x" resolves outside the folder and throws.
            var baseDirectory = Path.GetFullPath(DataDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(baseDirectory, fileName));
            if (!fullPath.StartsWith(baseDirectory, StringComparison.Ordinal))
                throw new ArgumentException("File name must refer to a file inside the screen directory.", nameof(fileName));
            // The check runs on full paths, but the returned path is the plain combination of
            // DataDirectory and the name.
            return Path.Combine(DataDirectory, fileName);
        }

        public static T Get<T>(Guid id) where T : Screen, new()
        {
            // Looks up by Id and keeps deleted-flagged records.
            using (var db = DbHelper.GetConnection())
            {
                return db.Get<T>(id);
            }
        }

        public static T GetLatest<T>(Guid screenKey) where T : Screen, new()
        {
            using (var db = DbHelper.GetConnection())
            {
                // Versions are sorted in memory, highest first, and the deletion filter runs after
                // sorting. So with versions 3 (flagged) and 2, version 2 is returned. Returns null
                // when no version remains.
                return db.Collection<T>()
                    .Find(p => p.ScreenKey == screenKey)
                    .ToList()
                    .OrderByDescending(p => p.VersionNo)
                    .Where(s => !s.MarkedForDeletion)
                    .FirstOrDefault();
            }
        }

        public static T Get<T>(string name, int version) where T : Screen, new()
        {
            using (var database = DbHelper.GetConnection())
            {
                // First match on exact name and version, with no deletion filter.
                return database.Collection<T>()
                    .Find(p => p.Name == name && p.VersionNo == version).FirstOrDefault();
            }
        }

        public static List<T> GetAll<T>(Guid screenKey) where T : Screen, new()
        {
            using (var database = DbHelper.GetConnection())
            {
                // Returns every version, flagged ones included, highest VersionNo first.
                return database.Collection<T>()
                    .Find(p => p.ScreenKey == screenKey)
                    .OrderByDescending(p => p.VersionNo)
                    .ToList();
            }
        }

        public static List<T> GetAll<T>(ScreenType? type = null, bool ignoreMarkForDeleted = false) where T : Screen, new()
        {
            using (var database = DbHelper.GetConnection())
            {
                List<T> screens = null;
                // A null type returns screens of all types. Otherwise only the given type is
                // returned, in both cases sorted by descending VersionNo.
                if (type == null)
                {
                    screens = database.Collection<T>().FindAll()
                        .OrderByDescending(p => p.VersionNo)
                        .ToList();
                }
                else
                {
                    screens = database.Collection<T>()
                        .Find(w => w.ScreenType == type.Value)
                        .OrderByDescending(p => p.VersionNo)
                        .ToList();
                }
                // Flagged screens are dropped only when the caller asks for it.
                if(ignoreMarkForDeleted)
                {
                    return screens.Where(s => !s.MarkedForDeletion).ToList();
                }
                return screens;
            }
        }

        /// <summary>
        /// Builds icon-board buttons that open screens by ScreenKey, for every visible screen the
        /// user may see.
        /// </summary>
        public static List<IconBoardDesignControl> GetAllAsIcons(Guid excludeId)
        {
            var iconControls = new List<IconBoardDesignControl>();
            List<Screen> screens = null;
            var serverDefaultStartId = CommonConstants.SCREEN_DEFAULT_START;
            using (var database = DbHelper.GetConnection())
            {
                // Leaves out hidden screens, the caller's own screen, the common default start
                // screen and flagged screens.
                screens = database.Collection<Screen>()
                    .Find(p => p.IsHidden == false && p.Id != excludeId && p.Id != serverDefaultStartId)
                    .ToList().Where(s => !s.MarkedForDeletion)
                    .ToList();
            }
            if (screens == null)
                return iconControls;
            // An empty ScreenIds list on the user means no restriction. A non-empty list limits
            // the icons to those Ids.
            if (AppConfig.User.ScreenIds.Count > 0)
            {
                screens = screens.Where(s => AppConfig.User.ScreenIds.Contains(s.Id)).ToList();
            }
            // Sorting before the loop decides which version of a key gets the icon. The first one
            // by DisplayOrder, then Name, wins.
            screens = screens.OrderBy(s => s.DisplayOrder).ThenBy(s => s.Name).ToList();
            foreach (var screen in screens)
            {
                // Skips a screen whose ScreenKey already has a button, so each key appears at most
                // once.
                if (iconControls.Exists(d => d.IconBtn.Interaction.InteractScreen == screen.ScreenKey.ToString()))
                    continue;

                // Detail screens bound to any non-empty data source Id get no icon. Detail screens
                // without a data source still do.
                if (screen.ScreenType == ScreenType.Detail)
                {
                    if (screen.DataSourceIds != null && screen.DataSourceIds.Exists(d => d != Guid.Empty))
                        continue;
                }
                iconControls.Add(new IconBoardDesignControl
                {
                    Type = IconBoardControlType.iconItem,
                    IconBtn = new ScreenDesignButton
                    {
                        Icon = screen.Icon,
                        Title = new ScreenDesignTranslationText(screen.Name, shouldSplit: false),
                        Style = new ScreenDesignFontStyle
                        {
                            Color = AppConfig.Styles.Color_TextDark
                        },
                        Interaction = new ScreenDesignInteraction
                        {
                            InteractionType = InteractionType.OpenScreen,
                            InteractScreen = screen.ScreenKey.ToString()
                        }
                    }
                });
            }
            return iconControls;
        }

        /// <summary>
        /// Inserts this record on a fresh connection. FromDownload calls it only when no record
        /// with this Id exists.
        /// </summary>
        public virtual void Create()
        {
            using (var db = DbHelper.GetConnection())
            {
                db.Insert(this);
            }
        }

        /// <summary>
        /// Writes this object's current fields over the stored record with the same key.
        /// </summary>
        public virtual void Update()
        {
            using (var db = DbHelper.GetConnection())
            {
                db.Update(this);
            }
        }

        /// <summary>
        /// A screen referenced by any task cannot be removed. Only Form screens also check saved
        /// form and history entries for this Id.
        /// </summary>
        private bool CanDelete()
        {
            using (var db = DbHelper.GetConnection())
            {
                // Any TaskActivity whose RelatedId equals this Id blocks removal, whatever the
                // screen type.
                var taskCount = db.Collection<TaskActivity>().Find(t => t.RelatedId == Id).Count();
                if (taskCount > 0)
                    return false;
            }
            if (ScreenType != ScreenType.Form)
                return true;
            var hasForms = FormEntry.GetForForm(Id).Any();
            var hasHistory = HistoryEntry.GetForForm(Id).Any();
            return !(hasForms || hasHistory);
        }
        /// <summary>
        /// A referenced screen is only flagged and updated, and stays in the database. Otherwise
        /// the record is deleted, its form entries are deleted, and the layout and config files are
        /// removed if present.
        /// </summary>
        public virtual void Delete()
        {
            if (!CanDelete())
            {
                this.MarkedForDeletion = true;
                this.Update();
                return;
            }
            using (var db = DbHelper.GetConnection())
            {
                db.Delete(this);
            }
            // Deletes each form entry found for this Id. The true argument's meaning is defined in
            // FormEntry.
            FormEntry.GetForForm(Id).ForEach(e => e.Delete(true));
            if (AppConfig.FileSystem.FileExists(LayoutJsvPath))
            {
                AppConfig.FileSystem.FileDelete(LayoutJsvPath);
            }
            if (AppConfig.FileSystem.FileExists(ConfigJsvPath))
            {
                AppConfig.FileSystem.FileDelete(ConfigJsvPath);
            }
        }

        /// <summary>
        /// Upserts the screen with id data.Id, writes its files, and queues downloads. The priority
        /// is passed on to the data-source transfers.
        /// </summary>
        public static Screen FromDownload(ScreenData data, int priority)
        {
            bool create = false;
            var screen = Get<Screen>(data.Id);
            if (screen == null)
            {
                screen = new Screen();
                create = true;
            }
            // Saved before AppTemplateName is overwritten, so the previous template file can be
            // found and deleted below.
            string oldTemplateName = screen.AppTemplateName;
            screen.Id = data.Id;
            screen.ProviderId = data.ProviderId;
            // A null name from the download is stored as an empty string.
            screen.Name = data.Name ?? string.Empty;
            screen.ExternalId = data.ExternalId;
            screen.ScreenKey = data.ScreenKey;
            screen.ScreenType = data.ScreenType;
            screen.Status = data.Status;
            screen.LastUpdated = data.LastUpdated;
            screen.ETag = data.ETag;
            screen.VersionNo = data.VersionNo;
            screen.Icon = data.Icon;
            screen.DisplayOrder = data.DisplayOrder;
            screen.DataSourceJsv = data.DataSourceJsv;
            screen.MediaFileJsv = data.MediaFileJsv;
            // Goes through the setter, which also resets the cached BaseConfig.
            screen.BaseConfigJsv = data.BaseConfigJsv;
            screen.AppTemplateName = data.AppTemplateName;
            screen.IsHidden = data.IsHidden;
            // A screen that arrives in a download is active again, even if it was flagged before.
            screen.MarkedForDeletion = false;
            if (create)
            {
                screen.Create();
            }
            else
            {
                screen.Update();
            }
            // The folder must exist before the files are written into it.
            AppConfig.FileSystem.DirectoryCreate(screen.DataDirectory);
            if (!string.IsNullOrEmpty(data.LayoutJsv))
            {
                // Layout and elements are written with the AppConfig.UseEncryption setting, while
                // config is always written with false. Empty strings leave any existing file
                // untouched.
                AppConfig.FileSystem.FileWriteText(screen.LayoutJsvPath, data.LayoutJsv, AppConfig.UseEncryption);
            }
            if (!string.IsNullOrEmpty(data.ConfigJsv))
            {
                AppConfig.FileSystem.FileWriteText(screen.ConfigJsvPath, data.ConfigJsv, false);
            }
            if (!string.IsNullOrEmpty(data.ElementsJsv))
            {
                AppConfig.FileSystem.FileWriteText(screen.ElementsJsvPath, data.ElementsJsv, AppConfig.UseEncryption);
            }
            // A new template name deletes the old template file and queues the new one at priority
            // 3. If the name is unchanged, the same file is deleted and downloaded again.
            if (!string.IsNullOrEmpty(data.AppTemplateName))
            {
                if (!string.IsNullOrEmpty(oldTemplateName))
                {
                    var oldPath = screen.GetFilePath(oldTemplateName);
                    if (AppConfig.FileSystem.FileExists(oldPath))
                    {
                        AppConfig.FileSystem.FileDelete(oldPath);
                    }
                }

                screen.ScheduleFileDownload(data.AppTemplateName, 3);
            }
            // Reads the list parsed from the DataSourceJsv just assigned.
            var dataSourceIds = screen.DataSourceIds;
            if (dataSourceIds is not null)
            {
                foreach (var id in dataSourceIds)
                {
                    // A transfer is queued only when the data source is neither stored locally nor
                    // already pending. This keeps repeated downloads from creating duplicate
                    // transfers.
                    if (DataSource.Get(id) == null && Transfer.Get(id, TransferType.DataSources) == null)
                    {
                        var item = new Transfer
                        {
                            TransferType = TransferType.DataSources,
                            TypeId = id,
                            ProviderId = screen.ProviderId,
                            Priority = priority
                        };
                        item.Create();
                    }
                }
            }
            // Media files already on disk are skipped. Missing ones are queued at priority 1.
            if (screen.MediaFiles is not null)
            {
                foreach (var m in screen.MediaFiles)
                {
                    var path = screen.GetFilePath(m);
                    if (!AppConfig.FileSystem.FileExists(path))
                    {
                        screen.ScheduleFileDownload(m, 1);
                    }
                }
            }
            return screen;
        }

        /// <summary>
        /// Records a pending ScreenFile transfer aimed at a path inside this screen's folder.
        /// GetFilePath throws for a name that leaves the folder, before any Transfer is created.
        /// </summary>
        public void ScheduleFileDownload(string fileName, int priority)
        {
            var item = new Transfer()
            {
                TransferType = TransferType.ScreenFile,
                TypeId = Id,
                ProviderId = ProviderId,
                FilePath = GetFilePath(fileName),
                Priority = priority,
            };
            item.Create();
        }
    }

    public static class ScreenExtensions
    {
        /// <summary>
        /// Copies stored fields into a new instance of the derived type, and returns null for a
        /// null source. BaseConfigJsv and AppTemplateName are not copied. The new object starts
        /// with empty caches, so its lists are parsed from the copied JSV on first read.
        /// </summary>
        public static T To<T>(this Screen s) where T : Screen, new()
        {
            if (s == null)
                return null;
            var newScreen = new T();
            newScreen.Id = s.Id;
            newScreen.ProviderId = s.ProviderId;
            newScreen.ScreenKey = s.ScreenKey;
            newScreen.ScreenType = s.ScreenType;
            newScreen.Status = s.Status;
            newScreen.Name = s.Name;
            newScreen.VersionNo = s.VersionNo;
            newScreen.ExternalId = s.ExternalId;
            newScreen.Description = s.Description;
            newScreen.LastUpdated = s.LastUpdated;
            newScreen.Icon = s.Icon;
            newScreen.DisplayOrder = s.DisplayOrder;
            newScreen.IsHidden = s.IsHidden;
            newScreen.DataSourceJsv = s.DataSourceJsv;
            newScreen.MediaFileJsv = s.MediaFileJsv;
            newScreen.ETag = s.ETag;
            return newScreen;
        }
    }
}
