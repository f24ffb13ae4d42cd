/*
 * Gives access to asset templates over the HTTP API, under both a tenant path and an untenanted
 * /assetTemplate path. Most methods follow one pattern: build the URL, send the current user's
 * bearer token, and map AssetTemplateOutputMessage results to models. Overloads without a tenant
 * pass a null tenant, which CreateNew, Update and RemoveById turn into the untenanted path.
 * Methods taking a LINQ expression compile it, fetch a wider set through GetAll, Search or
 * Project, and filter that set in memory. Mass actions and distribution send a single request for
 * all the given ids and do not read the response body.
 */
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
using PribeVio.TESSALink.WebApi.Messages.Assets;
using PribeVio.TESSALink.WebApi.Messages.Shared;

namespace PribeVio.TESSALink.Domain.Http
{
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
            // Chosen once per instance from the gov flag of the application context's user; every
            // URL below starts with it.
            baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        /// <summary>
        /// Evaluated per request, so the user's current token is sent each time.
        /// </summary>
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
            // Untenanted path, baseUrl + "/assetTemplate/" + id. CreateNew, Update and RemoveById
            // use the same path when the tenant is null or empty.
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
            // The flag only switches the route: tenant "t1" gives
            // baseUrl/tenant/t1/assetTemplate/search/recursive instead of .../search.
            if (recursive)
            {
                url += "/recursive";
            }

