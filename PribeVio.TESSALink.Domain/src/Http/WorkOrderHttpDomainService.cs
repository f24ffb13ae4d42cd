/*
 * Creates, reads, searches, updates and deletes a tenant's work orders over HTTP. Every call puts
 * the tenant id in the URL under a base address fixed at construction, sends the current user's
 * bearer token, and maps the returned output messages to work-order models. Nothing here records
 * usage events.
 */
using IWorkOrder = PribeVio.TESSALink.Model.WorkOrders.IWorkOrder;
using TWorkOrder = PribeVio.TESSALink.Model.WorkOrders.WorkOrder;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Repositories;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.WebApi.Messages.WorkOrders;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService]
    public class WorkOrderHttpDomainService : DomainService<TWorkOrder>, IWorkOrderDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;
        private readonly string baseUrl;

        public WorkOrderHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser)
            : base(applicationContext)
        {
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            // Gov users get the government API base and others the standard one, settled once per
            // instance.
            baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        private string AccessToken
        {
            get
            {
                return "Bearer " + _currentUser.AccessToken;
            }
        }

        public async Task<IWorkOrder> CreateNew(string tenantId, IWorkOrder workOrder)
        {
            // The as-cast builds the message from the concrete model; any other IWorkOrder
            // implementation is passed on as null.
            var inputMessage = Message<WorkOrderInputMessage>.Create(workOrder as TWorkOrder);
            var response = await _httpRepository.Post<WorkOrderInputMessage, WorkOrderOutputMessage>($"{baseUrl}/tenant/{tenantId}/workOrder", AccessToken, inputMessage);

            return response.ToWorkOrder();
        }

        public async Task<IWorkOrder[]> GetAll(string tenantId)
        {
            var response = await _httpRepository.Get<WorkOrderOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/workOrder", AccessToken);
            // Output messages are mapped in order, so the result has the same length and order as
            // the server's array.
            var result = response.Select(n => n.ToWorkOrder()).ToArray();

            return result;
        }

        public async Task<IWorkOrder> GetById(string tenantId, string id)
        {
            var response = await _httpRepository.Get<WorkOrderOutputMessage>($"{baseUrl}/tenant/{tenantId}/workOrder/{id}", AccessToken);

            return response.ToWorkOrder();
        }

        public async Task<IWorkOrder> GetByNumber(string tenantId, string number)
        {
            var response = await _httpRepository.Get<WorkOrderOutputMessage>($"{baseUrl}/tenant/{tenantId}/workOrder/number/{number}", AccessToken);

            // Only this lookup tolerates a null response, returning null rather than throwing.
            return response?.ToWorkOrder();
        }

        public async Task RemoveById(string tenantId, string id)
        {
            await _httpRepository.Delete($"{baseUrl}/tenant/{tenantId}/workOrder/{id}", AccessToken);
        }

        public async Task<IWorkOrder[]> Search(string tenantId, ISearchCriteria<TWorkOrder> searchCriteria)
        {
            // Criteria are posted as they are, without wrapping in an input message, and the
            // filtering is done by the server; the matches are mapped like GetAll.
            var response = await _httpRepository.Post<ISearchCriteria<TWorkOrder>, WorkOrderOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/workOrder/search", AccessToken, searchCriteria);
            var result = response.Select(n => n.ToWorkOrder()).ToArray();

            return result;
        }

        public async Task<IWorkOrder> Update(string tenantId, string id, IWorkOrder workOrder)
        {
            var inputMessage = Message<WorkOrderInputMessage>.Create(workOrder as TWorkOrder);
            // The id in the URL picks the record to replace, while the body carries its new state.
            var response = await _httpRepository.Put<WorkOrderInputMessage, WorkOrderOutputMessage>($"{baseUrl}/tenant/{tenantId}/workOrder/{id}", AccessToken, inputMessage);

            return response.ToWorkOrder();
        }
    }
}
