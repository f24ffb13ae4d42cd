/*
 * Manages a tenant's workflows over HTTP. Each remote call targets a path under the tenant's
 * workflow URL, beneath a base address fixed at construction, and sends the current user's bearer
 * token, read per call. The returned output messages are mapped to workflow models. Lookups by
 * several ids or asset ids go out as POST bodies. Create, update and delete time their request and
 * record a usage event for the tenant. One Search overload filters locally over the full list from
 * GetAll.
 */
using IWorkflow = PribeVio.TESSALink.Model.Workflows.IWorkflow;
using TWorkflow = PribeVio.TESSALink.Model.Workflows.Workflow;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Repositories;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.WebApi.Messages.Workflows;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace PribeVio.TESSALink.Domain.Http
{
    [ConnectedDomainService]
    public class WorkflowHttpDomainService : DomainService<TWorkflow>, IWorkflowDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;
        private readonly string baseUrl;

        public WorkflowHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser)
            : base(applicationContext)
        {
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            // Chosen once from the context's current user: the government API base for gov users,
            // otherwise the standard one.
            baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        private string AccessToken
        {
            get
            {
                return "Bearer " + _currentUser.AccessToken;
            }
        }

        public async Task<IWorkflow> CreateNew(string tenantId, IWorkflow workflow, bool createFirstForm = true)
        {
            // The tenant id arrives as a parameter, so the usage event needs no cast of the model.
            // Timing covers message creation and the POST, and nothing is recorded if the POST
            // throws.
            var processStart = DateTime.UtcNow;
            var inputMessage = Message<WorkflowInputMessage>.Create(workflow as TWorkflow);
            var response = await _httpRepository.Post<WorkflowInputMessage, WorkflowOutputMessage>($"{baseUrl}/tenant/{tenantId}/workflow", AccessToken, inputMessage);
            this.InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Create New Workflow", processStart);

            return response.ToWorkflow();
        }

        public async Task<IWorkflow[]> GetByAssetIds(string tenantId, params string[] assetIds)
        {
            // Because of params, a call with no asset ids still posts, with an empty array as the
            // body.
            var response = await _httpRepository.Post<string[], WorkflowOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/workflow/getByAssetIds", AccessToken, assetIds);
            var result = response.Select(n => n.ToWorkflow()).ToArray();

            return result;
        }

        public async Task<IWorkflow> GetById(string tenantId, string id)
        {
            var response = await _httpRepository.Get<WorkflowOutputMessage>($"{baseUrl}/tenant/{tenantId}/workflow/{id}", AccessToken);

            return response.ToWorkflow();
        }

        public async Task<IWorkflow[]> GetByIds(string tenantId, string[] ids)
        {
            // Ids travel in the POST body, and the mapped array keeps the order the server
            // returned.
            var response = await _httpRepository.Post<string[], WorkflowOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/workflow/getByIds", AccessToken, ids);
            var result = response.Select(n => n.ToWorkflow()).ToArray();

            return result;
        }

        public async Task<IWorkflow[]> GetInProgressByAssetIds(string tenantId, params string[] assetIds)
        {
            // Same request shape as GetByAssetIds, sent to the getInProgressByAssetIds endpoint;
            // any narrowing happens on the server, not here.
            var response = await _httpRepository.Post<string[], WorkflowOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/workflow/getInProgressByAssetIds", AccessToken, assetIds);
            var result = response.Select(n => n.ToWorkflow()).ToArray();

            return result;
        }

        public async Task<IWorkflow> GetOrCreateInProgress(string tenantId, string assetId, string templateId, string scheduleId)
        {
            // A dedicated message holding just the three ids is built directly, not through
            // Message.Create. This method does no lookup of its own: it posts once and maps
            // whatever workflow comes back.
            var inputMessage = new CreateScheduleWorkflowInputMessage
            {
                AssetId = assetId,
                TemplateId = templateId,
                ScheduleId = scheduleId
            };

            var response = await _httpRepository.Post<CreateScheduleWorkflowInputMessage, WorkflowOutputMessage>($"{baseUrl}/tenant/{tenantId}/workflow/getOrCreateInProgress", AccessToken, inputMessage);

            return response.ToWorkflow();
        }

        public async Task RemoveById(string tenantId, string id)
        {
            // The clock starts before the DELETE and the event is recorded only after it
            // completes, so a failed delete leaves no usage event.
            var processStart = DateTime.UtcNow;
            await _httpRepository.Delete($"{baseUrl}/tenant/{tenantId}/workflow/{id}", AccessToken);
            this.InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Delete Workflow", processStart);
        }

        public async Task<IWorkflow> Update(string tenantId, string id, IWorkflow workflow)
        {
            var processStart = DateTime.UtcNow;
            var inputMessage = Message<WorkflowInputMessage>.Create(workflow as TWorkflow);
            var response = await _httpRepository.Put<WorkflowInputMessage, WorkflowOutputMessage>($"{baseUrl}/tenant/{tenantId}/workflow/{id}", AccessToken, inputMessage);
            // The event is recorded before the response is mapped, so its duration excludes the
            // mapping.
            this.InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Update Workflow", processStart);


            return response.ToWorkflow();
        }

        public async Task<IWorkflow> CreateFirstForm(string tenantId, TWorkflow workflow)
        {
            // The workflow model is sent whole: the server needs its id and template to create
            // the first form.
            var response = await _httpRepository.Post<TWorkflow, WorkflowOutputMessage>($"{baseUrl}/tenant/{tenantId}/workflow/createFirstForm", AccessToken, workflow);

            return response.ToWorkflow();
        }

        /// <summary>
        /// Returns every workflow of the tenant; the expression overload of Search relies on this
        /// full list.
        /// </summary>
        public async Task<IWorkflow[]> GetAll(string tenantId)
        {
            var response = await _httpRepository.Get<WorkflowOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/workflow", AccessToken);

            return response.Select(n => n.ToWorkflow()).ToArray();
        }

        public async Task<IWorkflow[]> Search(string tenantId, ISearchCriteria<TWorkflow> searchCriteria, bool recursive = false)
        {
            // The flag only changes the path: true posts to .../workflow/search/recursive, false
            // to .../workflow/search, with the same criteria body.
            var response = await _httpRepository.Post<ISearchCriteria<TWorkflow>, WorkflowOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/workflow/search{(recursive ? "/recursive" : string.Empty)}", AccessToken, searchCriteria);

            return response.Select(n => n.ToWorkflow()).ToArray();
        }

        public async Task<IWorkflow[]> Search(string tenantId, Expression<Func<TWorkflow, bool>> expression)
        {
            // An expression cannot travel over HTTP: the tenant's workflows are read and filtered here.
            var predicate = expression.Compile();
            // The predicate is compiled once per call, then applied to each item after casting it
            // back to the concrete workflow type it was written for. The cost grows with the
            // tenant's total workflows, not with the number of matches.
            return (await GetAll(tenantId)).Where(n => predicate((TWorkflow)n)).ToArray();
        }

        private void InstrumentConnectedClientUsage(string eventName, string tenantId, string feature, DateTime processStart)
        {
            var properties = new Dictionary<string, string>
            {
                { "Tenant Id", tenantId },
                { eventName + " - Feature Name", feature }
            };

            // Duration is rounded to two decimals, so 2.4067 seconds is reported as 2.41 under
            // "ConnectedClient - Duration In Seconds" when eventName is "ConnectedClient".
            var metrics = new Dictionary<string, double>
            {
                { eventName + " - Duration In Seconds", Math.Round((DateTime.UtcNow - processStart).TotalSeconds, 2) }
            };

            Instrumentation.TrackEvent(eventName, properties, metrics);
        }
    }
}
