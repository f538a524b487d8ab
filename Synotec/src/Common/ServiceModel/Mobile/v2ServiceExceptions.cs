/*
 * Declares the AccessKey type and the exception types that the mobile v2 service maps its errors
 * to. Each exception only passes its message to the base Exception, so callers tell the cases
 * apart by type alone.
 */
using System;
using ServiceStack.ServiceInterface.ServiceModel;

namespace Synotec.Common.ServiceModel.Mobile
{
    #pragma warning disable 1591 // Ignore missing ducmentation for now

    // All custom application exceptions being mapped to IExceptions here
    // If you change anything, search for ThrowIfStoreError in Common.Utils.RestClient to make sure it still maps here
    
    public class AccessKey
    {
        /// <summary>
        /// AccessKey groups device, provider and user ids with an app code and a token. Its
        /// AppVersion is a Double, whereas the request contracts carry AppVersion as a string.
        /// </summary>
        public Guid DeviceId { get; set; }
        public Int32 ProviderId { get; set; }
        public Int32 UserId { get; set; }
        public Double AppVersion { get; set; }
        public string AppCode { get; set; }
        public string Token { get; set; }
    }

    public class DeviceLimitException : Exception
    {
        public DeviceLimitException(string message) : base(message) { }
    }

    public class UserLimitException : Exception
    {
        public UserLimitException(string message) : base(message) { }
    }

    public class AccountSuspendedException : Exception
    {
        public AccountSuspendedException(string message) : base(message) { }
    }

    public class PasswordPolicyException : Exception
    {
        public PasswordPolicyException(string message) : base(message) { }
    }

    /// <summary>
    /// The three TOTP exceptions share the same shape and differ only in type, so a handler must
    /// catch each one by name to react differently.
    /// </summary>
    public class TOTPEnrollmentException : Exception
    {
        public TOTPEnrollmentException(string message) : base(message) { }
    }
    public class TOTPRequiredException : Exception
    {
        public TOTPRequiredException(string message) : base(message) { }
    }
    public class TOTPInvalidException : Exception
    {
        public TOTPInvalidException(string message) : base(message) { }
    }

#pragma warning restore 1591 
}
