// Part of the stand-in for the app's sign-in service: the OAuth/OIDC endpoints the app calls
// (password grant, discovery, JWKS, userinfo) and a plain sign-in page for the browser flow.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TESSALink.Server.SignIn
{
    public static class SignInEndpoints
    {
        public const string AppMetadataClaim = "https://pribevio-ignite-tessalink:auth0:com/app_metadata";

        private static readonly ConcurrentDictionary<string, AuthorizationCode> Codes = new ConcurrentDictionary<string, AuthorizationCode>();

        public static void MapSignIn(this IEndpointRouteBuilder app, ServerSettings settings)
        {
            app.MapGet("/.well-known/openid-configuration", (HttpContext context) => Json(context, 200, new JObject
            {
                ["issuer"] = settings.Issuer,
                ["authorization_endpoint"] = settings.BaseUrl + "/authorize",
                ["token_endpoint"] = settings.BaseUrl + "/oauth/token",
                ["userinfo_endpoint"] = settings.BaseUrl + "/userinfo",
                ["jwks_uri"] = settings.BaseUrl + "/.well-known/jwks.json",
                ["response_types_supported"] = new JArray("code"),
                ["grant_types_supported"] = new JArray("password", "authorization_code"),
                ["subject_types_supported"] = new JArray("public"),
                ["id_token_signing_alg_values_supported"] = new JArray("RS256"),
                ["code_challenge_methods_supported"] = new JArray("S256", "plain"),
                ["scopes_supported"] = new JArray("openid", "profile", "email"),
                ["claims_supported"] = new JArray("sub", "email", "name", "picture", AppMetadataClaim)
            }));

            app.MapGet("/.well-known/jwks.json", (HttpContext context, TokenSigner signer) => Json(context, 200, signer.KeySet()));

            app.MapPost("/oauth/token", async (HttpContext context, AccountStore accounts, TokenSigner signer) =>
            {
                Dictionary<string, string> request = await ReadParameters(context.Request);
                string grantType = Get(request, "grant_type");

                if (grantType == "password")
                {
                    Account account = accounts.CheckPassword(Get(request, "username"), Get(request, "password"));
                    if (account == null)
                    {
                        // The app tells a wrong password by the 403 reason phrase "Forbidden".
                        await Json(context, 403, new JObject { ["error"] = "invalid_grant", ["error_description"] = "Wrong email or password." });
                        return;
                    }

                    await Json(context, 200, IssueTokens(settings, accounts, signer, account, Get(request, "client_id") ?? settings.ClientId, null));
                    return;
                }

                if (grantType == "authorization_code")
                {
                    string code = Get(request, "code");
                    if (code == null || !Codes.TryRemove(code, out AuthorizationCode issued) || issued.ExpiresAt < DateTime.UtcNow
                        || issued.RedirectUri != Get(request, "redirect_uri") || !issued.Verify(Get(request, "code_verifier")))
                    {
                        await Json(context, 403, new JObject { ["error"] = "invalid_grant", ["error_description"] = "Invalid authorization code." });
                        return;
                    }

                    await Json(context, 200, IssueTokens(settings, accounts, signer, accounts.FindBySub(issued.Sub), issued.ClientId, issued.Nonce));
                    return;
                }

                if (grantType == "client_credentials")
                {
                    // Only the server's own domain services (PribeVio.Ignite.AuthenticationProviders.Auth0 Auth0AuthenticationProvider) hold
                    // the secret; the token opens the management API below.
                    if (Get(request, "client_id") != settings.ClientId || Get(request, "client_secret") != settings.ManagementSecret)
                    {
                        await Json(context, 403, new JObject { ["error"] = "access_denied", ["error_description"] = "Unauthorized client." });
                        return;
                    }

                    // The management token is a random opaque string held only in this process's
                    // memory, whereas Auth0 issues a signed JWT for its Management API.
                    await Json(context, 200, new JObject
                    {
                        ["access_token"] = IssueManagementToken(),
                        ["token_type"] = "bearer",
                        ["expires_in"] = 3600
                    });
                    return;
                }

                await Json(context, 400, new JObject { ["error"] = "unsupported_grant_type" });
            });

            MapManagement(app);

            app.MapGet("/userinfo", (HttpContext context, AccountStore accounts) =>
            {
                Account account = accounts.FindByToken(BearerToken(context.Request));
                if (account == null)
                {
                    return Unauthorized(context);
                }

                return Json(context, 200, new JObject
                {
                    ["sub"] = account.Sub,
                    ["email"] = account.Email,
                    ["email_verified"] = true,
                    ["name"] = account.Name,
                    ["picture"] = account.Picture,
                    [AppMetadataClaim] = account.BuildAppMetadata()
                });
            });

            // The browser flow (authorization code with PKCE): a plain sign-in form.
            app.MapGet("/authorize", (HttpContext context) => SignInPage(context, context.Request.Query.ToDictionary(x => x.Key, x => x.Value.ToString()), null));

            app.MapPost("/authorize", async (HttpContext context, AccountStore accounts) =>
            {
                Dictionary<string, string> form = await ReadParameters(context.Request);
                Account account = accounts.CheckPassword(Get(form, "username"), Get(form, "password"));
                string redirectUri = Get(form, "redirect_uri");

                if (string.IsNullOrEmpty(redirectUri) || Get(form, "response_type") != "code")
                {
                    context.Response.StatusCode = 400;
                    await context.Response.WriteAsync("redirect_uri and response_type=code are required.");
                    return;
                }

                if (account == null)
                {
                    await SignInPage(context, form, "Wrong email or password.");
                    return;
                }

                string code = TokenSigner.Base64Url(RandomNumberGenerator.GetBytes(24));
                Codes[code] = new AuthorizationCode
                {
                    Sub = account.Sub,
                    ClientId = Get(form, "client_id"),
                    RedirectUri = redirectUri,
                    Nonce = Get(form, "nonce"),
                    CodeChallenge = Get(form, "code_challenge"),
                    CodeChallengeMethod = Get(form, "code_challenge_method") ?? "plain",
                    ExpiresAt = DateTime.UtcNow.AddMinutes(5)
                };

                string separator = redirectUri.Contains('?') ? "&" : "?";
                string state = Get(form, "state");
                context.Response.Redirect(redirectUri + separator + "code=" + Uri.EscapeDataString(code) + (state == null ? "" : "&state=" + Uri.EscapeDataString(state)));
            });
        }

        /// <summary>
        /// The part of the management API (/api/v2) that the domain's user service reaches through
        /// PribeVio.Ignite.AuthenticationProviders.Auth0 Auth0AuthenticationProvider: reading a user (by id or e-mail) and switching the
        /// user's active tenant among the identities the user already holds. Permissions and
        /// identities themselves are not changed here.
        /// </summary>
        private static void MapManagement(IEndpointRouteBuilder app)
        {
            app.MapGet("/api/v2/users/{id}", async (HttpContext context, string id, AccountStore accounts) =>
            {
                if (!await AuthorizeManagement(context))
                {
                    return;
                }

                Account account = accounts.FindBySub(Uri.UnescapeDataString(id));
                if (account == null)
                {
                    await Json(context, 404, new JObject { ["error"] = "Not Found", ["message"] = "The user does not exist." });
                    return;
                }

                await Json(context, 200, ManagementUser(account));
            });

            app.MapGet("/api/v2/users-by-email", async (HttpContext context, AccountStore accounts) =>
            {
                if (!await AuthorizeManagement(context))
                {
                    return;
                }

                string email = context.Request.Query["email"].ToString();
                var found = new JArray(accounts.Accounts.Where(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase)).Select(ManagementUser));
                await Json(context, 200, found);
            });

            app.MapMethods("/api/v2/users/{id}", new[] { "PATCH" }, async (HttpContext context, string id, AccountStore accounts) =>
            {
                if (!await AuthorizeManagement(context))
                {
                    return;
                }

                Account account = accounts.FindBySub(Uri.UnescapeDataString(id));
                if (account == null)
                {
                    await Json(context, 404, new JObject { ["error"] = "Not Found", ["message"] = "The user does not exist." });
                    return;
                }

                using var reader = new StreamReader(context.Request.Body, Encoding.UTF8);
                string text = await reader.ReadToEndAsync();
                JObject update = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                // Only app_metadata.tenantId is read here. Auth0 would merge the whole
                // app_metadata object and also update root fields such as name or email, which are
                // ignored here.
                string tenantId = update["app_metadata"]?.Value<string>("tenantId");
                if (!string.IsNullOrEmpty(tenantId) && tenantId != account.TenantId && !accounts.SwitchTenant(account, tenantId))
                {
                    await Json(context, 400, new JObject { ["error"] = "Bad Request", ["message"] = $"The user holds no identity in {tenantId}." });
                    return;
                }

                await Json(context, 200, ManagementUser(account));
            });
        }

        /// <summary>
        /// A user in the management API's shape (PribeVio.Ignite.AuthenticationProviders.Auth0 Auth0User).
        /// </summary>
        private static JObject ManagementUser(Account account)
        {
            // email_verified and blocked are fixed, and identities is always one database
            // connection, whereas Auth0 reports each user's real values.
            return new JObject
            {
                ["user_id"] = account.Sub,
                ["email"] = account.Email,
                ["email_verified"] = true,
                ["name"] = account.Name,
                ["picture"] = account.Picture,
                ["blocked"] = false,
                ["identities"] = new JArray(new JObject { ["connection"] = "Username-Password-Authentication", ["provider"] = "auth0", ["isSocial"] = false }),
                ["app_metadata"] = account.BuildAppMetadata()
            };
        }

        private static readonly ConcurrentDictionary<string, DateTime> ManagementTokens = new ConcurrentDictionary<string, DateTime>();

        private static string IssueManagementToken()
        {
            string token = TokenSigner.Base64Url(RandomNumberGenerator.GetBytes(32));
            ManagementTokens[token] = DateTime.UtcNow.AddHours(1);
            return token;
        }

        private static async Task<bool> AuthorizeManagement(HttpContext context)
        {
            string token = BearerToken(context.Request);
            // Any unexpired management token opens every management route here. Auth0 also checks
            // the token's scopes, such as read:users or update:users, and answers 403 when one is
            // missing.
            if (token != null && ManagementTokens.TryGetValue(token, out DateTime expires) && expires > DateTime.UtcNow)
            {
                return true;
            }

            await Unauthorized(context);
            return false;
        }

        /// <summary>
        /// The bearer token of a request, or null.
        /// </summary>
        public static string BearerToken(HttpRequest request)
        {
            string header = request.Headers["Authorization"].ToString();
            const string prefix = "Bearer ";
            return header.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? header.Substring(prefix.Length).Trim() : null;
        }

        /// <summary>
        /// 401 with the reason phrase "Unauthorized", which is how the app spots an expired token.
        /// </summary>
        public static Task Unauthorized(HttpContext context)
        {
            context.Response.StatusCode = 401;
            context.Response.Headers["WWW-Authenticate"] = "Bearer";
            return Task.CompletedTask;
        }

        public static Task Json(HttpContext context, int status, JToken body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(body.ToString(Formatting.None));
        }

        private static JObject IssueTokens(ServerSettings settings, AccountStore accounts, TokenSigner signer, Account account, string clientId, string nonce)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var idToken = new JObject
            {
                ["iss"] = settings.Issuer,
                ["sub"] = account.Sub,
                ["aud"] = clientId,
                ["iat"] = now,
                ["exp"] = now + 36000,
                ["email"] = account.Email,
                ["name"] = account.Name,
                ["picture"] = account.Picture
            };

            if (!string.IsNullOrEmpty(nonce))
            {
                idToken["nonce"] = nonce;
            }

            // Only an access token and an ID token come back. Auth0 can also return a
            // refresh_token when the offline_access scope is requested, which never happens here.
            return new JObject
            {
                ["access_token"] = accounts.IssueToken(account),
                ["id_token"] = signer.Sign(idToken),
                ["token_type"] = "bearer",
                ["expires_in"] = 36000
            };
        }

        private static async Task<Dictionary<string, string>> ReadParameters(HttpRequest request)
        {
            if (request.HasFormContentType)
            {
                IFormCollection form = await request.ReadFormAsync();
                return form.ToDictionary(x => x.Key, x => x.Value.ToString());
            }

            using var reader = new StreamReader(request.Body, Encoding.UTF8);
            string text = await reader.ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(text))
            {
                return new Dictionary<string, string>();
            }

            JObject json = JObject.Parse(text);
            return json.Properties().ToDictionary(x => x.Name, x => x.Value.Type == JTokenType.Null ? null : x.Value.ToString());
        }

        private static string Get(Dictionary<string, string> values, string key)
        {
            return values.TryGetValue(key, out string value) && !string.IsNullOrEmpty(value) ? value : null;
        }

        private static Task SignInPage(HttpContext context, Dictionary<string, string> parameters, string error)
        {
            var html = new StringBuilder();
            html.Append("<!DOCTYPE html><html><head><title>Sign in</title></head><body><h1>Sign in</h1>");
            if (error != null)
            {
                html.Append("<p role=\"alert\">").Append(WebUtility.HtmlEncode(error)).Append("</p>");
            }

            html.Append("<form method=\"post\" action=\"/authorize\">");
            foreach (string key in new[] { "client_id", "redirect_uri", "response_type", "state", "nonce", "code_challenge", "code_challenge_method", "scope", "audience" })
            {
                string value = Get(parameters, key);
                if (value != null)
                {
                    html.Append("<input type=\"hidden\" name=\"").Append(key).Append("\" value=\"").Append(WebUtility.HtmlEncode(value)).Append("\"/>");
                }
            }

            html.Append("<label>Email <input name=\"username\" type=\"email\"/></label>");
            html.Append("<label>Password <input name=\"password\" type=\"password\"/></label>");
            html.Append("<button type=\"submit\">Log in</button></form></body></html>");
            context.Response.ContentType = "text/html; charset=utf-8";
            return context.Response.WriteAsync(html.ToString());
        }

        private sealed class AuthorizationCode
        {
            public string Sub { get; set; }
            public string ClientId { get; set; }
            public string RedirectUri { get; set; }
            public string Nonce { get; set; }
            public string CodeChallenge { get; set; }
            public string CodeChallengeMethod { get; set; }
            public DateTime ExpiresAt { get; set; }

            public bool Verify(string codeVerifier)
            {
                if (string.IsNullOrEmpty(CodeChallenge))
                {
                    return true;
                }

                if (string.IsNullOrEmpty(codeVerifier))
                {
                    return false;
                }

                string expected = CodeChallengeMethod == "S256"
                    ? TokenSigner.Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier)))
                    : codeVerifier;
                return expected == CodeChallenge;
            }
        }
    }
}
