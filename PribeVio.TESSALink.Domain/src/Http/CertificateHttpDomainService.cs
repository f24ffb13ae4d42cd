/*
 * Fetches certificate PDFs as byte arrays from a remote HTTP API, for a set of assets, for one
 * asset schedule or for a set of forms. Each call builds a tenant-scoped URL on a base address
 * that is fixed at construction. It sends the request through the injected HTTP repository with a
 * bearer token read from the current user.
 */
using System.Diagnostics.CodeAnalysis;
using PribeVio.Ignite.Attributes;
using System.Threading.Tasks;
using PribeVio.Ignite;
namespace PribeVio.TESSALink.Domain.Http;

[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
[ConnectedDomainService]
public class CertificateHttpDomainService : DomainService, ICertificateDomainService
{
    private readonly IHttpRepository _httpRepository;
    private readonly ICurrentUser _currentUser;
    private readonly string baseUrl;

    #region Constructor
    public CertificateHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
    {
        _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
        _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
        // The API root is picked once, from the application context's user rather than the
        // injected one: a gov user gets GovApiBaseUrl and anyone else gets ApiBaseUrl.
        baseUrl= applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
    }
    #endregion

    #region Private/Public Methods
    /// <summary>
    /// Rebuilt on each read, so it carries the user's token at call time; a token abc gives "Bearer
    /// abc".
    /// </summary>
    private string AccessToken => "Bearer " + _currentUser.AccessToken;
    public async Task<byte[]> GetLastCertByAssets(string tenantId, bool mergeCerts, int timeZoneOffset, params string[] assetIds)
    {
        return await _httpRepository.Post<string[]>($"{baseUrl}/tenant/{tenantId}/cert/pdf", AccessToken, assetIds);
    }

    public async Task<byte[]> GetLastCertByAssetSchedule(string tenantId, bool mergeCerts, int timeZoneOffset, string assetId, string scheduleId)
    {
        // The raw Get returns the PDF bytes as they come; the offset also travels in the
        // Time-Zone-Offset header of every request.
        return await _httpRepository.Get($"{baseUrl}/tenant/{tenantId}/cert/pdf/asset/{assetId}/schedule/{scheduleId}?mergeCerts={mergeCerts}&timeZoneOffset={timeZoneOffset}", AccessToken);
    }

    public async Task<byte[]> GetLastCertByForms(string tenantId, bool mergeCerts, int timeZoneOffset, params string[] formIds)
    {
        // Bools interpolate as True or False, so mergeCerts true with offset -60 yields
        // ?mergeCerts=True&timeZoneOffset=-60; the form ids go in the request body.
        return await _httpRepository.Post<string[]>($"{baseUrl}/tenant/{tenantId}/cert/pdf/forms?mergeCerts={mergeCerts}&timeZoneOffset={timeZoneOffset}", AccessToken, formIds);
    }

    #endregion
}
