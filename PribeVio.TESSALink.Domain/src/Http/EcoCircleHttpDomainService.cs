/*
 * Reads and changes eco circles through a remote HTTP API for the current user. Every method
 * except the parameterless GetAll inserts the tenant segment into its path unconditionally, so an
 * empty tenant never falls back to a shared route. Output messages are mapped to models with
 * ToEcoCircle, while the participant and asset lists come back as plain strings. Search and
 * GetAllAssets append "/recursive" when asked.
 */
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.WebApi.Messages.EcoCircles;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Linq;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Domain.Http;

[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
[ConnectedDomainService]
public class EcoCircleHttpDomainService : DomainService<EcoCircle>, IEcoCircleDomainService
{
    /// <summary>
    /// Sends every request; the methods only build URLs and bodies.
    /// </summary>
    private readonly IHttpRepository _httpRepository;
    private readonly ICurrentUser _currentUser;
    private readonly string baseUrl;
    #region Constructor
    public EcoCircleHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
    {
        _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
        _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
        // Fixed once from applicationContext.CurrentUser, so one instance always uses the same
        // endpoint.
        baseUrl= applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
    }
    #endregion

    #region Private/Public Methods
    /// <summary>
    /// Prefixes the current token with the Bearer scheme each time a request is built.
    /// </summary>
    private string AccessToken => "Bearer " + _currentUser.AccessToken;

    /// <summary>
    /// Fetches the circles for the given tenant, mapping each output message to the model type.
    /// </summary>
    public async Task<IEcoCircle[]> GetAll(string tenantId)
    {
        return (await _httpRepository.Get<EcoCircleOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/ecoCircle", AccessToken)).Select(n => n.ToEcoCircle()).ToArray();
    }

    /// <summary>
    /// This targets the route with no tenant segment, unlike the overload above.
    /// </summary>
    public async Task<IEcoCircle[]> GetAll()
    {
        return (await _httpRepository.Get<EcoCircleOutputMessage[]>(baseUrl + "/ecoCircle", AccessToken)).Select(n => n.ToEcoCircle()).ToArray();
    }

    /// <summary>
    /// The participant strings are returned exactly as the API sends them, with no mapping applied.
    /// </summary>
    public async Task<string[]> GetAllParticipants(string tenantId)
    {
        string[] participants = await _httpRepository.Get<string[]>(baseUrl + "/tenant/"+tenantId+"/ecoCircle/allParticipants", AccessToken);

        return participants;
    }
    public async Task<IEcoCircle> CreateNew(string tenantId, IEcoCircle ecoCircle)
    {
        // The as cast gives null for an IEcoCircle that is not an EcoCircle, so Create then
        // receives null.
        EcoCircleInputMessage inputMessage = EcoCircleInputMessage.Create(ecoCircle as EcoCircle);

        // Posted to the tenant's ecoCircle route; the created circle the API returns is mapped.
        return (await _httpRepository.Post<EcoCircleInputMessage, EcoCircleOutputMessage>(baseUrl + "/tenant/" + tenantId + "/ecoCircle", AccessToken, inputMessage)).ToEcoCircle();
    }

    public async Task<IEcoCircle> GetById(string tenantId, string id)
    {
        // The null-conditional call yields null instead of throwing when the repository returns a
        // null message.
        return (await _httpRepository.Get<EcoCircleOutputMessage>(baseUrl + "/tenant/" + tenantId + "/ecoCircle/" + id, AccessToken))?.ToEcoCircle();
    }

    public async Task<IEcoCircle[]> GetByName(string tenantId, string name)
    {
        // The name goes unencoded into the path, and every match is mapped.
        return (await _httpRepository.Get<EcoCircleOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/ecoCircle/name/" + name, AccessToken)).Select(n => n.ToEcoCircle()).ToArray();
    }

    /// <summary>
    /// Takes the concrete SearchCriteria type, which is also the type posted as the body.
    /// </summary>
    public async Task<IEcoCircle[]> Search(string tenantId, SearchCriteria<EcoCircle> searchCriteria, bool recursive = false)
    {
        // With tenant "t1" and recursive true, the criteria are posted to baseUrl +
        // "/tenant/t1/ecoCircle/search/recursive".
        return (await _httpRepository.Post<SearchCriteria<EcoCircle>, EcoCircleOutputMessage[]>(baseUrl + "/tenant/" + tenantId + "/ecoCircle/search" + (recursive ? "/recursive" : string.Empty), AccessToken, searchCriteria)).Select(n => n.ToEcoCircle()).ToArray();
    }

    public async Task<IEcoCircle> Update(string tenantId, string id, IEcoCircle ecoCircle)
    {
        // Same cast as CreateNew, so a non-EcoCircle argument reaches Create as null.
        EcoCircleInputMessage inputMessage = EcoCircleInputMessage.Create(ecoCircle as EcoCircle);

        // PUT to the id route; the updated circle the API returns is mapped.
        return (await _httpRepository.Put<EcoCircleInputMessage, EcoCircleOutputMessage>(baseUrl + "/tenant/" + tenantId + "/ecoCircle/" + id, AccessToken, inputMessage)).ToEcoCircle();
    }

    public async Task RemoveById(string tenantId, string id)
    {
        // Deletes at the same URL GetById reads.
        await _httpRepository.Delete(baseUrl + "/tenant/" + tenantId + "/ecoCircle/" + id, AccessToken);
    }

    /// <summary>
    /// The asset ids are returned exactly as the API sends them, like GetAllParticipants.
    /// </summary>
    public async Task<string[]> GetAllAssets(string tenantId, bool recursive = false)
    {
        // With recursive false the route ends at "/allAssets"; with true it ends at
        // "/allAssets/recursive".
        string[] assetIds = await _httpRepository.Get<string[]>(baseUrl + "/tenant/" + tenantId + "/ecoCircle/allAssets" + (recursive ? "/recursive" : string.Empty), AccessToken);

        return assetIds;
    }
    #endregion
}
