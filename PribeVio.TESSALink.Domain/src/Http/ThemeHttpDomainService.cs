/*
 * Implements the theme domain service over HTTP, with no state kept between calls. Each operation
 * builds a URL from a base address chosen at construction and sends it through the injected
 * repository with the current user's bearer token. Replies that carry a theme come back as
 * ThemeOutputMessage and are mapped to ITheme. The image reads share one helper that turns the raw
 * response bytes into text.
 */
namespace PribeVio.TESSALink.Domain.Http
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.Attributes;
    using PribeVio.TESSALink.Domain.Themes;
    using PribeVio.TESSALink.Model.Themes;
    using PribeVio.TESSALink.WebApi.Messages.Themes;
    using System.Threading.Tasks;

    [ConnectedDomainService]
    public class ThemeHttpDomainService : DomainService<Theme>, IThemeDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;
        private readonly string baseUrl;

        public ThemeHttpDomainService(IApplicationContext applicationContext, 
            IHttpRepository httpRepository,
            ICurrentUser currentUser) : base(applicationContext)
        {
            // Both dependencies are required, and a null one throws TESSALinkException with the
            // parameter name.
            this._httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            this._currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            // The base URL is fixed once per instance from the application context's user: a gov
            // user gets GovApiBaseUrl, anyone else gets ApiBaseUrl.
            this.baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        /// <summary>
        /// This is evaluated on each access, so every request carries whatever token the current
        /// user holds at that moment.
        /// </summary>
        private string AccessToken => "Bearer " + this._currentUser.AccessToken;

        /// <summary>
        /// Nothing is cached in this class, so there is nothing to clear.
        /// </summary>
        public void ClearCache()
        {
        }

        public async Task<ITheme> GetCurrent(string tenantId)
        {
            var result = await this._httpRepository.Get<ThemeOutputMessage>(baseUrl + "/tenant/" + tenantId + "/theme", this.AccessToken);
            return result.ToTheme();
        }

        public async Task<ITheme> ChangeTheme(string tenantId, SupportedTheme name)
        {
            // The theme name goes in the path in its enum text, e.g. ".../theme/change/SmartDefault".
            var result = await this._httpRepository.Put<object, ThemeOutputMessage>(baseUrl + "/tenant/" + tenantId + "/theme/change/" + name, this.AccessToken, null);
            return result.ToTheme();
        }

        public async Task<ITheme> CreateDefault(string tenantId)
        {
            // The POST has no body; the tenant id in the route is all the server is given to build
            // the default theme.
            var result = await this._httpRepository.Post<object, ThemeOutputMessage>(baseUrl + "/tenant/" + tenantId + "/theme/default", this.AccessToken, null);
            return result.ToTheme();
        }

        public async Task<string[]> GetAll()
        {
            // The theme list is not scoped to a tenant and is passed back exactly as received.
            return await this._httpRepository.Get<string[]>(baseUrl + "/theme", this.AccessToken);
        }

        public async Task<string> GetCurrentBase64Logo(string tenantId)
        {
            // For tenant "t1" this requests {base}/tenant/t1/theme/logo/base64.
            return await GetBase64(tenantId, "logo");
        }

        public async Task<string> GetCurrentBase64ReportFooter(string tenantId)
        {
            return await GetBase64(tenantId, "reportFooter");
        }

        public async Task<string> GetCurrentBase64ReportHeader(string tenantId)
        {
            return await GetBase64(tenantId, "reportHeader");
        }

        /// <summary>
        /// GET /tenant/{tenantId}/theme/{image}/base64. The body is the Base64 text itself, as the
        /// file service's base64 route answers, so it is read as UTF-8; a null body gives null.
        /// </summary>
        private async Task<string> GetBase64(string tenantId, string image)
        {
            var bytes = await this._httpRepository.Get(baseUrl + "/tenant/" + tenantId + "/theme/" + image + "/base64", this.AccessToken);
            return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes);
        }

        public async Task<ITheme> GetCurrentNoCache(string tenantId)
        {
            // Nothing is cached here, so this reads the same route as GetCurrent.
            return await GetCurrent(tenantId);
        }

        /// <summary>
        /// If the given ITheme is not a Theme instance, the cast yields null and a null body is
        /// sent.
        /// </summary>
        public async Task<ITheme> Update(string tenantId, ITheme theme)
        {
            // There is no theme input message; the theme model is sent as it is.
            var result = await this._httpRepository.Put<Theme, ThemeOutputMessage>(baseUrl + "/tenant/" + tenantId + "/theme", this.AccessToken, theme as Theme);
            return result.ToTheme();
        }
    }
}
