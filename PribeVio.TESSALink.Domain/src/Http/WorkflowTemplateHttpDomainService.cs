/*
 * Turns workflow template operations into HTTP calls through IHttpRepository and converts each
 * returned output message to a model with ToWorkflowTemplate. The base address is fixed once in
 * the constructor, while the bearer token is rebuilt from the current user on every request. Most
 * routes carry the tenant in the path, but GetById, GetByIds and GetFracLogTemplateByLevel address
 * templates without one. The expression-based Exists is worked out locally by reading the tenant's
 * full list through GetAll and testing it in memory.
 */
using IWorkflowTemplate = PribeVio.TESSALink.Model.WorkflowTemplates.IWorkflowTemplate;
using TWorkflowTemplate = PribeVio.TESSALink.Model.WorkflowTemplates.WorkflowTemplate;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Repositories;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.WebApi.Messages.Shared;
using PribeVio.TESSALink.WebApi.Messages.WorkflowTemplates;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;


namespace PribeVio.TESSALink.Domain.Http
{
    /// <summary>
    /// Read-only access to workflow templates; nothing here is timed or reported.
    /// </summary>
    [ConnectedDomainService]
    public class WorkflowTemplateHttpDomainService : DomainService<TWorkflowTemplate>, IWorkflowTemplateDomainService
    {
        /// <summary>
        /// Supplies only the access token; the gov/non-gov choice of address comes from the
        /// application context instead.
        /// </summary>
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;
        private readonly string baseUrl;

