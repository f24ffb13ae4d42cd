/*
 * Runs cert map searches, exports and status lookups against a remote HTTP API for the current
 * user. The base address is chosen once in the constructor from whether the user is a government
 * user, and the bearer token is read on each call. Search packs every filter into one input
 * message, sending a blank or whitespace keyword as "*", and lets the repository deserialise a
 * CertMapResult. ExportResult returns raw bytes, and the lookup methods return the API's arrays
 * unmapped; only the owner-location nodes are scoped to a tenant.
 */
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.CertMap;
using PribeVio.TESSALink.Model.Reports.Safety.PeriodicAssetsReport;
using PribeVio.TESSALink.WebApi.Messages.CertMap;
using System.Diagnostics.CodeAnalysis;
using System;
using System.Threading.Tasks;
using System.Linq;
using PribeVio.Ignite;
using static PribeVio.TESSALink.Model.CertMap.CertMapResult;

namespace PribeVio.TESSALink.Domain.Http;

[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
[ConnectedDomainService]
public class CertMapHttpDomainService : DomainService, ICertMapDomainService
{
    /// <summary>
    /// Sends every request; results come back already typed, with no mapping step in this class.
    /// </summary>
    private readonly IHttpRepository _httpRepository;
    private readonly ICurrentUser _currentUser;
    private readonly string baseUrl;
    #region Constructor
    public CertMapHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
    {
        _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
        _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
        // Fixed per instance, so the government or standard endpoint cannot change after
        // construction.
        baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
    }
    #endregion

    #region Private/Public Methods
    /// <summary>
    /// Built on each access, so a renewed user token is picked up by the next request.
    /// </summary>
    private string AccessToken => "Bearer " + _currentUser.AccessToken;
    /// <summary>
    /// Returns the exported map items as bytes from the API.
    /// </summary>
    public async Task<byte[]> ExportResult(string tenantId, CertMapItem[] certMapItems, int timeZoneOffSet)
    {
        // A null or empty item list makes no request and returns null, so callers must handle a
        // null result rather than an empty array.
        if(certMapItems != null && certMapItems.Any())
        {
            // The untyped Post returns the response body as bytes, after posting the items to the
            // tenant's exportResult route.
            return await _httpRepository.Post<CertMapItem[]>($"{baseUrl}/tenant/{tenantId}/certMap/exportResult", AccessToken, certMapItems);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// All filters are forwarded to the API in one message; nothing is filtered on the client.
    /// </summary>
    public async Task<CertMapResult> Search(
        string tenantId,
        string keyword,
        IdNameValueObject[] owners,
        IdNameValueObject[] locations,
        CertMapSearchType certMapSearchType,
        string[] assetStatuses,
        string[] dueDateStatuses,
        ResultType[] certCheckStatuses,
        TagParamater[] tags,
        DateTime? beginDate,
        DateTime? endDate,
        string orderNumber,
        SearchCriteriaOperation? orderNumberOperation,
        GpsCoordinate bottomRight,
        GpsCoordinate topLeft,
        int? limit)
    {
        // The owner, location and tag arrays are passed through unchanged, and a null limit or
        // null dates are sent as null.
        CertMapSearchInputMessage searchInputMessage = new CertMapSearchInputMessage
        {
            AssetStatuses = assetStatuses,
            DueDateStatuses = dueDateStatuses,
            Keyword = string.IsNullOrWhiteSpace(keyword) ? "*" : keyword,
            Locations = locations,
            Owners = owners,
            CertCheckStatuses = certCheckStatuses,
            BottomRight = bottomRight,
            TopLeft = topLeft,
            Limit = limit,
            CertMapSearchType = certMapSearchType,
            Tags = tags,
            BeginDate = beginDate,
            EndDate = endDate,
            OrderNumber = orderNumber,
            OrderNumberOperation = orderNumberOperation
        };
        // The typed Post deserialises the response body into a CertMapResult.
        return await _httpRepository.Post<CertMapSearchInputMessage, CertMapResult>($"{baseUrl}/tenant/{tenantId}/certMap", AccessToken, searchInputMessage);
    }
    /// <summary>
    /// These status lists are requested from routes with no tenant segment and returned as the API
    /// sends them.
    /// </summary>
    public async Task<IdNameValueObject[]> GetAssetStatus()
    {
        return await _httpRepository.Get<IdNameValueObject[]>($"{baseUrl}/certMap/assetStatus", AccessToken);
    }

    public async Task<IdNameValueObject[]> GetCertCheckStatus()
    {
        return await _httpRepository.Get<IdNameValueObject[]>($"{baseUrl}/certMap/certCheckStatus", AccessToken);
    }

    /// <summary>
    /// Unlike the status lookups, this one is scoped to the tenant path segment.
    /// </summary>
    public async Task<OwnerLocationNode[]> GetOwnerLocationNodes(string tenantId)
    {
        return await _httpRepository.Get<OwnerLocationNode[]>($"{baseUrl}/tenant/{tenantId}/certMap/ownerLocationNodes", AccessToken);
    }

    public async Task<IdNameValueObject[]> GetScheduleDueStatus()
    {
        // Same shape as the other status lookups, on the scheduleDueStatus route.
        return await _httpRepository.Get<IdNameValueObject[]>($"{baseUrl}/certMap/scheduleDueStatus", AccessToken);
    }
    #endregion
}
