using IWorkflowTemplate = PribeVio.TESSALink.Model.WorkflowTemplates.IWorkflowTemplate;
using TWorkflowTemplate = PribeVio.TESSALink.Model.WorkflowTemplates.WorkflowTemplate;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Repositories;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.FormTemplates;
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
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;
        private readonly string baseUrl;

        public WorkflowTemplateHttpDomainService(IApplicationContext applicationContext, IHttpRepository httpRepository, ICurrentUser currentUser)
            : base(applicationContext)
        {
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            baseUrl = applicationContext.CurrentUser.IsGovUser ? applicationContext.ApplicationOptions.Value.GovApiBaseUrl : applicationContext.ApplicationOptions.Value.ApiBaseUrl;
        }

        private string AccessToken
        {
            get
            {
                return "Bearer " + _currentUser.AccessToken;
            }
        }

        /// <summary>
        /// recursive is not sent, so every call returns the same list whatever is passed.
        /// </summary>
        public async Task<IWorkflowTemplate[]> GetAll(string tenantId, bool recursive = false)
        {
            var response = await _httpRepository.Get<WorkflowTemplateOutputMessage[]>($"{baseUrl}/tenant/{tenantId}/workflowTemplate", AccessToken);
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
    }
}
