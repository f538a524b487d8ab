/*
 * Carries a URL's credentials, its raw and cleaned forms and an FTP flag, with no logic.
 */
namespace Synotec.Common.Utils
{
    public class UrlInfo
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string RawUrl { get; set; }

        public string CleanUrl { get; set; }

        public bool IsFtp { get; set; }
    }
}