        public WorkflowTemplateHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser)
            : base(applicationContext)
        {
            // Both dependencies are checked before any call can be made, and the exception carries
            // the missing parameter's name.
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            // IsGovUser is read from applicationContext.CurrentUser, not from the injected
            // currentUser that supplies the token, so the address and the token come from two
            // separate references.
            baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        private string AccessToken
        {
            get
            {
                // For example, a token of "abc" gives the header value "Bearer abc"; the token is
                // read afresh each time the property is used.
                return "Bearer " + _currentUser.AccessToken;
            }
        }

        /// <summary>
        /// recursive is not sent, so every call returns the same list whatever is passed.
        /// </summary>
        public async Task<IWorkflowTemplate[]> GetAll(string tenantId, bool recursive = false)
        {
            var response = await _httpRepository.Get<WorkflowTemplateOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/workflowTemplate", AccessToken);
            // Each output message is converted in the order the server returned it; a null
            // response would throw at Select.
            var result = response.Select(n => n.ToWorkflowTemplate()).ToArray();

            return result;
        }

        public async Task<IWorkflowTemplate> GetById(string tenantId, string id)
        {
            // Unlike GetAll, this route has no tenant segment; tenantId is accepted but not used,
            // so lookup is by id alone.
            var response = await _httpRepository.Get<WorkflowTemplateOutputMessage>($"{baseUrl}/workflowTemplate/{id}", AccessToken);

            return response.ToWorkflowTemplate();
        }

        public async Task<IWorkflowTemplate[]> GetByIds(string tenantId, string[] ids)
        {
            // Also tenant-free; ids are posted in the body, and the result follows the server's
            // order.
            var response = await _httpRepository.Post<string[], WorkflowTemplateOutputMessage[]>($"{baseUrl}/workflowTemplate/getByIds", AccessToken, ids);
            var result = response.Select(n => n.ToWorkflowTemplate()).ToArray();

            return result;
        }

        /// <summary>
        /// level is placed in the path as given; the server decides which values are valid.
        /// </summary>
        public async Task<IWorkflowTemplate> GetFracLogTemplateByLevel(int level)
        {
            var response = await _httpRepository.Get<WorkflowTemplateOutputMessage>($"{baseUrl}/workflowTemplate/fracLog/{level}", AccessToken);

            return response.ToWorkflowTemplate();
        }

        /// <summary>
        /// Here id names the source template and targetTenantId the tenant whose path receives the
        /// clone.
        /// </summary>
        public async Task<IWorkflowTemplate> Clone(string targetTenantId, string id, string name)
        {
            // The new name is posted as the whole request body, a bare string.
            var response = await _httpRepository.Post<string, WorkflowTemplateOutputMessage>($"{baseUrl}/tenant/{targetTenantId}/workflowTemplate/{id}/clone", AccessToken, name);

            return response.ToWorkflowTemplate();
        }

        public async Task<IWorkflowTemplate> CreateNew(string tenantId, IWorkflowTemplate workflowTemplate)
        {
            // There is no workflow template input message; the model is sent as it is.
            var response = await _httpRepository.Post<TWorkflowTemplate, WorkflowTemplateOutputMessage>($"{baseUrl}/tenant/{tenantId}/workflowTemplate", AccessToken, workflowTemplate as TWorkflowTemplate);

            return response.ToWorkflowTemplate();
        }

        public async Task Distribute(string tenantId, string[] branchIds, string[] workflowTemplateIds)
        {
            // The branch ids and template ids are posted together, so one request distributes
            // every listed template to every listed branch.
            var inputMessage = new DistributeInputMessage { BranchIds = branchIds, Ids = workflowTemplateIds };

            // The response is typed as object and never read, so only whether the call completes
            // matters to callers.
            await _httpRepository.Post<DistributeInputMessage, object>($"{baseUrl}/tenant/{tenantId}/workflowTemplate/distribute", AccessToken, inputMessage);
        }

        public async Task<bool> Exists(string tenantId, Expression<Func<TWorkflowTemplate, bool>> predicate)
        {
            // An expression cannot travel over HTTP: the tenant's templates are read and tested here.
            var test = predicate.Compile();
            // GetAll is called with its default recursive value, and Any stops at the first match;
            // an empty list gives false. The cast throws if an item is not a TWorkflowTemplate.
            return (await GetAll(tenantId)).Any(n => test((TWorkflowTemplate)n));
        }

        public async Task<IWorkflowTemplate[]> GetAll(string tenantId, string ownerId)
        {
            // ownerId is placed in the path exactly as passed.
            var response = await _httpRepository.Get<WorkflowTemplateOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/workflowTemplate/owner/{ownerId}", AccessToken);

            return response.Select(n => n.ToWorkflowTemplate()).ToArray();
        }

        public async Task<IWorkflowTemplate[]> GetByName(string tenantId, string name)
        {
            // The name goes into the path as given, so the server, not this code, decides how
            // names are matched; the result is an array because it may hold several templates.
            var response = await _httpRepository.Get<WorkflowTemplateOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/workflowTemplate/name/{name}", AccessToken);

            return response.Select(n => n.ToWorkflowTemplate()).ToArray();
        }

        public async Task<IWorkflowTemplate> GetOrDistributeWorkflowTemplate(string tenantId, string targetTenantId, string sourceTemplateId)
        {
            // No body is sent: the source template, the calling tenant and the target tenant all
            // travel in the path.
            var response = await _httpRepository.Post<object, WorkflowTemplateOutputMessage>($"{baseUrl}/tenant/{tenantId}/workflowTemplate/{sourceTemplateId}/getOrDistribute/{targetTenantId}", AccessToken, null);

            // The null-conditional turns a null response into a null result instead of throwing,
            // unlike the other single-item reads here.
            return response?.ToWorkflowTemplate();
        }

        public async Task RemoveById(string tenantId, string id)
        {
            // Nothing is read back from the delete, so success is only the absence of an
            // exception.
            await _httpRepository.Delete($"{baseUrl}/tenant/{tenantId}/workflowTemplate/{id}", AccessToken);
        }

        public async Task<IWorkflowTemplate[]> Search(string tenantId, ISearchCriteria<TWorkflowTemplate> searchCriteria, bool recursive = false)
        {
            // For example, tenant "t1" with recursive true posts to
            // ".../tenant/t1/workflowTemplate/search/recursive"; with false the suffix is dropped.
            var response = await _httpRepository.Post<ISearchCriteria<TWorkflowTemplate>, WorkflowTemplateOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/workflowTemplate/search{(recursive ? "/recursive" : string.Empty)}", AccessToken, searchCriteria);

            return response.Select(n => n.ToWorkflowTemplate()).ToArray();
        }

        public async Task<IWorkflowTemplate> Update(string tenantId, string id, IWorkflowTemplate workflowTemplate)
        {
            // If the argument is an IWorkflowTemplate that is not a TWorkflowTemplate, the as cast
            // yields null and null is sent as the body.
            var response = await _httpRepository.Put<TWorkflowTemplate, WorkflowTemplateOutputMessage>($"{baseUrl}/tenant/{tenantId}/workflowTemplate/{id}", AccessToken, workflowTemplate as TWorkflowTemplate);

            return response.ToWorkflowTemplate();
        }

        public async Task UpdateFormTemplate(string tenantId, FormTemplate formTemplate)
        {
            // The form template model is sent whole: the server needs its id to find the workflow
            // templates that use it.
            await _httpRepository.Put<FormTemplate, object>($"{baseUrl}/tenant/{tenantId}/workflowTemplate/formTemplate", AccessToken, formTemplate);
        }
    }
}
