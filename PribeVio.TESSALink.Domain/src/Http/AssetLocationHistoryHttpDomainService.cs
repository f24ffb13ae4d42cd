/*
 * Reads and adds asset location history entries over the same HTTP API. The base address is chosen
 * from the gov flag at construction, and the current user's bearer token is sent on each call.
 * Unlike the neighbouring services, there is no message mapping: the model type is sent and
 * received as it is.
 */
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messaging;
using PribeVio.TESSALink.Model.AssetLocationHistories;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService]
    public class AssetLocationHistoryHttpDomainService : DomainService<AssetLocationHistory>, IAssetLocationHistoryDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;
        private readonly string baseUrl;

        public AssetLocationHistoryHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
        {
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            // As in the other services, the root address is fixed here from the application
            // context's user, not from the injected current user.
            baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        private string AccessToken => "Bearer " + _currentUser.AccessToken;

        public async Task<IAssetLocationHistory[]> GetByAssetId(string tenantId, string id)
        {
            // The array of concrete AssetLocationHistory is returned as IAssetLocationHistory[]
            // through array covariance.
            return await _httpRepository.Get<AssetLocationHistory[]>(baseUrl + "/tenant/" + tenantId + "/asset/" + id + "/locationHistory", AccessToken);
        }

        public async Task<IAssetLocationHistory> CreateNew(string tenantId, IAssetLocationHistory assetLocationHistory)
        {
            // As in GetByAssetId, the model itself is the wire format both ways.
            return await _httpRepository.Post<AssetLocationHistory, AssetLocationHistory>(baseUrl + "/tenant/" + tenantId + "/assetLocationHistory", AccessToken, assetLocationHistory as AssetLocationHistory);
        }
    }
}
