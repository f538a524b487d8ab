/*
 * Extends Screen with form data that is read lazily from JSV files under the screen's data folder,
 * then cached in fields for the life of the instance. The path properties name where a remembered
 * last entry, its files and the app template sit. A static counter hands out per-screen sequence
 * numbers. It is shared by every instance, stored in one counters.jsv file under the screens path,
 * and saved after each increment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Synotec.Common;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Mobile.Utils;
using LiteDB;
using ServiceStack;
using ServiceStack.Text;
using SQLite;

namespace Synotec.Mobile.Models
{
    /// <summary>
    /// Shares the "Screen" SQLite table and LiteDB collection with the other screen types here, and
    /// its own public properties are all marked to be skipped by both stores.
    /// </summary>
    [Table("Screen")]
    [Collection("Screen")]
    public class FormScreen : Screen
    {
        private FormConfig _config;
        private List<FormElement> _elements;

        /// <summary>
        /// Loaded from disk by the first GetNextCounter call and then kept in memory. It maps each
        /// screen key to the last number handed out.
        /// </summary>
        private static Dictionary<Guid, int> _formCounters;

        [Ignore, BsonIgnore]
        public string RememberedInstanceXmlPath
        {
            get { return Path.Combine(DataDirectory, "lastentry.xml"); }
        }

        [Ignore, BsonIgnore]
        public string RememberedFilesDirectoryPath
        {
            get { return Path.Combine(DataDirectory, "lastimages"); }
        }

        [Ignore, BsonIgnore]
        public string AppTemplatePath
        {
            get { return Path.Combine(DataDirectory, AppTemplateName); }
        }

        [Ignore, BsonIgnore]
        public FormConfig Config
        {
            get
            {
                if (_config != null)
                {
                    return _config;
                }

                // A missing file returns null without caching anything, so the next read checks
                // the disk again. Once loaded, later changes to the file are not re-read.
                if (!AppConfig.FileSystem.FileExists(ConfigJsvPath))
                {
                    return null;
                }

                using (var fileStream = AppConfig.FileSystem.FileOpen(ConfigJsvPath, FileMode.Open))
                {
                    using (var sr = new StreamReader(fileStream))
                    {
                        _config = TypeSerializer.DeserializeFromReader<FormConfig>(sr);
                        sr.Close();
                        fileStream.Close();
                    }
                }

                return _config;
            }
        }
        [Ignore, BsonIgnore]
        public List<FormElement> Elements
        {
            get
            {
                if (_elements != null)
                {
                    return _elements;
                }

                if (!AppConfig.FileSystem.FileExists(ElementsJsvPath))
                {
                    return null;
                }

                using (var fileStream = AppConfig.FileSystem.FileOpen(ElementsJsvPath, FileMode.Open))
                {
                    using (var sr = new StreamReader(fileStream))
                    {
                        _elements = TypeSerializer.DeserializeFromReader<List<FormElement>>(sr);
                        sr.Close();
                        fileStream.Close();
                    }
                }

                return _elements;
            }
        }

        public static int GetNextCounter(Guid screenKey)
        {
            var path = Path.Combine(AppConfig.ScreensPath, "counters.jsv");

            // Only the first call reads the file. If it is absent, an empty dictionary is written
            // first so the open below has a file to read.
            if (_formCounters == null)
            {
                if (!AppConfig.FileSystem.FileExists(path))
                {
                    var builder = TypeSerializer.SerializeToString(new Dictionary<Guid, int>());
                    AppConfig.FileSystem.FileWriteText(path, builder, AppConfig.UseEncryption);
                }

                using (var fileStream = AppConfig.FileSystem.FileOpen(path, FileMode.Open))
                {
                    using (var sr = new StreamReader(fileStream))
                    {
                        _formCounters = TypeSerializer.DeserializeFromReader<Dictionary<Guid, int>>(sr);
                        sr.Close();
                        fileStream.Close();
                    }
                }
            }

            // An unseen key starts at 1, and a known key goes up by one; for example, a stored 4
            // becomes 5.
            if (!_formCounters.ContainsKey(screenKey))
            {
                _formCounters.Add(screenKey, 1);
            }
            else
            {
                _formCounters[screenKey] = _formCounters[screenKey] + 1;
            }

            // The whole dictionary is rewritten before returning, so the new number is on disk
            // before a caller uses it.
            var serialized = TypeSerializer.SerializeToString(_formCounters);
            AppConfig.FileSystem.FileWriteText(path, serialized, AppConfig.UseEncryption);

            return _formCounters[screenKey];
        }
    }
}
