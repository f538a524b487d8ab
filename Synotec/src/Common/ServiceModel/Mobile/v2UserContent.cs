/*
 * Request and response types for POST /mobile/v2/usercontent. The request sends the access key,
 * the last update time, provider and translation tags, the screen and document tags the device
 * holds, a position and optional web form data. The response returns the current screen and
 * document ids, any new screen and document definitions, and changed provider, translation and
 * config data. It also returns a new LastUpdated, logging settings, a user notice and missing-file
 * requests.
 */
namespace Synotec.Common.ServiceModel.Mobile
{
    using System;
    using System.Collections.Generic;
    using Synotec.Common.ServiceModel.Screens;
    using Synotec.Common.Attributes;
    using ServiceStack.ServiceInterface.ServiceModel;

#pragma warning disable 1591 // Ignore missing ducmentation for now

    [Route("/mobile/v2/usercontent", "POST")]
    public class UserContentTx
    {
        public string AccessKey { get; set; }
        /// <summary>
        /// LastUpdated is a non-nullable DateTime, so a first request that leaves it empty carries
        /// DateTime.MinValue.
        /// </summary>
        public DateTime LastUpdated { get; set; }  // empty on first request
        public string ProviderTag { get; set; }  //v22.06.1
        public string TranslationsTag { get; set; }  //v22.06.1
        public string PnsId { get; set; }
        public string AppVersion { get; set; }
        /// <summary>
        /// Each tag list holds EntityTag values, the same type TaskSearch uses for TaskTags.
        /// </summary>
        public List<EntityTag> ScreenTags { get; set; }
        public List<EntityTag> DocTags { get; set; }
        public GeoPosition Location { get; set; }
        // added 23.07
        public WebFormData WebForm { get; set; }
    }

    public class UserContentTxResponse
    {
        public string MetaDataJsv { get; set; }
        public string ConfigJsv { get; set; }
        public string UserGroupsJsv { get; set; }  //v22.06.1
        public ProviderData ProviderUpdate { get; set; }  // v21.13
        public Guid StartScreenKey { get; set; }
        /// <summary>
        /// ScreenIds names screens by id only; full records for screens the device needs come
        /// separately in NewScreens, and DocIds and NewDocs follow the same split.
        /// </summary>
        public List<Guid> ScreenIds { get; set; }
        public List<Guid> DocIds { get; set; }
        /// <summary>
        /// NewScreens reuses ScreenData, whose Jsv string payloads stay undecoded in this response.
        /// </summary>
        public List<ScreenData> NewScreens { get; set; }
        public List<DocDefinitionData> NewDocs { get; set; }
        public string NewTranslationJsv { get; set; }
        public string TranslationETag { get; set; }
        public AppConfigData AppConfig { get; set; }  // New Device config v21.13
        /// <summary>
        /// The response has its own LastUpdated, of the same type as the request field.
        /// </summary>
        public DateTime LastUpdated { get; set; }
        public int LogLevel { get; set; }
        public string DumpRequest { get; set; }

        // New on 23.01
        public string UserNotice { get; set; }
        public string UserNoticeUrl { get; set; }
        // v21.03
        public List<MissingFileRequest> MissingFileRequests { get; set; }

        // This common property is not used but is here to make the deserialization code
        // easier to manage.
        public ResponseStatus ResponseStatus { get; set; }

    }

#pragma warning restore 1591 // Ignore missing ducmentation for now
}
