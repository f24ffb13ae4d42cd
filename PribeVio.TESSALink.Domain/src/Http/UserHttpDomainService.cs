/*
 * Implements the user domain service as an HTTP client that forwards each operation to a remote
 * REST service instead of touching storage. The constructor picks one base address from the
 * configured service URIs, and each method appends route segments and query values to it, sending
 * the current user's bearer token through the shared HTTP repository. Most responses arrive as
 * UserOutputMessage and are turned into users with ToUser. Login uses its own HttpClient so it can
 * rebuild claims from the raw JSON, and GetSignature chains a user lookup with the file service
 * proxy.
 */
using IdentityModel.OidcClient.Results;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Security;
using PribeVio.TESSALink;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.WebApi.Messages.Authentication;
using PribeVio.TESSALink.WebApi.Messages.Users;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService]
    public class UserHttpDomainService : HttpDomainService<User>, IUserDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IFileDomainService _fileDomainService;
        private readonly IHttpRepository _httpRepository;
        private readonly string baseUrl;

        public UserHttpDomainService(IOptions<ExternalServiceOptions> options, IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext)
        {
            // Missing repository or current user fails construction at once rather than at the
            // first request.
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            
            // The file service comes from the proxy for the current application mode, so signature
            // files are fetched the same way other services are reached in that mode.
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(applicationMode.Mode);

            // FirstOrDefault takes the first entry in configuration order that matches either
            // name, so a "tenant" entry listed earlier wins over "gov" or "*". Government users
            // match "gov", everyone else "*".
            var serviceUri = options.Value.ServiceUris.FirstOrDefault(x => x.ServiceName == (applicationContext.CurrentUser.IsGovUser ? "gov" : "*") || x.ServiceName == "tenant");
            // When no entry matches, baseUrl stays null, and C# concatenation treats null as
            // empty, so every route then starts at "/tenant/..." or "/user/...".
            if (serviceUri != null)
            {
                baseUrl = serviceUri.ServiceBaseUri;
            }
        }

        #region Properties

        /// <summary>
        /// Read on every request, so a token that changes on the current user is picked up without
        /// rebuilding the service.
        /// </summary>
        private string AccessToken
        {
            get
            {
                return "Bearer " + _currentUser.AccessToken;
            }
        }

        #endregion


        #region Public Methods

        public async Task<IUser[]> GetAll(string tenantId)
        {
            return (await _httpRepository.Get<UserOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/user", AccessToken)).Select(n => n.ToUser()).ToArray();
        }

        /// <summary>
        /// A null response yields a null user rather than an exception, which GetSignature relies
        /// on.
        /// </summary>
        public async Task<IUser> GetByAuthenticationProviderUserId(string tenantId, string authenticationProviderUserId, bool hasImpersonatePermission = false)
        {   
            var result = (await _httpRepository.Get<UserOutputMessage>(baseUrl + "/tenant/" + tenantId + "/user/authenticationProviderUserId/" + authenticationProviderUserId, AccessToken)); 
            return result?.ToUser();
        }

        public async Task<IUser> GetByEmail(string tenantId, string emailAddress)
        {
            return (await _httpRepository.Get<UserOutputMessage>(baseUrl + "/tenant/" + tenantId + "/user/contact/byemail/" + emailAddress, AccessToken)).ToUser();
        }

        public async Task<IUser> GetById(string tenantId, string id)
        {
            return (await _httpRepository.Get<UserOutputMessage>(baseUrl + "/tenant/" + tenantId + "/user/" + id, AccessToken)).ToUser();
        }

        public async Task<IUser[]> GetLicensedUsers(string tenantId, string permission)
        {
            return (await _httpRepository.Get<UserOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/user/licensedUsers/" + permission, AccessToken)).Select(n => n.ToUser()).ToArray();
        }

        public async Task<byte[]> GetSignature(string tenantId, string userId)
        {
            // The userId argument is looked up as an authentication provider id, not as the user's
            // own id.
            var user = await GetByAuthenticationProviderUserId(tenantId, userId);

            // Returns null when there is no user, no signature image, or the image has no internal
            // name to find the file by.
            if (user == null || user.SignatureImage == null || string.IsNullOrEmpty(user.SignatureImage.InternalName))
            {
                return null;
            }

            // get file
            var file = await _fileDomainService.GetFileByName(tenantId, user.SignatureImage.InternalName);
            // The user can reference a file that the file service no longer returns, so this is a
            // separate null case.
            if (file == null)
            {
                return null;
            }

            return file.Contents;
        }

        public async Task<UserInfoResult> GetUserInfo(string accessToken)
        {
            // The request is sent with the given access token.
            var result = await _httpRepository.Post<string, UserInfoResult>(baseUrl + "/getUserInfo", "Bearer " + accessToken);

            return result;
        }

        public async Task<AuthenticationToken> Login(string email, string password)
        {
            // Stays null and is returned as null when the login response is not a success status.
            AuthenticationToken authenticationToken = null;

            // The client is created per call and disposed by the using block once the response has
            // been read.
            using (HttpClient httpclient = new HttpClient())
            {
                // Unlike the AccessToken property, the scheme goes in AuthenticationHeaderValue
                // and only the raw token is passed as its parameter.
                httpclient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _currentUser.AccessToken);
               
                var inputMessage = new LoginInputMessage
                {
                    Username = email,
                    Password = password
                };

                var content = new StringContent(JsonConvert.SerializeObject(inputMessage));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var response = await httpclient.PostAsync(baseUrl + "/login", content);
                if (response.IsSuccessStatusCode)
                {
                    // Parsed as a dynamic JSON object so the claims array can be handled by hand
                    // before the rest is mapped.
                    dynamic obj = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());

                    var claims = new List<Claim>();
                    foreach (dynamic claim in obj.claims)
                    {
                        // Each claim is rebuilt from its type, value, valueType, issuer and
                        // originalIssuer fields, and any missing field is passed on as null.
                        claims.Add(new Claim(claim.type?.ToString(), claim.value?.ToString(), claim.valueType?.ToString(), claim.issuer?.ToString(), claim.originalIssuer?.ToString()));
                    }
                    // Clearing the array keeps ToObject from trying to map the claims itself; the
                    // rebuilt list is set straight after.
                    obj.claims = null;

                    authenticationToken = obj.ToObject<AuthenticationToken>();
                    authenticationToken.Claims = claims;
                }
 
            }

            return authenticationToken;
        }

        public async Task<IUser> SwitchIdentity(string authenticationProviderUserId, string newTenantId)
        {
            // Unlike Impersonate, the response message is returned as it is, with no ToUser call
            // and no body.
            return await _httpRepository.Put<string, UserOutputMessage>(baseUrl + "/user/" + authenticationProviderUserId + "/switchIdentity/" + newTenantId, AccessToken);
        }
        public async Task<IUser> Block(string tenantId, string id, bool isBlocked)
        {
            // The bool is formatted by .NET, so true gives "block?isBlocked=True". The body is
            // null.
            return (await _httpRepository.Put<object, UserOutputMessage>(baseUrl + "/tenant/" + tenantId + "/user/" + id + "/block?isBlocked=" + isBlocked, AccessToken, null)).ToUser();
        }

        public async Task ChangePassword(string tenantId, string id, string newPassword)
        {
            // The new password is the whole request body, a bare JSON string.
            await _httpRepository.Put<string, object>(baseUrl + "/tenant/" + tenantId + "/user/" + id + "/changePassword", AccessToken, newPassword);
        }

        public async Task<IUser> CreateNew(string tenantId, IUser user, bool verifyEmail = false, bool sendPasswordResetEmail = true)
        {
            // There is no user input message; the user model is sent as it is.
            return (await _httpRepository.Post<User, UserOutputMessage>(baseUrl + "/tenant/" + tenantId + "/user?verifyEmail=" + verifyEmail + "&sendPasswordResetEmail=" + sendPasswordResetEmail, AccessToken, user as User)).ToUser();
        }

        public async Task<IUser[]> GetAuthUsers(string[] tenantIds)
        {
            // Not tenant-scoped: the tenant ids are posted as the body and users for all of them
            // come back in one array.
            return (await _httpRepository.Post<string[], UserOutputMessage[]>(baseUrl + "/user/getAuthUsers", AccessToken, tenantIds)).Select(n => n.ToUser()).ToArray();
        }

        public async Task<string[]> GetRolePermissions(string roleId)
        {
            // The permission names are returned as the service sends them, without mapping.
            return await _httpRepository.Get<string[]>(baseUrl + "/role/" + roleId + "/permissions", AccessToken);
        }

        public async Task<IUser> Impersonate(string authenticationProviderUserId, string newTenantId)
        {
            // The same route shape as SwitchIdentity, with the current user's token as the
            // Authorization header and no body.
            return (await _httpRepository.Put<object, UserOutputMessage>(baseUrl + "/user/" + authenticationProviderUserId + "/impersonate/" + newTenantId, AccessToken, null))?.ToUser();
        }

        public async Task<bool> IsUserAdmin(string tenantId, string authenticationProviderUserId)
        {
            return await _httpRepository.Get<bool>(baseUrl + "/tenant/" + tenantId + "/user/authenticationProviderUserId/" + authenticationProviderUserId + "/isAdmin", AccessToken);
        }

        public async Task RemoveByAuthenticationProviderUserId(string tenatId, string authenticationProviderUserId)
        {
            // Same route as GetByAuthenticationProviderUserId, with a DELETE instead of a GET.
            await _httpRepository.Delete(baseUrl + "/tenant/" + tenatId + "/user/authenticationProviderUserId/" + authenticationProviderUserId, AccessToken);
        }

        public async Task RemoveById(string tenantId, string id)
        {
            await _httpRepository.Delete(baseUrl + "/tenant/" + tenantId + "/user/" + id, AccessToken);
        }

        public async Task RemoveByTenantId(string tenantId)
        {
            // Targets the tenant's user collection route, so it removes users of the whole tenant
            // in one request.
            await _httpRepository.Delete(baseUrl + "/tenant/" + tenantId + "/user", AccessToken);
        }

        public async Task<IUser[]> Search(string tenantId, ISearchCriteria<User> searchCriteria, bool recursive = false)
        {
            // With recursive set the route becomes ".../user/search/recursive"; the criteria
            // object is the POST body either way.
            return (await _httpRepository.Post<ISearchCriteria<User>, UserOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/user/search" + (recursive ? "/recursive" : string.Empty), AccessToken, searchCriteria)).Select(n => n.ToUser()).ToArray();
        }

        public async Task SendResetPasswordEmail(string email)
        {
            // The e-mail address is the whole request body, a bare JSON string.
            await _httpRepository.Post<string, object>(baseUrl + "/user/sendResetPasswordEmail", AccessToken, email);
        }

        public async Task<IUser> Update(string tenantId, string id, IUser user, bool updatePermissions = true)
        {
            // updatePermissions goes in the query as True or False, and the same cast rule as
            // CreateNew applies to the user body.
            return (await _httpRepository.Put<User, UserOutputMessage>(baseUrl + "/tenant/" + tenantId + "/user/" + id + "?updatePermissions=" + updatePermissions, AccessToken, user as User)).ToUser();
        }
        #endregion
    }
}
