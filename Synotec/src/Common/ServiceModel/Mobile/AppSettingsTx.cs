namespace Synotec.Common.ServiceModel.Mobile
{
    using Synotec.Common.Attributes;
    using Synotec.Common.Utils;
    using ServiceStack.ServiceInterface.ServiceModel;

    /// <summary>
    /// Can be called before login, which is why AccessKey may be empty.
    /// </summary>
    [Route("/mobile/v2/appsettings", "PUT")]
    public class AppSettingsTx
    {
        // These are the same params passed to UserContent and used in launch app:
        public string AccessKey { get; set; }  // If user has logged in
        public string TranslationsTag { get; set; }
    }

    public class AppSettingsTxResponse
    {
        public string NewTranslationJsv { get; set; }  // will be set only if TranslationsTag sent in request is stale
        /// <summary>
        /// Store this and send it back as TranslationsTag next time, so unchanged translations are
        /// not downloaded again.
        /// </summary>
        public string TranslationETag { get; set; }

        public bool DemoEnabled { get; set; }
        public bool ForgotPasswordEnabled { get; set; }

        public string MapTileProvider { get; set; }
        public string MapTileUrl { get; set; }
        public string MapTileAttribution { get; set; }
        // This common property is not used but is here to make the deserialization code
        // easier to manage.
        public ResponseStatus ResponseStatus { get; set; }
    }
}
