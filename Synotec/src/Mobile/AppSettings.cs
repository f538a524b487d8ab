/*
 * Keeps the app's saved settings and parses support-login strings. GetInstance loads a
 * ServiceStack JSV file from the app root, or returns defaults if the file is absent. Save writes
 * the settings back and then resets the file uploader's and downloader's URLs. MappingSettings is
 * saved inside AppSettings. SupportLogin matches a '+'-separated string against one regex and
 * builds a read-only instance through its private constructor, but only when every required part
 * converts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using ServiceStack.Text;
using ServiceStack;

using Synotec.Common.Utils;
using Synotec.Mobile.Utils;
using Synotec.Mobile.Workers;

namespace Synotec.Mobile
{
	public class AppSettings
	{
		public string CurrentTranslation { get; set; }
		public bool DemoEnabled { get; set; }
		public bool ForgotPasswordEnabled { get; set; }
		public string TranslationETag { get; set; }
		public DateTime? LastInteractedTime { get; set; }
        public string ApiServiceUrl { get; set; }   //Needed when user has not logged in yet
        public MappingSettings MapSettings { get; set; }

        /// <summary>
        /// Worked out from the file system's app root on every access, so load and save use the
        /// same settings.jsv.
        /// </summary>
        static string SettingsPath
        {
            get
            {
                return System.IO.Path.Combine(AppConfig.FileSystem.AppRoot, "settings.jsv");
            }
        }

        /// <summary>
        /// Builds a new instance on every call instead of caching one, so changes persist only when
        /// Save is called on the instance being edited. With no file, every property keeps its
        /// default: null strings, false flags and a null time.
        /// </summary>
        public static AppSettings GetInstance()
        {
            AppSettings settings = new AppSettings();

            #region Read Settings From Disk

            if (AppConfig.FileSystem.FileExists(AppSettings.SettingsPath))
            {
                using (var fs = AppConfig.FileSystem.FileOpen(AppSettings.SettingsPath, FileMode.Open))
                using (var sr = new StreamReader(fs))
                {
                    settings = new TypeSerializer<AppSettings>().DeserializeFromReader(sr);

                    sr.Close();
                    fs.Close();
                }
            }

            #endregion  //Read Settings From Disk

            return settings;
        }

		public void Save()
        {
            // JSV text of all public properties, including the nested MapSettings.
            string settings = TypeSerializer.SerializeToString(this);

            AppConfig.FileSystem.FileWriteText(AppSettings.SettingsPath, settings, AppConfig.UseEncryption);

            // Runs on every save, and only after the file has been written.
            FileUploader.SetUploadUrl();
            FileDownloader.SetDownloadUrl();

        }
    }

    public class MappingSettings
    {
        public string TileProvider { get; set; }
        public string TileUrl { get; set; }
        public string TileAttribution { get; set; }
    }




    public class SupportLogin
    {
        /// <summary>
        /// The fields come in order, separated by '+': a hyphenated alphanumeric DeviceId, a
        /// numeric ProviderId and UserId, an alphabetic UploadForReal word and a URL with no '+'.
        /// Then come optional 'word:word' flags for nav buttons and validation, an optional
        /// 'word:id' start screen and trailing digits taken as the password. The pattern is not
        /// anchored, so it can match inside longer input.
        /// </summary>
        static readonly string _supportLoginPattern = @"(?<DeviceId>(?:[a-zA-Z0-9]+-[a-zA-Z0-9-]+))\+(?<ProviderId>\d+)\+(?<UserId>\d+)\+(?<UploadForReal>[a-zA-Z]+)\+(?<URL>[^+]+)\+?(?<AlwaysShowFormNavButtons>[a-zA-Z]+:[a-zA-Z]+)?\+?(?<DisableFormValidation>[a-zA-Z]+:[a-zA-Z]+)?\+?(?<StartScreen>(?:[a-zA-Z]+:[a-zA-Z0-9]+-[a-zA-Z0-9-]+))?\+?(?<Password>\d*)";

        static readonly System.Text.RegularExpressions.Regex _supportLoginRegex = new System.Text.RegularExpressions.Regex(
            _supportLoginPattern,
              System.Text.RegularExpressions.RegexOptions.Compiled
              | System.Text.RegularExpressions.RegexOptions.CultureInvariant
              | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        /// <summary>
        /// The regex runs only on input that passes HasValue.
        /// </summary>
        public static bool IsSupportLoginString(string input)
        {
            return input.HasValue() && _supportLoginRegex.IsMatch(input);
        }

        /// <summary>
        /// password is set to null first and stays null when the regex fails. After a match it
        /// holds the Password group's text, which is empty when no digits trail.
        /// </summary>
        public static SupportLogin FromSupportLoginString(string input, out string password)
        {
            password = null;

            #region Setup Parsers

            var matches = _supportLoginRegex.Match(input);
            if (!matches.Success)
                return null;

            password = matches.Groups["Password"]?.Value;

            int? providerId = matches.Groups["ProviderId"]?.Value.ToIntOrNull();
            int? userId = matches.Groups["UserId"]?.Value.ToIntOrNull();
            Guid? deviceId = matches.Groups["DeviceId"]?.Value.ToGuidOrNull();
            string url = matches.Groups["URL"]?.Value;
            // True only when the word is 'upload' in any letter case, so 'Upload' gives true and
            // 'test' gives false.
            bool? uploadFormForReal = matches.Groups["UploadForReal"]?.Value.Equals("upload", StringComparison.OrdinalIgnoreCase);
            // An unmatched optional group yields empty text, so the flag becomes false. A matched
            // one counts as true only if it contains lowercase 'true'.
            bool? alwaysShowFormNavButtons = matches.Groups["AlwaysShowFormNavButtons"]?.Value.Contains("true");
            bool? disableFormValidation = matches.Groups["DisableFormValidation"]?.Value.Contains("true");
            // An absent start screen splits into one empty part and gives Guid.Empty. 'home:ab-cd'
            // splits into two parts, and the second part is converted.
            var startScreenParts = matches.Groups["StartScreen"]?.Value.Split(':');
            Guid? startScreenId = startScreenParts.Length == 2 ? startScreenParts[1].ToGuidOrNull() : Guid.Empty;

            // A null here comes from a failed number or Guid conversion and rejects the whole
            // string. After a match, password is never null, so it never triggers this.
            var args = new object[] { providerId, userId, deviceId, password, startScreenId };
            if (args.Any(v => v == null)) return null;

            #endregion  //Setup Parsers

            #region Create SupportLogin

            //Create Support Login from parameters
            var login = new SupportLogin
            {
                ProviderId = providerId.Value,
                UserId = userId.Value,
                DeviceId = deviceId.Value,
                Url = url,
                UploadFormForReal = uploadFormForReal.GetValueOrDefault(),
                AlwaysShowFormNavButtons = alwaysShowFormNavButtons.GetValueOrDefault(),
                DisableFormValidation = disableFormValidation.GetValueOrDefault(),
                StartScreen = startScreenId.Value
            };

            #endregion  //Create SupportLogin

            return login;
        }

        public int ProviderId { get; private set; }
        public int UserId { get; private set; }
        public Guid DeviceId { get; private set; }
        public bool UploadFormForReal { get; private set; }
        public string Url { get; private set; }
        public bool AlwaysShowFormNavButtons { get; private set; }
        public bool DisableFormValidation { get; private set; }

        public Guid StartScreen { get; private set; }

        private SupportLogin() { }   //prevent empty construction
    }
}
