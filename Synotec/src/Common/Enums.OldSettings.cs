/*
 * Declares the authentication provider and distance unit choices; unset values default to None and
 * Kms.
 */
namespace Synotec.Common
{
    public enum AuthType
    {
        None,
        Okta,
        REST,
        Azure,
        Ping,
    }

    public enum GeoDistanceUnit
    {
        Kms,
        Miles
    }
}
