namespace Synotec.Common.ServiceModel.Mobile
{
    using System;
    using System.Collections.Generic;
    using Synotec.Common.Attributes;
    using Synotec.Common.ServiceModel.Server;
    using Synotec.Common.ServiceModel.Screens;
    using Synotec.Common.Utils;

#pragma warning disable 1591 // Ignore missing ducmentation for now

    /// <summary>
    /// Provider settings sent at login and again in UserContentTxResponse.ProviderUpdate.
    /// </summary>
    public class ProviderData
    {
        public int Id { get; set; }
        public int VendorId { get; set; }
        public int MasterId { get; set; }
        public int BillingId { get; set; }
        public string Name { get; set; }
        public string PrimaryUrl { get; set; }
        public string SecondaryUrl { get; set; }
        public string TertiaryUrl { get; set; }
        /// <summary>
        /// Kept as a string, so the client must parse it before use.
        /// </summary>
        public string PublicKey { get; set; }
        public bool HasLogo { get; set; }
        public bool HasLetterhead { get; set; }
        public string ETag { get; set; }
        public string MetaDataJsv { get; set; }
        // v22.06.1 - Added 2FA codes
        public bool IsTwoFAEnabled { get; set; }
        // v23.10 - 2FA config options
        public bool TwoFAVerifyOnEachLogin { get; set; }
        public string GlobalAppMapsUrl { get; set; }

        // This is used in the new RulesEngine
        public MeasurementType MeasurementType { get; set; }
        //v23.10 - to "sign out" idle sessions - to be populated every UsingContentRequest
        public long? AppSessionExpiryTicks { get; set; }


        // Deprecated
        [Obsolete("Marked deprecated on 2022-06-03 - Should get removed end of 2022.")]
        public string AddOnsJsv { get; set; }

        [Obsolete("Deprecated since 2016. Don't use this property anymore in app, use ProviderData directly.")]
        public AppConfigData Config { get; set; }
    }

    /// <summary>
    /// Device config sent as AppConfig in UserContentTxResponse.
    /// </summary>
    public class AppConfigData
    {
        public string TitleColor1 { get; set; }
        public string TitleColor2 { get; set; }
        public string TitleColor3 { get; set; }
        public string TitleTextColor { get; set; }

        public string BackgroundColor1 { get; set; }
        public string BackgroundColor2 { get; set; }

        public ScreenDesignFontStyle NavStyle { get; set; }

        public string IconColor { get; set; }
        public IconSet IconSet { get; set; }
        public List<EntityTag> CustomIcons { get; set; }

        public bool SaveUser { get; set; }
        public bool DisablePassChange { get; set; }
        public bool DisableRememberAnswers { get; set; }


        public bool WaitForAppSync { get; set; }
        public bool SyncOnAppLink { get; set; }
        public bool LogUserLocation { get; set; }
        public bool ShowDraftBadges { get; set; }


        // Collector specific stuff (COLLECTOR_SPECIFIC)
        public bool HideTaskStatus { get; set; }

        // Added at v19.1 to add format options
        public string DateFormat { get; set; }
        /// <summary>
        /// GetDateTimeFormat joins this with DateFormat.
        /// </summary>
        public string TimeFormat { get; set; }
        public bool UseProviderFormats { get; set; }

        // Methods
        public string GetDateTimeFormat()
        {
            // When neither format has a value, return null so callers fall back to their default
            // format.
            if (!DateFormat.HasValue() && !TimeFormat.HasValue())
                return null;
            // A missing part adds nothing but the space stays, e.g. "dd/MM/yyyy" with no time
            // gives "dd/MM/yyyy ".
            return DateFormat + " " + TimeFormat;
        }

        // v19.6.1 - Inbound messagees
        public LaunchOptionsData LaunchData { get; set; }

        //v23.09 config
        public string ServerTextFileEncoding { get; set; }
        // This is used in the new RulesEngine
        public MeasurementType MeasurementType { get; set; }
    }


    // Tells apps what to do when it receives inbound messages
    public class LaunchOptionsData
    {
        public List<LaunchRuleData> LaunchRules { get; set; }
    }

    public class LaunchRuleData
    {
        public string IncomingValue { get; set; }  // invoke this action when matching incomingValue is received
        /// <summary>
        /// An example formula is "B2 = Form:Start".
        /// </summary>
        public string Formula { get; set; }  // B2 = Form:Start

        // These are the fallback values if logged out.  It will be executed after login, based on rule
        public string InteractTarget { get; set; }
        /// <summary>
        /// Held until the user logs in, then run under the matching rule.
        /// </summary>
        public string InteractValue { get; set; }
    }

#pragma warning restore 1591 // Ignore missing ducmentation for now
}
