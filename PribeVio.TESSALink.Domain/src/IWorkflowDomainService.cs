namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.TESSALink.Model.Workflows;
    using System;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    /// <summary>
    /// Workflow domain service contract
    /// </summary>
    public interface IWorkflowDomainService : IDomainService
    {
        /// <summary>
        /// Creates the first form of the workflow.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="workflow">The workflow.</param>
        /// <returns></returns>
        Task<IWorkflow> CreateFirstForm(string tenantId, Workflow workflow);

        /// <summary>
        /// Creates a new workflow.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="workflow">The workflow.</param>
        /// <param name="createFirstForm">whether or not the first form of the workflow, if the workflow has a template, shoule be created.</param>
        /// <returns></returns>
        Task<IWorkflow> CreateNew(string tenantId, IWorkflow workflow, bool createFirstForm = true);

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Task<IWorkflow[]> GetAll(string tenantId);

        /// <summary>
        /// Gets workflows by asset ids.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="assetIds">The asset ids.</param>
        /// <returns></returns>
        Task<IWorkflow[]> GetByAssetIds(string tenantId, params string[] assetIds);

        /// <summary>
        /// Gets the by id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task<IWorkflow> GetById(string tenantId, string id);

        /// <summary>
        /// Gets the by ids.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="ids">The ids.</param>
        /// <returns></returns>
        Task<IWorkflow[]> GetByIds(string tenantId, string[] ids);

        /// <summary>
        /// Gets the in progress for asset ids.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="assetIds">The asset ids.</param>
        /// <returns></returns>
        Task<IWorkflow[]> GetInProgressByAssetIds(string tenantId, params string[] assetIds);

        /// <summary>
        /// Either gets or creates a in progress workflow for asset id.
        /// If the asset has a in progress workflow, it is returned.
        /// Otherwise create a new workflow and returns it.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="assetId">The asset id.</param>
        /// <param name="templateId">The template id.</param>
        /// <param name="scheduleId">The schedule id.</param>
        /// <returns></returns>
        Task<IWorkflow> GetOrCreateInProgress(string tenantId, string assetId, string templateId, string scheduleId);

        /// <summary>
        /// Removes the by id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task RemoveById(string tenantId, string id);

        /// <summary>
        /// Search.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <returns></returns>
        Task<IWorkflow[]> Search(string tenantId, Ignite.Search.ISearchCriteria<Workflow> searchCriteria, bool recursive = false);

        /// <summary>
        /// Searches the specified tenant id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        Task<IWorkflow[]> Search(string tenantId, Expression<Func<Workflow, bool>> expression);

        /// <summary>
        /// Updates the specified tenant id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <param name="workflowTemplate">The workflow template.</param>
        /// <returns></returns>
        Task<IWorkflow> Update(string tenantId, string id, IWorkflow workflowTemplate);
    }
}
