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
            this._httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            this._currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            // The base address is chosen once, when the service is built, from the application
            // context's current user, not from the injected currentUser; a change of user
            // afterwards does not switch between the government and standard addresses.
            this.baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        /// <summary>
        /// Built on every read, so each request carries the token the current user holds at that
        /// moment.
        /// </summary>
        private string AccessToken => "Bearer " + this._currentUser.AccessToken;

        /// <summary>
        /// Nothing is cached here, so there is nothing to clear.
        /// </summary>
        public void ClearCache()
        {
        }

        public async Task<ITheme> GetCurrent(string tenantId)
        {
            var result = await this._httpRepository.Get<ThemeOutputMessage>(baseUrl + "/tenant/" + tenantId + "/theme", this.AccessToken);
            return result.ToTheme();
        }
    }
}
