using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Services.EmailService;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.WorkflowTemplates;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// The workflow templates domain service.
    /// </summary>
    public interface IWorkflowTemplateDomainService : IDomainService
    {
        /// <summary>
        /// Clones the specified target tenant identifier.
        /// </summary>
        /// <param name="targetTenantId">The target tenant identifier.</param>
        /// <param name="id">The workflow identifier.</param>
        /// <param name="name">The cloned template name.</param>
        /// <returns></returns>
        Task<IWorkflowTemplate> Clone(string targetTenantId, string id, string name);

        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="workflowTemplate">The workflow template.</param>
        /// <returns></returns>
        Task<IWorkflowTemplate> CreateNew(string tenantId, IWorkflowTemplate workflowTemplate);

        /// <summary>
        /// Distributes the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="branchIds">The branch identifiers.</param>
        /// <param name="workflowTemplateIds">The workflow template identifiers.</param>
        /// <returns></returns>
        Task Distribute(string tenantId, string[] branchIds, string[] workflowTemplateIds);

        /// <summary>
        /// Determines whether a workflow template matching the predicate exists.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="predicate">The predicate.</param>
        /// <returns></returns>
        Task<bool> Exists(string tenantId, Expression<Func<WorkflowTemplate, bool>> predicate);

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <returns></returns>
        Task<IWorkflowTemplate[]> GetAll(string tenantId, bool recursive = false);

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="ownerId">The owner identifier.</param>
        /// <returns></returns>
        Task<IWorkflowTemplate[]> GetAll(string tenantId, string ownerId);

        /// <summary>
        /// Gets the workflow template by identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="id">The workflow identifier.</param>
        /// <returns></returns>
        Task<IWorkflowTemplate> GetById(string tenantId, string id);

        /// <summary>
        /// Gets all by a list of workflow template ids.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="ids">The workflow identifiers.</param>
        /// <returns></returns>
        Task<IWorkflowTemplate[]> GetByIds(string tenantId, string[] ids);

        /// <summary>
        /// Gets the workflow template by name.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        Task<IWorkflowTemplate[]> GetByName(string tenantId, string name);

        /// <summary>
        /// Gets the frac log template by level.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        Task<IWorkflowTemplate> GetFracLogTemplateByLevel(int level);

        /// <summary>
        /// Gets or distributes the workflow template.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="targetTenantId">The target tenant identifier.</param>
        /// <param name="sourceTemplateId">The source template identifier.</param>
        /// <returns></returns>
        Task<IWorkflowTemplate> GetOrDistributeWorkflowTemplate(string tenantId, string targetTenantId, string sourceTemplateId);

        /// <summary>
        /// Removes the workflow template with the given identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="id">The item identifier.</param>
        Task RemoveById(string tenantId, string id);

        /// <summary>
        /// Searches the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <returns></returns>
        Task<IWorkflowTemplate[]> Search(string tenantId, ISearchCriteria<WorkflowTemplate> searchCriteria, bool recursive = false);

        /// <summary>
        /// Updates the specified workflow template.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="id">The item identifier.</param>
        /// <param name="workflowTemplate">The workflow template.</param>
        /// <returns></returns>
        Task<IWorkflowTemplate> Update(string tenantId, string id, IWorkflowTemplate workflowTemplate);

        /// <summary>
        /// Updates the form template.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="formTemplate">The form template.</param>
        Task UpdateFormTemplate(string tenantId, FormTemplate formTemplate);
    }
}
