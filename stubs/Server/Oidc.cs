// Stands in for the single-sign-on identity provider (OpenID Connect, code flow with PKCE) and the authenticator's TOTP check.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Synotec.Server
{
    public static class Totp
    {
        const string B32 = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static string NewSecret() => new string(RandomNumberGenerator.GetBytes(20).Select(b => B32[b % 32]).ToArray());

        static byte[] FromBase32(string s)
        {
            var bits = string.Concat(s.TrimEnd('=').ToUpperInvariant().Select(c => Convert.ToString(B32.IndexOf(c), 2).PadLeft(5, '0')));
            return Enumerable.Range(0, bits.Length / 8).Select(i => Convert.ToByte(bits.Substring(i * 8, 8), 2)).ToArray();
        }

        public static string Code(string secret, long step)
        {
            var msg = BitConverter.GetBytes(step);
            if (BitConverter.IsLittleEndian) Array.Reverse(msg);
            var h = HMACSHA1.HashData(FromBase32(secret), msg);
            var o = h[^1] & 0xf;
            var bin = ((h[o] & 0x7f) << 24) | (h[o + 1] << 16) | (h[o + 2] << 8) | h[o + 3];
            return (bin % 1000000).ToString("D6");
        }

        /// <summary>RFC 6238: 30 s steps, one step of drift either way.</summary>
        public static bool Check(string secret, string code)
        {
            var step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
            return secret != null && code != null && Enumerable.Range(-1, 3).Any(d => Code(secret, step + d) == code.Trim());
        }
    }

    /// <summary>
    /// Discovery, keys, authorize (a sign-in form), token (RS256 id token with nonce and at_hash),
    /// userinfo and logout, under {site}/oidc. Users are the seed users with an Oidc section.
    /// </summary>
    public class Oidc
    {
        readonly Server _s;
        /// <summary>
        /// The signing key is new on each start, so tokens issued before a restart no longer
        /// verify.
        /// </summary>
        readonly RSA _key = RSA.Create(2048);
        readonly string _kid = Guid.NewGuid().ToString("N");
        readonly ConcurrentDictionary<string, (UserSeed User, string ClientId, string Redirect, string Nonce, string Challenge, DateTime Exp)> _codes = new();
        readonly ConcurrentDictionary<string, UserSeed> _tokens = new();

        public Oidc(Server s) { _s = s; }

        public static string Authority(string site) => site + "/oidc";

        static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        static IResult Json(object o) => Results.Text(JsonSerializer.Serialize(o), "application/json");

        public void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/oidc/.well-known/openid-configuration", (HttpContext c) =>
            {
                var a = Authority(Server.Site(c));
                return Json(new Dictionary<string, object>
                {
                    ["issuer"] = a,
                    ["authorization_endpoint"] = a + "/authorize",
                    ["token_endpoint"] = a + "/token",
                    ["userinfo_endpoint"] = a + "/userinfo",
                    ["jwks_uri"] = a + "/jwks",
                    ["end_session_endpoint"] = a + "/logout",
                    ["response_types_supported"] = new[] { "code" },
                    ["subject_types_supported"] = new[] { "public" },
                    ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                    ["code_challenge_methods_supported"] = new[] { "S256", "plain" },
                    ["scopes_supported"] = new[] { "openid", "profile", "email", "offline_access" }
                });
            });
            app.MapGet("/oidc/jwks", () =>
            {
                var p = _key.ExportParameters(false);
                return Json(new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = _kid, n = B64(p.Modulus), e = B64(p.Exponent) } } });
            });
            // No sign-in session is kept: every authorize request shows the form, and scope and
            // response_type are not checked.
            app.MapGet("/oidc/authorize", (HttpContext c) => Results.Content(Form(c.Request.Query.ToDictionary(q => q.Key, q => q.Value.ToString()), null), "text/html"));
            app.MapPost("/oidc/authorize", async Task<IResult> (HttpContext c) =>
            {
                var f = (await c.Request.ReadFormAsync()).ToDictionary(q => q.Key, q => q.Value.ToString());
                string V(string k) => f.TryGetValue(k, out var v) ? v : null;
                var user = _s.SeedUsers().FirstOrDefault(u => u.Oidc != null && u.Oidc.ClientId == V("client_id")
                    && (Same(u.LoginId, V("username")) || Same(u.Email, V("username"))) && u.Oidc.Password == V("password"));
                if (user == null) return Results.Content(Form(f, "Invalid user name or password."), "text/html");
                var code = B64(RandomNumberGenerator.GetBytes(24));
                _codes[code] = (user, V("client_id"), V("redirect_uri"), V("nonce"), V("code_challenge_method") == "plain" ? "plain:" + V("code_challenge") : V("code_challenge"), DateTime.UtcNow.AddMinutes(5));
                var r = V("redirect_uri");
                return Results.Redirect(r + (r.Contains('?') ? "&" : "?") + "code=" + code + "&state=" + WebUtility.UrlEncode(V("state")));
            });
            // Only the authorization_code grant is accepted; no refresh token is issued, though
            // offline_access is listed.
            app.MapPost("/oidc/token", async Task<IResult> (HttpContext c) =>
            {
                var f = await c.Request.ReadFormAsync();
                if (f["grant_type"] != "authorization_code" || !_codes.TryRemove(f["code"].ToString(), out var g) || g.Exp < DateTime.UtcNow
                    || g.ClientId != f["client_id"] || g.Redirect != f["redirect_uri"] || !Pkce(g.Challenge, f["code_verifier"])
                    || (g.User.Oidc.ClientSecret != null && g.User.Oidc.ClientSecret != f["client_secret"]))
                    return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
                var access = B64(RandomNumberGenerator.GetBytes(32));
                // Access tokens stay valid until restart; userinfo does not check the expires_in
                // given below.
                _tokens[access] = g.User;
                var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                var claims = Claims(g.User);
                claims["iss"] = Authority(Server.Site(c));
                claims["aud"] = g.ClientId;
                claims["iat"] = now;
                claims["exp"] = now + 3600;
                if (g.Nonce != null) claims["nonce"] = g.Nonce;
                claims["at_hash"] = B64(SHA256.HashData(Encoding.ASCII.GetBytes(access)).Take(16).ToArray());
                return Json(new { access_token = access, token_type = "Bearer", expires_in = 3600, id_token = Jwt(claims) });
            });
            app.MapGet("/oidc/userinfo", (HttpContext c) =>
            {
                var auth = c.Request.Headers.Authorization.ToString();
                return auth.StartsWith("Bearer ") && _tokens.TryGetValue(auth.Substring(7), out var u) ? Json(Claims(u)) : Results.StatusCode(401);
            });
            app.MapGet("/oidc/logout", (HttpContext c) =>
            {
                // No session exists, so logout only shows a page or redirects back.
                var back = c.Request.Query["post_logout_redirect_uri"].ToString();
                return string.IsNullOrEmpty(back) ? Results.Content("<html><body>Signed out.</body></html>", "text/html") : Results.Redirect(back);
            });
        }

        static bool Same(string a, string b) => a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        static bool Pkce(string challenge, string verifier)
        {
            if (challenge == null) return true;
            if (challenge.StartsWith("plain:")) return challenge.Substring(6) == verifier;
            return verifier != null && B64(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))) == challenge;
        }

        static Dictionary<string, object> Claims(UserSeed u) => new()
        {
            ["sub"] = u.Oidc.Subject,
            ["email"] = u.Email ?? u.LoginId,
            ["preferred_username"] = u.LoginId,
            ["name"] = (u.FirstName + " " + u.LastName).Trim()
        };

        string Jwt(Dictionary<string, object> claims)
        {
            var head = B64(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { alg = "RS256", typ = "JWT", kid = _kid })));
            var body = B64(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(claims)));
            var sig = _key.SignData(Encoding.ASCII.GetBytes(head + "." + body), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return head + "." + body + "." + B64(sig);
        }

        static string Form(Dictionary<string, string> q, string error)
        {
            var sb = new StringBuilder("<html><body><h3>Sign in</h3>");
            if (error != null) sb.Append("<p>").Append(WebUtility.HtmlEncode(error)).Append("</p>");
            sb.Append("<form method=\"post\" action=\"authorize\">");
            foreach (var kv in q.Where(kv => kv.Key != "username" && kv.Key != "password"))
                sb.Append($"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(kv.Key)}\" value=\"{WebUtility.HtmlEncode(kv.Value)}\"/>");
            sb.Append("<input name=\"username\"/><input name=\"password\" type=\"password\"/><button type=\"submit\">Sign in</button></form></body></html>");
            return sb.ToString();
        }
    }
}
