/*
 * Reads and changes custom statuses through a remote HTTP API; none of the routes carries a tenant
 * segment. The base address is fixed in the constructor from the user type, and the bearer token
 * is read on each call. Reads and writes map output messages to models with ToCustomStatus.
 * ClearCache does nothing because no state is kept between calls.
 */
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.WebApi.Messages.CustomStatuses;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Linq;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Domain.Http;

[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
[ConnectedDomainService]
public class CustomStatusHttpDomainService : DomainService<CustomStatus>, ICustomStatusDomainService
{
    /// <summary>
    /// Sends every request; no response is cached here.
    /// </summary>
    private readonly IHttpRepository _httpRepository;
    private readonly ICurrentUser _currentUser;
    private readonly string baseUrl;
    #region Constructor
    public CustomStatusHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
    {
        _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
        _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
        // Chosen once from applicationContext.CurrentUser, not from the injected currentUser.
        baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
    }
    #endregion

    #region Private/Public Methods
    /// <summary>
    /// Prefixes the user's current token with the Bearer scheme on every access.
    /// </summary>
    private string AccessToken => "Bearer " + _currentUser.AccessToken;
    /// <summary>
    /// Nothing is held to clear, because every method below fetches from the API on each call.
    /// </summary>
    public void ClearCache()
    {
    }

    public async Task<ICustomStatus[]> GetAll(bool onlyOptIn = true)
    {
        // Each output message is mapped to the model type in the order the API returns them.
        ICustomStatus[] customStatuses = (await _httpRepository.Get<CustomStatusOutputMessage[]>(baseUrl + "/customStatus", AccessToken)).Select(n => n.ToCustomStatus()).ToArray();

        return customStatuses;
    }

    /// <summary>
    /// This uses the separate systemStatuses route, which is its only difference from GetAll.
    /// </summary>
    public async Task<ICustomStatus[]> GetAllWithSystemStatuses(bool onlyOptIn = true)
    {
        ICustomStatus[] customStatuses = (await _httpRepository.Get<CustomStatusOutputMessage[]>(baseUrl + "/customStatus/systemStatuses", AccessToken)).Select(n => n.ToCustomStatus()).ToArray();

        return customStatuses;
    }

    /// <summary>
    /// The id is appended as a raw path segment, so it is not URL-encoded here.
    /// </summary>
    public async Task<ICustomStatus> GetById(string id)
    {
        // For id "7" the request goes to baseUrl + "/customStatus/7", and the single message is
        // mapped.
        return (await _httpRepository.Get<CustomStatusOutputMessage>(baseUrl + "/customStatus/" + id, AccessToken)).ToCustomStatus(); ;
    }
    public async Task<ICustomStatus> CreateNew(ICustomStatus category)
    {
        // The as cast gives null for an ICustomStatus that is not a CustomStatus, so Create then
        // receives null.
        CustomStatusInputMessage inputMessage = CustomStatusInputMessage.Create(category as CustomStatus);

        // Posted to the collection route; the created status the API returns is mapped and
        // returned.
        return (await _httpRepository.Post<CustomStatusInputMessage, CustomStatusOutputMessage>(baseUrl + "/customStatus", AccessToken, inputMessage)).ToCustomStatus();
    }

    public async Task<ICustomStatus[]> GetByIds(string[] ids)
    {
        // POST carries the id list in the body rather than the URL.
        ICustomStatus[] customStatuses = (await _httpRepository.Post<string[], CustomStatusOutputMessage[]>(baseUrl + "/customStatus/getByIds", AccessToken, ids)).Select(n => n.ToCustomStatus()).ToArray();

        return customStatuses;
    }

    public async Task<ICustomStatus[]> GetByName(string name)
    {
        // The name is placed raw into the path under "/name/".
        ICustomStatus[] customStatuses = (await _httpRepository.Get<CustomStatusOutputMessage[]>(baseUrl + "/customStatus/name/" + name, AccessToken)).Select(n => n.ToCustomStatus()).ToArray();

        return customStatuses;
    }

    public async Task<ICustomStatus[]> Search(ISearchCriteria<CustomStatus> searchCriteria, bool onlyOptIn = true)
    {
        // The bool is concatenated using its .NET text, so onlyOptIn true gives
        // "/customStatus/search?onlyOptIn=True".
        ICustomStatus[] customStatuses = (await _httpRepository.Post<ISearchCriteria<CustomStatus>, CustomStatusOutputMessage[]>(baseUrl + "/customStatus/search?onlyOptIn=" + onlyOptIn, AccessToken, searchCriteria)).Select(n => n.ToCustomStatus()).ToArray();

        return customStatuses;
    }

    public async Task<ICustomStatus> Update(string id, ICustomStatus category)
    {
        // Same cast as CreateNew, so a non-CustomStatus argument reaches Create as null.
        CustomStatusInputMessage inputMessage = CustomStatusInputMessage.Create(category as CustomStatus);

        // PUT goes to the id route, the same one GetById reads and RemoveById deletes.
        return (await _httpRepository.Put<CustomStatusInputMessage, CustomStatusOutputMessage>(baseUrl + "/customStatus/" + id, AccessToken, inputMessage)).ToCustomStatus();
    }

    public async Task RemoveById(string id)
    {
        await _httpRepository.Delete(baseUrl + "/customStatus/" + id, AccessToken);
    }
    #endregion
}
