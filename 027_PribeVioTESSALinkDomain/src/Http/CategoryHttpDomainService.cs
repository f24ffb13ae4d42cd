using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Categories;
using PribeVio.TESSALink.WebApi.Messages.Categories;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Linq;
using PribeVio.Ignite;


namespace PribeVio.TESSALink.Domain.Http;

[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
[ConnectedDomainService]
public class CategoryHttpDomainService : DomainService<Category>, ICategoryDomainService
{
    private readonly IHttpRepository _httpRepository;
    private readonly ICurrentUser _currentUser;
    private readonly string baseUrl;

    #region Constructor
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
        ICategory[] categories = (await _httpRepository.Get<CategoryOutputMessage[]>(baseUrl + "/category", AccessToken)).Select(n => n.ToCategory()).ToArray();

        return categories;
    }
    #endregion
}
