/*
 * Declares the tenant-scoped contract for forms. It covers reads by id, asset or status, criteria
 * and expression searches with projections and counts, and status changes and updates. It also
 * covers workflow and template-driven form creation, bulk filling of forms across assets, and PDF
 * attachment export. Most members return IForm or IForm arrays. Projection calls return
 * IFormProjection.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Forms;
using System;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Workflows;
using System.Linq.Expressions;

namespace PribeVio.TESSALink.Domain {
    public interface IFormDomainService : IDomainService {
        Task<IForm> CreateNew(string tenantId, IForm form);
        Task<IForm> GetById(string tenantId, String id);
        Task<IForm[]> GetByIds(string tenantId, String[] ids);
        Task<IForm[]> GetByAssetId(string tenantId, String assetId);
        /// <summary>
        /// Only the by-asset-ids lookup exposes resolveDependencies, and it defaults to true. A
        /// caller must pass false explicitly to skip that work.
        /// </summary>
        Task<IForm[]> GetByAssetIds(string tenantId, String[] assetIds, bool resolveDependencies = true);
        Task<IForm[]> GetCompleted(string tenantId, String assetId);
        Task<IForm[]> GetCompletedWork(string tenantId, String assetId);
        Task<IForm[]> GetInProgress(string tenantId, String assetId);
        Task<IForm[]> GetPassed(string tenantId, String assetId);
        Task<IForm[]> GetFailed(string tenantId, String assetId);
        Task<IForm[]> GetAll(string tenantId);
        /// <summary>
        /// Apart from the tenant, the only parameter here is the resolveDependecies flag, which
        /// defaults to true.
        /// </summary>
        Task<IForm[]> GetFormsByQueryString(string tenantId, bool resolveDependecies = true);
        Task<IForm> GetLastFilledForm(string tenantId, string currentFormId);
        /// <summary>
        /// All four ids are required, and the call returns a single form for the given asset,
        /// template and schedule.
        /// </summary>
        Task<IForm> GetOrCreateInProgress(string tenantId, string assetId, string templateId, string scheduleId);
        /// <summary>
        /// Change the forms status
        /// </summary>
        /// <param name="form">FormId is required</param>
        Task<IForm> ChangeStatus(string tenantId, String id, IForm form, bool changeAssetStatus = false);

        /// <summary>
        /// Update any values of the form. Ignores status and completedBy
        /// </summary>
        Task<IForm> Update(string tenantId, String id, IForm form);
        /// <summary>
        /// Removes one form. RemoveByIds is the array counterpart for several forms.
        /// </summary>
        Task RemoveById(string tenantId, String id);
        Task<TaskFeed> GetTaskFeed(string tenantId);
        /// <summary>
        /// User Method, will load the forms according to security requirements for User dependencies
        /// </summary>
        /// <param name="recursive">Load including from child tenants. Ignores security and load all that is avaliable</param>
        Task<IForm[]> Search(string tenantId, ISearchCriteria<Form> searchCriteria, bool recursive = false, bool searchAssetCurrentState = false);

        /// <summary>
        /// User Method, will load the projections according to security requirements for User dependencies
        /// </summary>
        Task<IFormProjection[]> Project(string tenantId, ISearchCriteria<FormProjection> searchCriteria, bool recursive = false, bool searchAssetCurrentState = false);
        /// <summary>
        /// SearchCount takes FormProjection criteria, not Form criteria. It accepts the same
        /// recursive and searchAssetCurrentState flags as Project, so one criteria object can serve
        /// both a page query and its count.
        /// </summary>
        Task<int> SearchCount(string tenantId, ISearchCriteria<FormProjection> searchCriteria, bool recursive = false, bool searchAssetCurrentState = false);
        /// <summary>
        /// These expression-based overloads take a predicate instead of ISearchCriteria. They only
        /// offer the recursive flag, not searchAssetCurrentState.
        /// </summary>
        Task<IForm[]> Search(string tenantId, Expression<Func<Form, bool>> expression, bool recursive = false);
        Task<IFormProjection[]> Project(string tenantId, Expression<Func<FormProjection, bool>> expression, bool recursive = false);
        /// <summary>
        /// Applies one order value and one custPO value to every form id given, and returns the
        /// resulting forms.
        /// </summary>
        Task<IForm[]> ChangeOrderAndCustPO(string tenantId, string[] formIds, string order, string custPO);
        Task RemoveByIds(string tenantId, String[] ids);
        Task UpdateWorkflowForms(string tenantId, Workflow workflow);
        /// <summary>
        /// Takes a workflow id and an optional Asset that defaults to null, and returns the single
        /// form it creates.
        /// </summary>
        Task<IForm> CreateWorkflowNextForm(string tenantId, string newWorkflowId, Asset asset = null);
        Task<IForm> CreateFromTemplate(string tenantId, string templateId);
        /// <summary>
        /// The assets argument is optional and defaults to null.
        /// </summary>
        Task CreateBlackoutFormsWorkflows(string tenantId, IAsset[] assets = null);
        Task<Form> SetAttributesFields(string tenantId, Form form, IAsset asset);
        Task ScrapAssets(string tenantId, IAsset[] assets);
        /// <summary>
        /// This FillForms overload selects forms by template id across the given assets. The
        /// overloads that follow take filled form data instead: one with an array of forms, one
        /// with a single form plus an optional AssetSchedule.
        /// </summary>
        Task FillForms(string tenantId, FormStatus formStatus, string formTemplateId, string[] assetIds, bool changeAssetStatus = false);
        /// <summary>
        /// Workflow variant of filling: it takes a filled form together with a workflow template
        /// id. Like the single-form FillForms, it accepts an optional AssetSchedule that defaults
        /// to null.
        /// </summary>
        Task FillNewWorkflowForms(string tenantId, FormStatus formStatus, string[] assetIds, IForm filledForm, string workflowtemplateId,
            bool changeAssetStatus = false, AssetSchedule assetSchedule = null);
        Task FillForms(string tenantId, FormStatus formStatus, string[] assetIds, IForm[] filledForms, bool changeAssetStatus = false);
        /// <summary>
        /// Takes only form ids, with no tenant id, and returns the export as one byte array.
        /// </summary>
        Task<byte[]> ExportPDFAttachments(string[] formIds);
        Task<IForm[]> GetByAssetAndFormTemplateIds(string tenantId, string[] assetIds, string formTemplateId);
        Task FillForms(string tenantId, FormStatus formStatus, string[] assetIds, IForm filledForm, bool changeAssetStatus = false, AssetSchedule assetSchedule = null);
        /// <summary>
        /// Fills forms addressed by workflow ids instead of asset ids, using one filled form.
        /// </summary>
        Task FillWorkflowForms(string tenantId, FormStatus formStatus, string[] workflowIds, IForm filledForm, bool changeAssetStatus = false);
    }
}
