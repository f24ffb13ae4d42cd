using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.ReorderContacts;
using PribeVio.TESSALink.WebApi.Messages.ReorderContacts;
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
            this.baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        /// <summary>
        /// Built per call so the latest token of the current user is sent.
        /// </summary>
        private string AccessToken { get { return "Bearer " + _currentUser.AccessToken; } }

        public async Task<IReorderContact[]> GetAll(string tenantId)
        {
            var results = (await _httpRepository.Get<ReorderContactOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/reorderContact", AccessToken)).Select(n => n.ToReorderContact()).ToArray();
            return results;
        }

        /// <summary>
        /// The recursive flag is accepted to satisfy the interface but is not sent with the
        /// request.
        /// </summary>
        public async Task<IReorderContact[]> Search(string tenantId, ISearchCriteria<ReorderContact> searchCriteria, bool recursive = false)
        {
            // Results come back as output messages and are turned into model objects; a null reply
            // would throw during the mapping.
            var results = (await _httpRepository.Post<ISearchCriteria<ReorderContact>, ReorderContactOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/reorderContact/search", AccessToken, searchCriteria)).Select(n => n.ToReorderContact()).ToArray();
            return results;
        }
    }
}
