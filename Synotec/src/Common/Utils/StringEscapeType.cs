/*
 * Escape by double or single quote; DoubleQuote is 0 and the default.
 */
namespace Synotec.Common.Utils
{
    public enum StringEscapeType
    {
        DoubleQuote,
        SingleQuote
    }
}
