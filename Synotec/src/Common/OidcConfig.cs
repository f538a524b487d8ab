/*
 * Plain holder for sign-in settings: authority, client id and secret, session, log-off URL, auth
 * type and several identifiers.
 */
namespace Synotec.Common
{
    public class OidcConfig
    {
        public string Authority { get; set; }

        public string ClientId { get; set; }

        public string Session { get; set; }

        public AuthType AuthType { get; set; }

        public string LogOffUrl { get; set; }

        public string ClientSecret { get; set; }

        public string IdpId { get; set; }

        public string SaasId { get; set; }

        public string ConnectionId { get; set; }
    }
}
