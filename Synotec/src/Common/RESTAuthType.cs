/*
 * Either no authentication or Basic; None is 0 and the default.
 */
namespace Synotec.Common
{
    public enum RESTAuthType
    {
        None,
        Basic
    }
}
