using System;
using System.IO;
using System.Linq;
using System.Text;
using TinyIoC;
using TinyMessenger;
using Synotec.Common;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.Utils;

namespace Synotec.Mobile
{
    /// <summary>
    /// Static service locator and configuration of the app. The services are resolved from IoC
    /// on each read, so a read after the container lost them throws TinyIoCResolutionException.
    /// </summary>
    public static class AppConfig
    {
        /// <summary>
        /// The only setting naming the server: its site root or API base, as the platform's
        /// environment (AndroidEnvironment) sets it.
        /// </summary>
        public const string API_URL_VARIABLE = "SYNOTEC_API_URL";
        const string API_PATH = "/api/mobile/v2/";

        static Provider _provider;
        static GlobalValues _globalValues;

        public static TinyIoCContainer IoC { get; } = new TinyIoCContainer();

        public static FileSystemBase FileSystem => IoC.Resolve<FileSystemBase>();
        public static DeviceBase DeviceInfo => IoC.Resolve<DeviceBase>();
        public static GeoBase Geo => IoC.Resolve<GeoBase>();
        public static LoggerBase Logger => IoC.Resolve<LoggerBase>();
        public static StylesBase Styles => IoC.Resolve<StylesBase>();
        public static NavigationBase Navigation => IoC.Resolve<NavigationBase>();
        public static UploadServiceBase UploadService => IoC.Resolve<UploadServiceBase>();
        public static DownloadServiceBase DownloadService => IoC.Resolve<DownloadServiceBase>();

        public static AppSettings Settings { get; private set; }
        public static ITinyMessengerHub MessengerHub { get; private set; }
        public static AppUser User { get; private set; }
        public static CryptoHelper Crypto { get; set; }
        public static SupportLogin SupportLogin { get; set; }
        /// <summary>
        /// Set only while recording a support session; no recording is started on this platform.
        /// </summary>
        public static AppRecorder Recorder { get; private set; }
        /// <summary>
        /// Set only when the forms run as a web form; null in the app.
        /// </summary>
        public static WebFormData WebForm { get; private set; }

        /// <summary>
        /// Files are kept plain: AppSettings.GetInstance reads settings.jsv without decrypting.
        /// </summary>
        public static bool UseEncryption => false;

        /// <summary>
        /// True once no user is signed in any more (logged out or cleared), so workers stop.
        /// </summary>
        public static bool IsEmpty => User == null;

        public static string Language => Settings?.CurrentTranslation;

        /// <summary>
        /// The provider of the signed-in user, read from the user's database once and kept until
        /// ReloadProvider or SetUser.
        /// </summary>
        public static Provider Provider
        {
            get
            {
                if (_provider == null && User != null && FileSystem.UserRoot != null)
                    _provider = Provider.Get();
                return _provider;
            }
        }

        public static GlobalValues GlobalValues
        {
            get
            {
                if (_globalValues == null)
                {
                    var values = new GlobalValues();
                    values.Load();
                    _globalValues = values;
                }
                return _globalValues;
            }
        }

        /// <summary>
        /// Called once the platform services and navigation are registered.
        /// </summary>
        public static void Initialise()
        {
            MessengerHub = new TinyMessengerHub();
            FileSystem.DirectoryCreate(FileSystem.AppRoot);
            FileSystem.DirectoryCreate(FileSystem.TempFilesRoot);
            Settings = AppSettings.GetInstance();
            if (!Settings.ApiServiceUrl.HasValue())
                Settings.ApiServiceUrl = GetProdAPIUrl();
        }

        /// <summary>
        /// Makes the user current and points the user root (and with it the databases) at the
        /// user's folder; null signs out.
        /// </summary>
        public static void SetUser(AppUser user)
        {
            User = user;
            FileSystem.SetUserRoot(user?.Id ?? 0);
            _provider = null;
            _globalValues = null;
        }

        public static void ReloadProvider()
        {
            _provider = null;
            _provider = Provider;
        }

        public static string GetProdAPIUrl() => AddAPIToUrl(System.Environment.GetEnvironmentVariable(API_URL_VARIABLE));

