/*
 * Forwards pallet create, read, search, update and delete requests for one tenant to a remote web
 * API over HTTP and turns the replies back into pallet objects. Each method builds a URL under a
 * base address chosen once at construction. It adds a bearer token read fresh from the current
 * user and hands the call to the injected HTTP repository. Writes wrap the pallet in an input
 * message, and every reply is an output message or an array of them, mapped with ToPallet. Nothing
 * changes after construction, so the methods need no particular calling order.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Pallets;
using PribeVio.TESSALink.WebApi.Messages.Pallets;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService()]
    public class PalletHttpDomainService : DomainService<Pallet>, IPalletDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;
        private readonly string baseUrl;

        public PalletHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
        {
            // A null dependency fails at construction with a TESSALinkException naming the
            // parameter, rather than at the first request.
            this._httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            this._currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            // The base URL is fixed here from the context's current user. A user whose IsGovUser
            // is true gets GovApiBaseUrl and any other user gets ApiBaseUrl; a later change to
            // that flag does not move an existing instance.
            this.baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        /// <summary>
        /// Rebuilt on every read, so a token the current user renews between calls is picked up; a
        /// token value T becomes the header value Bearer T.
        /// </summary>
        private string AccessToken { get { return "Bearer " + _currentUser.AccessToken; } }
        public async Task<IPallet> CreateNew(string tenantId, IPallet pallet)
        {
            // The as cast yields null for an IPallet that is not a concrete Pallet, and that null
            // is what the message factory then receives.
            PalletInputMessage inputMessage = Message<PalletInputMessage>.Create<Pallet>(pallet as Pallet);
            return (await _httpRepository.Post<PalletInputMessage, PalletOutputMessage>($"{baseUrl}/tenant/{tenantId}/pallet", AccessToken, inputMessage)).ToPallet();
        }

        public async Task<IPallet[]> GetAll(string tenantId)
        {
            // Each element of the returned array is mapped one to one, so the result keeps the
            // server's order and length.
            return (await _httpRepository.Get<PalletOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/pallet", AccessToken)).Select(n => n.ToPallet()).ToArray();
        }

        public async Task<IPallet> GetById(string tenantId, string id)
        {
            return (await _httpRepository.Get<PalletOutputMessage>($"{baseUrl}/tenant/{tenantId}/pallet/{id}", AccessToken)).ToPallet();
        }

        public async Task<IPallet[]> GetByUser(string tenantId, string email)
        {
            return (await _httpRepository.Get<PalletOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/pallet/user/{email}", AccessToken)).Select(n => n.ToPallet()).ToArray();
        }

        public async Task<IPallet[]> GetByWorkOrder(string tenantId, string workOrderId)
        {
            return (await _httpRepository.Get<PalletOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/pallet/workOrder/{workOrderId}", AccessToken)).Select(n => n.ToPallet()).ToArray();
        }

        public async Task RemoveById(string tenantId, string id)
        {
            await _httpRepository.Delete($"{baseUrl}/tenant/{tenantId}/pallet/{id}", AccessToken);
        }

        public async Task<IPallet[]> Search(string tenantId, ISearchCriteria<Pallet> searchCriteria)
        {
            // The criteria object is posted as the request body, unlike the lookups that carry
            // their key in the path.
            return (await _httpRepository.Post<ISearchCriteria<Pallet>, PalletOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/pallet/search", AccessToken, searchCriteria)).Select(n => n.ToPallet()).ToArray();
        }

        public async Task<IPallet> Update(string tenantId, string id, IPallet pallet)
        {
            PalletInputMessage inputMessage = Message<PalletInputMessage>.Create<Pallet>(pallet as Pallet);
            return (await _httpRepository.Put<PalletInputMessage, PalletOutputMessage>($"{baseUrl}/tenant/{tenantId}/pallet/{id}", AccessToken, inputMessage)).ToPallet();
        }
    }
}
