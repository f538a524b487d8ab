/*
 * Data contracts for a screen definition sent to the mobile app and for one form's settings.
 * ScreenData carries identity, type, status, version and display fields, plus several Jsv-suffixed
 * string payloads for data sources, media, configuration, layout and elements. FormConfig holds
 * per-form options and derives CanKeepHistory from two of them. Only members marked DataMember are
 * serialized.
 */
namespace Synotec.Common.ServiceModel.Mobile
{
    using System;
    using System.Runtime.Serialization;
    using Synotec.Common.Utils;
    using Synotec.Common.ServiceModel.Screens;


#pragma warning disable 1591 // Ignore missing ducmentation for now

    [DataContract]
    public class ScreenData
    {
        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public int ProviderId { get; set; }
        [DataMember]
        public Guid ScreenKey { get; set; }
        [DataMember]
        public ScreenType ScreenType { get; set; }
        [DataMember]
        public ScreenStatus Status { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int VersionNo { get; set; }

        [DataMember]
        public string ExternalId { get; set; }
        [DataMember]
        public DateTime LastUpdated { get; set; }
        [DataMember]
        public string Icon { get; set; }
        [DataMember]
        public int DisplayOrder { get; set; }
        [DataMember]
        public bool IsHidden { get; set; }
     
        /// <summary>
        /// The Jsv-suffixed members are plain strings; this type does not parse them, so whoever
        /// reads them must decode their content.
        /// </summary>
        [DataMember]
        public string DataSourceJsv { get; set; }
        [DataMember]
        public string MediaFileJsv { get; set; }

        [DataMember]
        public string AppTemplateName { get; set; }

        [DataMember]
        public string BaseConfigJsv { get; set; }
        [DataMember]
        public string ConfigJsv { get; set; }

        [DataMember]
        public string LayoutJsv { get; set; }
        [DataMember]
        public string ElementsJsv { get; set; }
        [DataMember]
        public string ETag { get; set; }
    }

    [DataContract]
    public class FormConfig
    {
        [DataMember]
        public string LanguagePref { get; set; }
        [DataMember]
        public bool LogUserLocation { get; set; }
        [DataMember]
        public bool NoUpload { get; set; }
        [DataMember]
        public string HistoryDataName { get; set; }
        [DataMember]
        public double SubmitWithin { get; set; }
        [DataMember]
        public int HistoryDays { get; set; }
        [DataMember]
        public bool HideSplash { get; set; }
        [DataMember]
        public bool HideFromUsers { get; set; }
        [DataMember]
        public bool IgnoreInProgressEntries { get; set; }
        /// <summary>
        /// This DataMember attribute binds to CanEditEntries below, because an attribute applies to
        /// the next declaration even when a comment sits between them.
        /// </summary>
        [DataMember]

        // We no longer need to "can" edit it from admin, let users edit call this
        public bool CanEditEntries { get; set; }  

        /// <summary>
        /// IgnoreDataMember keeps this computed, get-only value out of serialization, so it is
        /// always derived again on the receiving side.
        /// </summary>
        [IgnoreDataMember]
        public bool CanKeepHistory
        {
            // Gives true only when HistoryDays is positive and uploads are allowed. For example,
            // HistoryDays 7 with NoUpload false gives true, while HistoryDays 0, or NoUpload true,
            // gives false.
            get { return (HistoryDays  > 0) && (!NoUpload); }
        }
    }

#pragma warning restore 1591
}
