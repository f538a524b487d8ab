namespace Synotec.Common.ServiceModel.Mobile
{
    using System;
    using System.Collections.Generic;
    using Synotec.Common.Attributes;
    using Synotec.Common.ServiceModel.Server;
    using Synotec.Common.ServiceModel.Screens;
    using ServiceStack.ServiceInterface.ServiceModel;

#pragma warning disable 1591 // Ignore missing ducmentation for now

    /// <summary>
    /// Sent inside TaskSearchResponse as UserData, so task syncs can refresh the user's profile.
    /// </summary>
    public class UserTx
    {
        public string AccessKey { get; set; }
        public Guid DeviceId { get; set; }
        public int UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string LoginId { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
        public string UserExternalId { get; set; }
        public DeviceOS OS { get; set; }
        public string OSVersion { get; set; }
        public string Hardware { get; set; }
        public string AppVersion { get; set; }
        public DateTime LastPasswordChange { get; set; }
        // v22.06.1
        public string MetaDataJsv { get; set; }
        public LoginAuthMethod AuthMethod { get; set; }
    }

    /// <summary>
    /// Both GET and PUT map here; the response returns the same shape through LoginTxResponse.User.
    /// </summary>
    [Route("/mobile/v2/login", "GET,PUT")]
    public class LoginTx
    {
        public string AccessKey { get; set; }
        public Guid DeviceId { get; set; }
        public int UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string LoginId { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
        public string UserExternalId { get; set; }
        public DeviceOS OS { get; set; }
        public string OSVersion { get; set; }
        public string Hardware { get; set; }
        public string AppVersion { get; set; }
        public DateTime LastPasswordChange { get; set; }
        public string ConfigJsv { get; set; }
        public string MetaDataJsv { get; set; }
        public int SelectedProviderId { get; set; }
        public bool IsDemo { get; set; }
        public string OidcSession { get; set; }

        //v23.09
        public int RequestCount { get; set; }  // PRE 23.09 will be 0 or null
        /// <summary>
        /// Only sent when the server asks for a second factor after TOTPRequiredException.
        /// </summary>
        public string TotpCode { get; set; } // this is the users 6 digit code (OTP)
        public LoginAuthMethod AuthMethod { get; set; }

        // Added 23.09
        public string WebFormLinkPayload { get; set; }
    }

    public class LoginTxResponse
    {
        /// <summary>
        /// Typed as LoginTx, not UserTx, so fields such as ConfigJsv and MetaDataJsv can come back
        /// on login.
        /// </summary>
        public LoginTx User { get; set; }

        public ProviderData Provider { get; set; }

        /// <summary>
        /// Filled when the user belongs to several providers; the choice goes back in
        /// SelectedProviderId.
        /// </summary>
        public List<ProviderData> Providers { get; set; }

        // Added 23.07 - will be null for v23.07 most cases
        public WebFormData WebForm { get; set; }

        // This common property is not used but is here to make the deserialization code
        // easier to manage.
        public ResponseStatus ResponseStatus { get; set; }
    }

    [Route("/mobile/v2/loginmethod", "GET")]
    public class LoginMethodTx
    {
        public string AccessKey { get; set; }
        public string LoginId { get; set; }
        public string Email { get; set; }
        public int RequestCount { get; set; }

        // This param added v23.09
        public bool? IsWeb { get; set; }
    }

    public class LoginMethodTxResponse
    {
        /// <summary>
        /// Tells the client which login screen to show before it asks for a password.
        /// </summary>
        public LoginAuthMethod Method { get; set; }
        public OidcConfig OidcConfig { get; set; }
        // Null, except for Oidc method
        public string Host { get; set; }
    }

    [Route("/mobile/v2/loginreset", "PUT")]
    public class LoginResetTx
    {
        public string AccessKey { get; set; }
        public string Email { get; set; }
        public string LoginId { get; set; }
        /// <summary>
        /// Nullable so that a reset can be asked for without a provider, for a user who has not yet
        /// picked one.
        /// </summary>
        public int? ProviderId { get; set; }

        public int RequestCount { get; set; }  // makes more sense to include this here

        // Added v23.09
        public bool? IsWeb { get; set; }
    }

    public class LoginResetTxResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public class WebFormData
    {
        // Ensures this device id is not present in the provider
        public const string DEVICE_ID = "42424242-4242-4242-4242-424242424242";

        public Guid ScreenKey { get; set; }
        public bool IsTest { get; set; }  // tells server to either not save screen or save as test ?
        /// <summary>
        /// When this is null, the fixed DEVICE_ID applies.
        /// </summary>
        public Guid? DeviceIdOverride { get; set; }  // not really used for now, keep for next release
    }
#pragma warning restore 1591 // Ignore missing ducmentation for now
}
