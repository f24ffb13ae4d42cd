using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messaging;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.WebApi.Messages.AssetTemplates;

namespace PribeVio.TESSALink.Domain.Http
{
    /// <summary>
    /// Reads and searches asset templates, either within a tenant or without a tenant in the path.
    /// </summary>
    [ConnectedDomainService]
    public class AssetTemplateHttpDomainService : DomainService<AssetTemplate>, IAssetTemplateDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;
        private readonly string baseUrl;

        public AssetTemplateHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
        {
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            // The endpoint is picked once, when the service is built, from the user's gov flag.
            baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        private string AccessToken => "Bearer " + _currentUser.AccessToken;

        /// <summary>
        /// Returns the instance by the given id.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="id"></param>
        /// <returns>Instance by the given id.</returns>
        public async Task<IAssetTemplate> GetById(string tenantId, string id)
        {
            var output = await _httpRepository.Get<AssetTemplateOutputMessage>(baseUrl + "/tenant/" + tenantId + "/assetTemplate/" + id, AccessToken);

            return output.ToAssetTemplate();
        }

        /// <summary>
        /// Returns the instance by the given id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Instance by the given id.</returns>
        public async Task<IAssetTemplate> GetById(string id)
        {
            // This overload has no tenant segment and reads the template from the untenanted path.
            var output = await _httpRepository.Get<AssetTemplateOutputMessage>(baseUrl + "/assetTemplate/" + id, AccessToken);

            return output.ToAssetTemplate();
        }

        /// <summary>
        /// Searches for asset template by given search criteria
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="searchCriteria"></param>
        /// <param name="resolveDependencies"></param>
        /// <returns>List of asset templates matching the search criteria</returns>
        public async Task<IAssetTemplate[]> Search(string tenantId, ISearchCriteria<AssetTemplate> searchCriteria, bool resolveDependencies = true, bool recursive = false)
        {
            var url = baseUrl + "/tenant/" + tenantId + "/assetTemplate/search";
            // For a recursive search the suffix goes after "search". With tenant "t1" this gives
            // baseUrl + "/tenant/t1/assetTemplate/search/recursive".
            if (recursive)
            {
                url += "/recursive";
            }

            // The search criteria go in the POST body, not the query string. The
            // resolveDependencies flag is not part of the request.
            var output = await _httpRepository.Post<ISearchCriteria<AssetTemplate>, AssetTemplateOutputMessage[]>(url, AccessToken, searchCriteria);
            var assetTemplates = output.Select(x => x.ToAssetTemplate()).ToArray();
            return assetTemplates;
        }
    }
}
