/*
 * Reads and changes a tenant's asset lists through a remote HTTP API. Each method builds a URL
 * from the base address and the tenant id, sends the current user's bearer token, and maps the
 * returned AssetListOutputMessage results back to models. Creates and updates first turn the model
 * into an input message. Nothing is kept between calls except the three fields set in the
 * constructor.
 */
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messaging;
using PribeVio.TESSALink.Model.AssetLists;
using PribeVio.TESSALink.WebApi.Messages.AssetLists;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService]
    public class AssetListHttpDomainService : DomainService<AssetList>, IAssetListDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;
        private readonly string baseUrl;

        public AssetListHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
        {
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            // The API root is chosen once, at construction, from the gov flag of the application
            // context's current user, so an instance keeps that address for its whole life.
            baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        /// <summary>
        /// Built on every use, so the token the current user holds at the time of each request is
        /// sent, after a "Bearer " prefix.
        /// </summary>
        private string AccessToken => "Bearer " + _currentUser.AccessToken;

        public async Task<IAssetList[]> GetAll(string tenantId)
        {
            var output = await _httpRepository.Get<AssetListOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/assetList", AccessToken);
            return output.Select(x => x.ToAssetList()).ToArray();
        }

        public async Task<IAssetList> GetById(string tenantId, string id)
        {
            var output = await _httpRepository.Get<AssetListOutputMessage>(baseUrl + "/tenant/" + tenantId + "/assetList/" + id, AccessToken);
            return output.ToAssetList();
        }

        public async Task<IAssetList> CreateNew(string tenantId, IAssetList assetList)
        {
            // The as-cast passes on only a concrete AssetList; any other IAssetList implementation
            // reaches Create as null.
            var inputMessage = AssetListInputMessage.Create(assetList as AssetList);
            var output = await _httpRepository.Post<AssetListInputMessage, AssetListOutputMessage>(baseUrl + "/tenant/" + tenantId + "/assetList", AccessToken, inputMessage);
            return output.ToAssetList();
        }

        public async Task RemoveAssetFromLists(string tenantId, string assetId)
        {
            // Takes the asset out of every list of the tenant that holds it.
            await _httpRepository.Delete(baseUrl + "/tenant/" + tenantId + "/assetList/asset/" + assetId, AccessToken);
        }

        public async Task RemoveById(string tenantId, string id)
        {
            await _httpRepository.Delete(baseUrl + "/tenant/" + tenantId + "/assetList/" + id, AccessToken);
        }

        public async Task<IAssetList> Update(string tenantId, string id, IAssetList assetList)
        {
            var inputMessage = AssetListInputMessage.Create(assetList as AssetList);
            var output = await _httpRepository.Put<AssetListInputMessage, AssetListOutputMessage>(baseUrl + "/tenant/" + tenantId + "/assetList/" + id, AccessToken, inputMessage);
            return output.ToAssetList();
        }
    }
}
