/*
 * Reads and changes categories through a remote HTTP API for the current user. Each method builds
 * a URL from the base address fixed in the constructor, sends it through the injected HTTP
 * repository with a bearer token, and maps the returned output messages to category models. Many
 * operations come as a pair: the overload without a tenant forwards null, and the tenant overload
 * switches to the route with no tenant segment when the id is null or empty. GetAll(tenantId),
 * CreateDefaults, Distribute, GetByIds and GetRootCategories insert the tenant segment
 * unconditionally. The three fields are set once and only read afterwards.
 */
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Categories;
using PribeVio.TESSALink.WebApi.Messages.Categories;
using PribeVio.TESSALink.WebApi.Messages.Shared;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Linq;
using PribeVio.Ignite;


namespace PribeVio.TESSALink.Domain.Http;

[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
[ConnectedDomainService]
public class CategoryHttpDomainService : DomainService<Category>, ICategoryDomainService
{
    /// <summary>
    /// Sends every request; this class only builds URLs, bodies and the token, and maps the
    /// results.
    /// </summary>
    private readonly IHttpRepository _httpRepository;
    /// <summary>
    /// Used only to build the Authorization value in AccessToken.
    /// </summary>
    private readonly ICurrentUser _currentUser;
    private readonly string baseUrl;

    #region Constructor
    /// <summary>
    /// A null repository or user throws TESSALinkException carrying the parameter name. The base
    /// URL is chosen from applicationContext.CurrentUser, not from the injected currentUser.
    /// </summary>
    public CategoryHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
    {
        _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
        _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
        // The base URL is fixed here from whether the current user is a government user; changing
        // that flag later does not move an existing instance to the other endpoint.
        baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
    }
    #endregion

    #region Private/Public Methods
    /// <summary>
    /// This is read on every call, so each request carries the token the current user holds at that
    /// moment, with the Bearer scheme prefix.
    /// </summary>
    private string AccessToken => "Bearer " + _currentUser.AccessToken;

    /// <summary>
    /// For tenant "t1" the request goes to baseUrl + "/tenant/t1/category", and each returned
    /// message is mapped with ToCategory in the order the API returns them.
    /// </summary>
    public async Task<ICategory[]> GetAll(string tenantId)
    {
        // The tenant id is concatenated into the path as given, so a null or empty id produces an
        // empty path segment.
        ICategory[] categories = (await _httpRepository.Get<CategoryOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/category", AccessToken)).Select(n => n.ToCategory()).ToArray();

        return categories;
    }
    /// <summary>
    /// This targets the route with no tenant segment, unlike the overload above.
    /// </summary>
    public async Task<ICategory[]> GetAll()
    {
        // The path is just baseUrl + "/category", and the result is mapped the same way as in the
        // tenant overload.
        ICategory[] categories = (await _httpRepository.Get<CategoryOutputMessage[]>(baseUrl + "/category", AccessToken)).Select(n => n.ToCategory()).ToArray();

        return categories;
    }
    /// <summary>
    /// Posts with a null body to the createDefaults route and returns the categories the API
    /// reports back, mapped to models.
    /// </summary>
    public async Task<ICategory[]> CreateDefaults(string tenantId)
    {
        ICategory[] categories = (await _httpRepository.Post<object, CategoryOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/category/createDefaults", AccessToken, null)).Select(n => n.ToCategory()).ToArray();

        return categories;
    }

    public async Task<ICategory> CreateNew(string tenantId, ICategory category)
    {
        // The as cast gives null when the argument is an ICategory that is not a Category, so
        // Create then receives null.
        CategoryInputMessage inputMessage = CategoryInputMessage.Create(category as Category);
        // Without a tenant the category is posted to the shared route, as GetAll() does.
        string url = string.IsNullOrEmpty(tenantId) ? baseUrl + "/category" : baseUrl + "/tenant/" + tenantId + "/category";

        return (await _httpRepository.Post<CategoryInputMessage, CategoryOutputMessage>(url, AccessToken, inputMessage)).ToCategory();
    }

    /// <summary>
    /// Forwards a null tenant, so the category goes to baseUrl + "/category".
    /// </summary>
    public async Task<ICategory> CreateNew(ICategory category)
    {
        return await CreateNew(null, category);
    }

    /// <summary>
    /// Both id arrays travel together in one body to the tenant's distribute route; the response is
    /// read as object and not returned.
    /// </summary>
    public async Task Distribute(string tenantId, string[] branchIds, string[] categoryIds)
    {
        DistributeInputMessage inputMessage = new DistributeInputMessage { BranchIds = branchIds, Ids = categoryIds };

        await _httpRepository.Post<DistributeInputMessage, object>(baseUrl + "/tenant/" + tenantId + "/category/distribute", AccessToken, inputMessage);
    }

    /// <summary>
    /// With tenantId null and id "42" the URL is baseUrl + "/category/42"; with tenant "t1" it is
    /// baseUrl + "/tenant/t1/category/42".
    /// </summary>
    public async Task<ICategory> GetById(string tenantId, string id)
    {
        // A null or empty tenant switches to the route with no tenant segment.
        string url = string.IsNullOrEmpty(tenantId) ? baseUrl + "/category/" + id : baseUrl + "/tenant/" + tenantId + "/category/" + id;

        // The null-conditional call returns null when the repository yields a null message,
        // instead of throwing.
        return (await _httpRepository.Get<CategoryOutputMessage>(url, AccessToken))?.ToCategory();
    }

    public async Task<ICategory> GetById(string id)
    {
        return await GetById(null, id);
    }

    public async Task<ICategory[]> GetByIds(string tenantId, string[] ids)
    {
        // POST is used so the id list travels in the body rather than the URL; the tenant segment
        // is always inserted.
        ICategory[] categories = (await _httpRepository.Post<string[], CategoryOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/category/getByIds", AccessToken, ids)).Select(n => n.ToCategory()).ToArray();

        return categories;
    }

    public async Task<ICategory[]> GetByName(string tenantId, string name)
    {
        // The name is placed raw into the path, choosing the tenant or shared route by the same
        // test as GetById.
        string url = string.IsNullOrEmpty(tenantId) ? baseUrl + "/category/name/" + name : baseUrl + "/tenant/" + tenantId + "/category/name/" + name;
        ICategory[] categories = (await _httpRepository.Get<CategoryOutputMessage[]>(url, AccessToken)).Select(n => n.ToCategory()).ToArray();

        return categories;
    }

    public async Task<ICategory[]> GetByName(string name)
    {
        return await GetByName(null, name);
    }

    public async Task<ICategory[]> GetChildCategoriesById(string id)
    {
        return await GetChildCategoriesById(null, id);
    }

    public async Task<ICategory[]> GetChildCategoriesById(string tenantId, string id)
    {
        // Children are read from the id's "/children" subroute, on the tenant or shared route by
        // the same null-or-empty test.
        string url = string.IsNullOrEmpty(tenantId) ? baseUrl + "/category/" + id + "/children" : baseUrl + "/tenant/" + tenantId + "/category/" + id + "/children";
        ICategory[] categories = (await _httpRepository.Get<CategoryOutputMessage[]>(url, AccessToken)).Select(n => n.ToCategory()).ToArray();

        return categories;
    }

    public async Task<ICategory[]> GetParentCategoriesById(string id)
    {
        return await GetParentCategoriesById(null, id);
    }

    public async Task<ICategory[]> GetParentCategoriesById(string tenantId, string id)
    {
        // Same pattern as the children lookup, ending in "/parents" instead.
        string url = string.IsNullOrEmpty(tenantId) ? baseUrl + "/category/" + id + "/parents" : baseUrl + "/tenant/" + tenantId + "/category/" + id + "/parents";
        ICategory[] categories = (await _httpRepository.Get<CategoryOutputMessage[]>(url, AccessToken)).Select(n => n.ToCategory()).ToArray();

        return categories;
    }

    public async Task<ICategory[]> GetRootCategories(string tenantId, bool recursive = false)
    {
        // With tenant "t1" and recursive true the URL is baseUrl +
        // "/tenant/t1/category/root/recursive"; with false it ends at "/root".
        ICategory[] categories = (await _httpRepository.Get<CategoryOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/category/root" + (recursive ? "/recursive" : string.Empty), AccessToken)).Select(n => n.ToCategory()).ToArray();

        return categories;
    }

    public async Task RemoveById(string tenantId, string id)
    {
        // Deletes at the same URL GetById reads, so both address one category the same way.
        string url = string.IsNullOrEmpty(tenantId) ? baseUrl + "/category/" + id : baseUrl + "/tenant/" + tenantId + "/category/" + id;

        await _httpRepository.Delete(url, AccessToken);
    }

    public async Task RemoveById(string id)
    {
        await RemoveById(null, id);
    }

    public async Task<ICategory[]> Search(ISearchCriteria<Category> searchCriteria, bool recursive = false)
    {
        return await Search(null, searchCriteria, recursive);
    }

    public async Task<ICategory[]> Search(string tenantId, ISearchCriteria<Category> searchCriteria, bool recursive = false)
    {
        // The recursive suffix is added after the tenant choice: an empty tenant with recursive
        // true gives baseUrl + "/category/search/recursive".
        string url = (string.IsNullOrEmpty(tenantId) ? baseUrl + "/category/search" : baseUrl + "/tenant/" + tenantId + "/category/search") + (recursive ? "/recursive" : string.Empty);
        // The criteria object is posted as the body, and the matches are mapped in the order the
        // API returns them.
        ICategory[] categories = (await _httpRepository.Post<ISearchCriteria<Category>, CategoryOutputMessage[]>(url, AccessToken, searchCriteria)).Select(n => n.ToCategory()).ToArray();

        return categories;
    }

    public async Task<ICategory> Update(string tenantId, string id, ICategory category)
    {
        // Same cast as CreateNew: a non-Category ICategory reaches Create as null.
        CategoryInputMessage inputMessage = CategoryInputMessage.Create(category as Category);
        string url = string.IsNullOrEmpty(tenantId) ? baseUrl + "/category/" + id : baseUrl + "/tenant/" + tenantId + "/category/" + id;

        // PUT replaces the category at the id route, and the version the API returns is mapped and
        // returned.
        return (await _httpRepository.Put<CategoryInputMessage, CategoryOutputMessage>(url, AccessToken, inputMessage)).ToCategory();
    }

    public async Task<ICategory> Update(string id, ICategory category)
    {
        // Forwards a null tenant, so the update targets baseUrl + "/category/" + id.
        return await Update(null, id, category);
    }
    #endregion
}
