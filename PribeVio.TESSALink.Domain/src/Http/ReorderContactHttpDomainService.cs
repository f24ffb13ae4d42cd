/*
 * Forwards reorder-contact operations for a tenant to the remote web API, with every route under
 * /tenant/{tenantId}/reorderContact and the current user's bearer token. Each method builds its
 * route from the base URL fixed at construction and sends it through the HTTP repository. Output
 * messages are mapped back to model objects. Creates and updates wrap the contact in an input
 * message, while Assign, Distribute and GetByIds send small purpose-built bodies or a bare id
 * array. Assign, Distribute and Unassign discard whatever the server replies.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.ReorderContacts;
using PribeVio.TESSALink.WebApi.Messages.ReorderContacts;
using PribeVio.TESSALink.WebApi.Messages.Shared;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService()]
    public partial class ReorderContactHttpDomainService : DomainService<ReorderContact>, IReorderContactDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;
        private readonly string baseUrl;

        /// <summary>
        /// Same endpoint choice as the other web services: the government base URL when the user at
        /// construction is a government user, otherwise the standard one.
        /// </summary>
        public ReorderContactHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser) : base(applicationContext)
        {
            this._httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            this._currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            // The endpoint choice reads applicationContext.CurrentUser, while tokens come from the
            // injected currentUser, so the two user references are separate.
            this.baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        /// <summary>
        /// Built per call so the latest token of the current user is sent.
        /// </summary>
        private string AccessToken { get { return "Bearer " + _currentUser.AccessToken; } }

        public async Task<IReorderContact[]> GetAll(string tenantId)
        {
            return (await _httpRepository.Get<ReorderContactOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/reorderContact", AccessToken)).Select(n => n.ToReorderContact()).ToArray();
        }

        /// <summary>
        /// The recursive flag is accepted to satisfy the interface but is not sent with the
        /// request.
        /// </summary>
        public async Task<IReorderContact[]> Search(string tenantId, ISearchCriteria<ReorderContact> searchCriteria, bool recursive = false)
        {
            // Results come back as output messages and are turned into model objects; a null reply
            // would throw during the mapping.
            return (await _httpRepository.Post<ISearchCriteria<ReorderContact>, ReorderContactOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/reorderContact/search", AccessToken, searchCriteria)).Select(n => n.ToReorderContact()).ToArray();
        }

        public async Task Assign(string tenantId, string[] ids, string[] customerIds)
        {
            var inputMessage = new AssignReorderContactsInputMessage
            {
                ReorderContactIds = ids,
                CustomerIds = customerIds
            };
            // Both id arrays travel together in one PUT body; the reply is typed as object and
            // discarded.
            await _httpRepository.Put<AssignReorderContactsInputMessage, object>($"{baseUrl}/tenant/{tenantId}/reorderContact/assign", AccessToken, inputMessage);
        }

        public async Task<IReorderContact> CreateNew(string tenantId, IReorderContact reorderContact)
        {
            // The "as" cast gives null for an IReorderContact that is not a ReorderContact, and
            // that null is what the message factory receives.
            var inputMessage = Message<ReorderContactInputMessage>.Create(reorderContact as ReorderContact);
            var result = await _httpRepository.Post<ReorderContactInputMessage, ReorderContactOutputMessage>($"{baseUrl}/tenant/{tenantId}/reorderContact", AccessToken, inputMessage);
            return result.ToReorderContact();
        }

        public async Task Distribute(string tenantId, string[] branchIds, string[] reorderContactIds)
        {
            var inputMessage = new DistributeInputMessage { BranchIds = branchIds, Ids = reorderContactIds };
            // Distribute uses POST where Assign uses PUT, and the contact ids go in the Ids field
            // rather than a ReorderContactIds field.
            await _httpRepository.Post<DistributeInputMessage, object>($"{baseUrl}/tenant/{tenantId}/reorderContact/distribute", AccessToken, inputMessage);
        }

        public async Task<IReorderContact> GetById(string tenantId, string id)
        {
            var result = await _httpRepository.Get<ReorderContactOutputMessage>($"{baseUrl}/tenant/{tenantId}/reorderContact/{id}", AccessToken);
            // Unlike GetAll and Update, a null reply yields null here instead of throwing during
            // mapping.
            return result?.ToReorderContact();
        }

        public async Task<IReorderContact[]> GetByIds(string tenantId, string[] ids)
        {
            // The ids go as a bare array in the POST body rather than in the route; a null reply
            // would throw during mapping.
            return (await _httpRepository.Post<string[], ReorderContactOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/reorderContact/getByIds", AccessToken, ids)).Select(n => n.ToReorderContact()).ToArray();
        }

        public async Task RemoveById(string tenantId, string id)
        {
            await _httpRepository.Delete($"{baseUrl}/tenant/{tenantId}/reorderContact/{id}", AccessToken);
        }

        public async Task Unassign(string tenantId, string id, string customerId)
        {
            // Both ids travel only in the route and the body is null; neither id is escaped, so
            // characters with meaning in a URL change the path.
            await _httpRepository.Put<object, object>($"{baseUrl}/tenant/{tenantId}/reorderContact/{id}/unassign/{customerId}", AccessToken, null);
        }

        public async Task<IReorderContact> Update(string tenantId, string id, IReorderContact reorderContact)
        {
            var inputMessage = Message<ReorderContactInputMessage>.Create(reorderContact as ReorderContact);
            var result = await _httpRepository.Put<ReorderContactInputMessage, ReorderContactOutputMessage>($"{baseUrl}/tenant/{tenantId}/reorderContact/{id}", AccessToken, inputMessage);
            // A null reply from the PUT throws here, unlike GetById, which returns null.
            return result.ToReorderContact();
        }
    }
}