        /// <summary>
        /// Test logins ("test+...") go to the same configured server.
        /// </summary>
        public static string GetTestAPIUrl() => GetProdAPIUrl();

        /// <summary>
        /// The site root of an API base: the url cut before "/api", without a trailing slash.
        /// </summary>
        public static string StripAPIFromUrl(string url)
        {
            if (!url.HasValue())
                return url;
            var i = url.IndexOf("/api", StringComparison.OrdinalIgnoreCase);
            return (i < 0 ? url : url.Substring(0, i)).TrimEnd('/');
        }

        /// <summary>
        /// The API base of a site root (an url that already holds "/api" is only cut back to its
        /// site root first); null for an empty url.
        /// </summary>
        public static string AddAPIToUrl(string url) => url.HasValue() ? StripAPIFromUrl(url) + API_PATH : null;

        /// <summary>
        /// Major.minor of the installed build, e.g. "23.09".
        /// </summary>
        public static string AppVersion => string.Join(".", FullAppVersion.Split('.').Take(2));

        public static string FullAppVersion => DeviceInfo.AppBuildVersion ?? string.Empty;

        static AppConfigData ProviderConfig => Provider?.Config;

        public static string CurrentTitleColor1 => ProviderConfig?.TitleColor1 ?? Styles.Color_DefaultBg1;
        public static string CurrentTitleColor2 => ProviderConfig?.TitleColor2 ?? Styles.Color_DefaultBg2;
        public static string CurrentTitleColor3 => ProviderConfig?.TitleColor3 ?? Styles.Color_DefaultBg3;
        public static string CurrentTitleTextColor => ProviderConfig?.TitleTextColor ?? Styles.Color_DefaultTitleTextColor;
        public static string CurrentBackgroundColor1 => ProviderConfig?.BackgroundColor1 ?? Styles.Color_DefaultBg1;
        public static string CurrentBackgroundColor2 => ProviderConfig?.BackgroundColor2 ?? Styles.Color_DefaultBg2;
        public static string CurrentIconColor => ProviderConfig?.IconColor;

        /// <summary>
        /// Single-colour icon sets can be tinted; the Color* sets are multi-coloured.
        /// </summary>
        public static bool CurrentIconSetIsSolid => !(ProviderConfig?.IconSet ?? IconSet.Default).ToString().StartsWith("Color");

        public static bool ShouldShowScrollBars() => User?.ShowScrollbars ?? (DeviceInfo.OS == DeviceOS.Windows && !DeviceInfo.IsTouchEnabled);

        /// <summary>
        /// The encoding the provider's server writes text files in; UTF-8 when not configured.
        /// </summary>
        public static Encoding ServerTextFileEncoding
        {
            get
            {
                var name = ProviderConfig?.ServerTextFileEncoding;
                return name.HasValue() ? Encoding.GetEncoding(name) : Encoding.UTF8;
            }
        }

        static string UserPath(string folder)
        {
            var path = Path.Combine(FileSystem.UserRoot, folder);
            FileSystem.DirectoryCreate(path);
            return path;
        }

        public static string FormEntriesPath => UserPath("FormEntries");
        public static string DataSourcesPath => UserPath("DataSources");
        public static string ScreensPath => UserPath("Screens");
        public static string ProvidersPath => UserPath("Providers");
        public static string IconsPath => UserPath("Icons");
        public static string TasksPath => UserPath("Tasks");
        public static string ImagesPath => UserPath("Images");
        public static string FilesPath => UserPath("Files");
        public static string DocsPath => UserPath("Docs");

        public static string TempImageCapturePath => TempPath("capture.jpg");

        /// <summary>
        /// Callers replace ".file" with the extension of the file they fetch.
        /// </summary>
        public static string TempFileCapturePath => TempPath("capture.file");

        static string TempPath(string fileName)
        {
            FileSystem.DirectoryCreate(FileSystem.TempFilesRoot);
            return Path.Combine(FileSystem.TempFilesRoot, fileName);
        }
    }
}
