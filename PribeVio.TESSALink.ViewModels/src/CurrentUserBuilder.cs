/*
 * Fills a CurrentUser from an OIDC login result or from a raw claim list. The claim overload reads
 * the tenant, the government flag and the permission scopes from a JSON app-metadata claim, throws
 * if a required permission is missing, and then copies the subject, email, name and picture
 * claims. The login-result overload runs the claim overload first and then stores the access and
 * identity tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using IdentityModel.OidcClient;
using PribeVio.Ignite.Security;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.ViewModels
{
    public static class CurrentUserBuilder
    {
        public static void Build(
            CurrentUser currentUser,
            LoginResult loginResult,
            string permission)
        {
            // Claims are applied first, so if the permission check throws, the tokens are never
            // stored on the user.
            Build(currentUser, loginResult.User.Claims, permission);

            currentUser.AccessToken = loginResult.AccessToken;
            currentUser.IdToken = loginResult.IdentityToken;
        }

        public static void Build(
            CurrentUser currentUser,
            IEnumerable<Claim> claims,
            string permission)
        {
            // Without this claim, the tenant, the government flag and the scopes keep their old
            // values, and the permission check is skipped entirely.
            var appClaim = claims.FirstOrDefault(x => x.Type == "https://pribevio-ignite-tessalink:auth0:com/app_metadata");
            if (appClaim != null)
            {
                var appMetadata = JsonConvert.DeserializeObject<ApplicationUserMetadata>(appClaim.Value);

                if (appMetadata != null)
                {
                    currentUser.TenantId = appMetadata.TenantId;
                    currentUser.IsGovUser = appMetadata.IsGovUser;

                    // SSO
                    if (appMetadata.UserIdentities != null)
                    {
                        // Scopes come from the identity whose tenant matches the metadata tenant.
                        // With no match, Scopes is left as it was, which on a fresh user means
                        // null, so any non-empty required permission then fails.
                        var uid = appMetadata.UserIdentities.FirstOrDefault(n => n.TenantId == currentUser.TenantId);
                        if (uid != null)
                        {
                            currentUser.Scopes = uid.Permissions;
                        }
                    }
                    // Not a SSO
                    else
                    {
                        // Metadata with neither identities nor an authorization section leaves
                        // the scopes null.
                        currentUser.Scopes = appMetadata.Authorization?.Permissions;
                    }

                    // A null or empty permission turns the check off. For example, permission "x"
                    // with Scopes ["x","y"] passes, while "x" with null Scopes or ["y"] throws.
                    if (!string.IsNullOrEmpty(permission) && (currentUser.Scopes == null || currentUser.Scopes.Contains(permission) == false))
                    {
                        throw new TESSALinkException(
                            "You are not authorized to run TESSALink on this device. " +
                            "Please contact your administrator. " +
                            "This App will now be closed.");
                    }
                }
            }

            // A missing claim sets its property to null rather than keeping the earlier value.
            var subClaim = claims.FirstOrDefault(x => x.Type == "sub");

            currentUser.AuthenticationProviderId = subClaim?.Value;

            var emailClaim = claims.Where(x => x.Type == "email").FirstOrDefault();

            currentUser.Email = emailClaim?.Value;

            var nameClaim = claims.FirstOrDefault(x => x.Type == "name");

            currentUser.Name = nameClaim?.Value;

            var pictureClaim = claims.FirstOrDefault(x => x.Type == "picture");

            currentUser.PictureUrl = pictureClaim?.Value;
        }
    }
}
