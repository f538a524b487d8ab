/*
 * Three login methods; Direct is 0, so it is the default.
 */
namespace Synotec.Common
{
    public enum LoginAuthMethod
    {
        Direct,
        Oidc,
        WebForm
    }
}
