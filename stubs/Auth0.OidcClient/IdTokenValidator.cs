// Stands in for the ID token validation of Auth0.OidcClient: the token's signature is checked against the keys
// the domain publishes (its JWKS), and its issuer, audience (the client id) and lifetime are checked.
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Results;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Auth0.OidcClient
{
    internal sealed class IdTokenValidator : IIdentityTokenValidator
    {
        public async Task<IdentityTokenValidationResult> ValidateAsync(string identityToken, OidcClientOptions options, CancellationToken cancellationToken = default)
        {
            var keys = (options.ProviderInformation?.KeySet?.Keys ?? new System.Collections.Generic.List<IdentityModel.Jwk.JsonWebKey>())
                .Select(k => (SecurityKey)new JsonWebKey { Kty = k.Kty, Kid = k.Kid, Alg = k.Alg, Use = k.Use, N = k.N, E = k.E, Crv = k.Crv, X = k.X, Y = k.Y })
                .ToList();
            // Unlike Auth0's own validator, this stub checks no sub, azp or auth_time claim.
            var parameters = new TokenValidationParameters
            {
                ValidIssuer = options.ProviderInformation?.IssuerName,
                ValidateIssuer = options.Policy.ValidateTokenIssuerName,
                ValidAudience = options.ClientId,
                IssuerSigningKeys = keys,
                ClockSkew = options.ClockSkew,
                NameClaimType = "name",
                RoleClaimType = "role",
            };
            var result = await new JsonWebTokenHandler().ValidateTokenAsync(identityToken, parameters).ConfigureAwait(false);
            if (!result.IsValid)
            {
                return new IdentityTokenValidationResult { Error = "invalid_id_token", ErrorDescription = result.Exception?.Message };
            }
            return new IdentityTokenValidationResult
            {
                User = new ClaimsPrincipal(result.ClaimsIdentity),
                SignatureAlgorithm = (result.SecurityToken as JsonWebToken)?.Alg,
            };
        }
    }
}
