/*
 * Holds the HTTP method names as constants, each string matching its identifier exactly.
 */
namespace Synotec.Common
{
    public static class HttpVerb
    {
        public const string GET = "GET";
        public const string POST = "POST";
        public const string PUT = "PUT";
        public const string DELETE = "DELETE";
        public const string PATCH = "PATCH";
    }
}
