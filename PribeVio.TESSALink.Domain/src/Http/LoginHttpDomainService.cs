/*
 * Checks a username and password against the remote API's login route and returns whether the
 * service sent back a login result.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.WebApi.Messages.Authentication;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService]
    public class LoginHttpDomainService : DomainService, ILoginDomainService
    {
        private ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;

        private readonly string baseUrl;

        public LoginHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
        {
            _httpRepository = httpRepository ?? throw new TESSALinkException("httpRepository");
            _currentUser = currentUser ?? throw new TESSALinkException("currentUser");
            // Same gov or standard base-address choice as the location service, fixed at
            // construction.
            this.baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        public async Task<bool> Login(string username, string password)
        {
            // Unlike the other calls in these services, this POST passes no access token.
            var result = await this._httpRepository.Post<LoginInputMessage, LoginOutputMessage>($"{this.baseUrl}/login", new LoginInputMessage { Username = username, Password = password });
            // Only whether the response is null decides the result; its fields are neither read
            // nor stored.
            if (result != null)
            {
                return true;
            }

            return false;
        }
    }
}
