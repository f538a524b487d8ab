/*
 * Five request formats; Json is 0, and the raw variants are 3 and 4.
 */
namespace Synotec.Common
{
    public enum RESTFormat
    {
        Json,
        Xml,
        UrlEncoded,
        RawJson,
        RawXml
    }
}
