/*
 * Implements the asset check-in/check-out domain service by turning each operation into an HTTP
 * call to the web API, on paths scoped by tenant. The base URL is fixed in the constructor. Each
 * request gets a bearer header built from the current user's token at call time. Returned output
 * messages are mapped to model objects one by one. Two lookups throw NotSupportedException without
 * calling the API.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.WebApi.Messages.AssetCheckInOuts;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Domain.Http
{
    /// <summary>
    /// Check-in/check-out records kept through the web API instead of local storage.
    /// </summary>
    [ConnectedDomainService]
    public class
        AssetCheckInOutHttpDomainService : DomainService<AssetCheckInOut>, IAssetCheckInOutDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;
        /// <summary>
        /// Every request path is appended directly to this value, for example baseUrl +
        /// "/tenant/t1/assetCheckInOut" for tenant "t1".
        /// </summary>
        private readonly String baseUrl;

        public AssetCheckInOutHttpDomainService(IApplicationContext applicationContext,
            IHttpRepository httpRepository, ICurrentUser currentUser)
            : base(applicationContext)
        {
            // A missing repository or user fails construction with a TESSALinkException carrying
            // the parameter name.
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            // Government users are sent to a separate API base URL; this is fixed when the service
            // is constructed.
            baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        /// <summary>
        /// Read on every call so the current user's latest token is sent.
        /// </summary>
        private string AccessToken => "Bearer " + _currentUser.AccessToken;

        public async  Task<IAssetCheckInOut> CreateNew(string tenantId, IAssetCheckInOut assetCheckInOut)
        {
            // The interface value is cast to the concrete model before it is wrapped; an
            // implementation of any other type becomes null here.
            var input = Message<AssetCheckInOutInputMessage>.Create(assetCheckInOut as AssetCheckInOut);
            // The record is sent as the POST body, and the server's reply is mapped back to a
            // model object.
            var result = await _httpRepository.Post<AssetCheckInOutInputMessage, AssetCheckInOutOutputMessage>(this.baseUrl + $"/tenant/{tenantId}/assetCheckInOut", AccessToken, input);
            return result.ToAssetCheckInOut();
        }

        /// <summary>
        /// One request creates the same check-in/out record for every asset id given.
        /// </summary>
        public async Task<IAssetCheckInOut[]> CreateNew(string tenantId, string[] assetIds, IAssetCheckInOut assetCheckInOut)
        {
            var massAction = new AssetCheckInOutMassActionInputMessage()
            {
                AssetCheckInOut = assetCheckInOut as AssetCheckInOut,
                AssetIds = assetIds
            };
            // The reply holds one output message per created record, and each is mapped in the
            // order the server returns them.
            return (await _httpRepository.Post<AssetCheckInOutMassActionInputMessage, AssetCheckInOutOutputMessage[]>(this.baseUrl + $"/tenant/{tenantId}/assetCheckInOut/massAction", AccessToken, massAction)).Select(x => x.ToAssetCheckInOut()).ToArray();
        }

        public async  Task<IAssetCheckInOut[]> GetByAssetId(string tenantId, string assetId)
        {
            // For tenant "t1" and asset "a9" this sends a GET to baseUrl +
            // "/tenant/t1/assetCheckInOut/asset/a9" and maps every returned record.
            return (await _httpRepository.Get<AssetCheckInOutOutputMessage[]>(this.baseUrl + $"/tenant/{tenantId}/assetCheckInOut/asset/{assetId}", AccessToken)).Select(x=>x.ToAssetCheckInOut()).ToArray();
        }

        /// <summary>
        /// The API offers no bulk lookup by asset ids here, so this throws.
        /// </summary>
        public Task<IAssetCheckInOut[]> GetByAssetIds(string tenantId, string[] assetIds)
        {
            throw new NotSupportedException();
        }

        public async Task<IAssetCheckInOut> GetById(string tenantId, string id)
        {
            var result = await _httpRepository.Get<AssetCheckInOutOutputMessage>(this.baseUrl + $"/tenant/{tenantId}/assetCheckInOut/{id}", AccessToken);
            return result.ToAssetCheckInOut();
        }

        public async  Task<IAssetCheckInOut[]> GetLatestByAsset(string tenantId, string[] assetIds, bool addDefaultForNeverChecked = false)
        {
            // This empty array is always replaced by one of the two POST results below.
            var result = new AssetCheckInOutOutputMessage[] { };
            // With the flag set, the server also returns a default record for assets never checked
            // in or out.
            if (addDefaultForNeverChecked)
            {
                // The asset ids go in the POST body, not in the URL, so a long list does not
                // lengthen the path.
                result = await _httpRepository.Post<string[], AssetCheckInOutOutputMessage[]>(this.baseUrl + $"/tenant/{tenantId}/assetCheckInOut/latestWithDefault", AccessToken, assetIds);
            }
            else
            {
                result = await _httpRepository.Post<string[], AssetCheckInOutOutputMessage[]>(this.baseUrl + $"/tenant/{tenantId}/assetCheckInOut/latest", AccessToken, assetIds);
            }
            return result.Select(x => x.ToAssetCheckInOut()).ToArray();
        }

        /// <summary>
        /// Like the bulk asset lookup, this fails at once without sending a request.
        /// </summary>
        public Task<IAssetCheckInOut[]> GetLatestByUserId(string tenantId, string userId)
        {
            throw new NotSupportedException();
        }

        public async Task RemoveById(string tenantId, string id)
        {
            // The call returns no record; the task finishes when the delete request does.
            await _httpRepository.Delete(this.baseUrl + $"/tenant/{tenantId}/assetCheckInOut/{id}", AccessToken);
        }

        public async  Task<IAssetCheckInOut> Update(string tenantId, string id, IAssetCheckInOut assetCheckInOut)
        {
            var input = Message<AssetCheckInOutInputMessage>.Create(assetCheckInOut as AssetCheckInOut);
            // The id in the path comes from the parameter, not from the record. This path is also
            // used by GetById and RemoveById.
            var result = await _httpRepository.Put<AssetCheckInOutInputMessage, AssetCheckInOutOutputMessage>(this.baseUrl + $"/tenant/{tenantId}/assetCheckInOut/{id}", AccessToken, input);
            return result.ToAssetCheckInOut();
        }
    }
}
