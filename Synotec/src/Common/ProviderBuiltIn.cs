/*
 * Four built-in provider values, ORGID through PRIVATETOKEN, numbered 0 to 3.
 */
namespace Synotec.Common
{
    public enum ProviderBuiltIn
    {
        ORGID,
        ORGNAME,
        ORGLETTERHEAD,
        PRIVATETOKEN
    };
}