            // The criteria object is the request body, and the server does the filtering before
            // returning the matching templates.
            var output = await _httpRepository.Post<ISearchCriteria<AssetTemplate>, AssetTemplateOutputMessage[]>(url, AccessToken, searchCriteria);
            return output.Select(x => x.ToAssetTemplate()).ToArray();
        }

        public async Task ApplyAttachments(string tenantId, Attachment[] attachments, string[] assetTemplateIds)
        {
            // One request carries all the template ids and the attachments together; because the
            // response type is object, the body is not used.
            var inputMessage = new ApplyAssetTemplateAttachmentsInputMessage
            {
                AssetTemplateIds = assetTemplateIds,
                Attachments = attachments
            };

            await _httpRepository.Put<ApplyAssetTemplateAttachmentsInputMessage, object>(baseUrl + "/tenant/" + tenantId + "/assetTemplate/massAction/applyAttachments", AccessToken, inputMessage);
        }

        public async Task<IAssetTemplate> Clone(string tenantId, string id, string partNumber)
        {
            // The new part number is posted as the whole request body, a bare string, as the asset
            // clone does.
            var output = await _httpRepository.Post<string, AssetTemplateOutputMessage>(baseUrl + "/tenant/" + tenantId + "/assetTemplate/" + id + "/clone", AccessToken, partNumber);

            return output.ToAssetTemplate();
        }

        public async Task<IAssetTemplate> CreateFromAsset(string tenantId, IAsset asset)
        {
            // The asset's own input message is posted, and the server answers with a template
            // output message.
            var inputMessage = AssetInputMessage.Create(asset as Asset);
            var output = await _httpRepository.Post<AssetInputMessage, AssetTemplateOutputMessage>(baseUrl + "/tenant/" + tenantId + "/assetTemplate/createFromAsset", AccessToken, inputMessage);

            return output.ToAssetTemplate();
        }

        public async Task<IAssetTemplate> CreateNew(string tenantId, IAssetTemplate assetTemplate)
        {
            // Only a concrete AssetTemplate is converted; any other IAssetTemplate implementation
            // reaches Create as null through the as-cast.
            var inputMessage = AssetTemplateInputMessage.Create(assetTemplate as AssetTemplate);
            // A null or empty tenant posts to the untenanted path, as GetById(id) reads from it.
            var url = string.IsNullOrEmpty(tenantId) ? baseUrl + "/assetTemplate" : baseUrl + "/tenant/" + tenantId + "/assetTemplate";
            var output = await _httpRepository.Post<AssetTemplateInputMessage, AssetTemplateOutputMessage>(url, AccessToken, inputMessage);

            return output.ToAssetTemplate();
        }

        /// <summary>
        /// Delegates with a null tenant, so the template is posted to the untenanted path.
        /// </summary>
        public async Task<IAssetTemplate> CreateNew(IAssetTemplate assetTemplate)
        {
            return await CreateNew(null, assetTemplate);
        }

        public async Task Distribute(string tenantId, string[] branchIds, string[] assetTemplateIds)
        {
            // Branch ids and template ids travel together in one body; the response is typed as
            // object and dropped.
            var inputMessage = new DistributeInputMessage { BranchIds = branchIds, Ids = assetTemplateIds };

            await _httpRepository.Post<DistributeInputMessage, object>(baseUrl + "/tenant/" + tenantId + "/assetTemplate/distribute", AccessToken, inputMessage);
        }

        public async Task EditProperties(string tenantId, BasicAssetTemplateProperties simpleAssetTemplate, string[] assetTemplateIds)
        {
            // A single PUT carries the properties together with every id they are to be set on.
            var inputMessage = new EditAssetTemplatePropertiesInputMessage
            {
                AssetTemplateIds = assetTemplateIds,
                basicAssetTemplateProperties = simpleAssetTemplate
            };

            await _httpRepository.Put<EditAssetTemplatePropertiesInputMessage, object>(baseUrl + "/tenant/" + tenantId + "/assetTemplate/massAction/editProperties", AccessToken, inputMessage);
        }

        public async Task<bool> Exists(string tenantId, Expression<System.Func<AssetTemplate, bool>> expression)
        {
            // An expression cannot travel over HTTP: the tenant's templates are read and tested here.
            var predicate = expression.Compile();
            // The tenant's full template list is still downloaded first. Any stops testing at the
            // first match, and each item is cast to the concrete AssetTemplate before the
            // predicate runs.
            return (await GetAll(tenantId)).Any(x => predicate((AssetTemplate)x));
        }

        public async Task<IAssetTemplate[]> GetAll(string tenantId)
        {
            // Returns every template of the tenant; Exists relies on this full list.
            var output = await _httpRepository.Get<AssetTemplateOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/assetTemplate", AccessToken);

            return output.Select(x => x.ToAssetTemplate()).ToArray();
        }

        public async Task<IAssetTemplate[]> GetByIds(string tenantId, string[] ids)
        {
            // The ids go in the POST body rather than the path, so a long list does not lengthen
            // the URL.
            var output = await _httpRepository.Post<string[], AssetTemplateOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/assetTemplate/getByIds", AccessToken, ids);

            return output.Select(x => x.ToAssetTemplate()).ToArray();
        }

        public async Task<IAssetTemplate[]> GetByModelNumber(string tenantId, string modelNumber)
        {
            // The result is an array, so every template the server matches for that model number
            // comes back.
            var output = await _httpRepository.Get<AssetTemplateOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/assetTemplate/modelNumber/" + modelNumber, AccessToken);

            return output.Select(x => x.ToAssetTemplate()).ToArray();
        }

        public async Task<IAssetTemplateProjection[]> Project(string tenantId, Expression<System.Func<AssetTemplateProjection, bool>> expression, bool resolveDependencies = true)
        {
            // An expression cannot travel over HTTP: the tenant's projections are read and filtered here.
            var predicate = expression.Compile();
            // Calls the criteria overload with empty criteria and its defaults, recursive false
            // and orderBy true, then keeps only the projections the predicate accepts.
            return (await Project(tenantId, SearchCriteria<AssetTemplateProjection>.CreateNew(), resolveDependencies)).Where(x => predicate((AssetTemplateProjection)x)).ToArray();
        }

        public async Task<IAssetTemplateProjection[]> Project(string tenantId, ISearchCriteria<AssetTemplateProjection> searchCriteria, bool resolveDependencies = true, bool recursive = false, bool orderBy = true)
        {
            // There is no projection output mapping; the server answers with the projection model.
            var output = await _httpRepository.Post<ISearchCriteria<AssetTemplateProjection>, AssetTemplateProjection[]>(baseUrl + "/tenant/" + tenantId + "/assetTemplate/project?recursive=" + recursive, AccessToken, searchCriteria);

            // Cast converts the concrete projection array to the interface type, one element at a
            // time.
            return output.Cast<IAssetTemplateProjection>().ToArray();
        }

        public async Task RemoveById(string tenantId, string id)
        {
            // A null or empty tenant deletes through the untenanted path, which is where
            // CreateNew(assetTemplate) puts such templates.
            var url = string.IsNullOrEmpty(tenantId) ? baseUrl + "/assetTemplate/" + id : baseUrl + "/tenant/" + tenantId + "/assetTemplate/" + id;

            await _httpRepository.Delete(url, AccessToken);
        }

        public async Task RemoveById(string id)
        {
            // The null tenant selects the untenanted path in the overload above.
            await RemoveById(null, id);
        }

        public async Task<IAssetTemplate[]> Search(string tenantId, Expression<System.Func<AssetTemplate, bool>> expression, bool resolveDependencies = true, bool recursive = false)
        {
            // An expression cannot travel over HTTP: the matching set is read with empty criteria
            // and filtered here.
            var predicate = expression.Compile();
            // The recursive flag is passed on, so with recursive true the whole recursive result
            // set is fetched before filtering.
            return (await Search(tenantId, SearchCriteria<AssetTemplate>.CreateNew(), resolveDependencies, recursive)).Where(x => predicate((AssetTemplate)x)).ToArray();
        }

        public async Task<IAssetTemplate> Update(string tenantId, string id, IAssetTemplate assetTemplate)
        {
            var inputMessage = AssetTemplateInputMessage.Create(assetTemplate as AssetTemplate);
            // Same tenant rule as RemoveById: a null or empty tenant updates
            // baseUrl/assetTemplate/{id}.
            var url = string.IsNullOrEmpty(tenantId) ? baseUrl + "/assetTemplate/" + id : baseUrl + "/tenant/" + tenantId + "/assetTemplate/" + id;
            var output = await _httpRepository.Put<AssetTemplateInputMessage, AssetTemplateOutputMessage>(url, AccessToken, inputMessage);

            return output.ToAssetTemplate();
        }

        public async Task<IAssetTemplate> Update(string id, IAssetTemplate assetTemplate)
        {
            // Null tenant, so the untenanted path is used.
            return await Update(null, id, assetTemplate);
        }
    }
}
