/*
 * Manages workflow records: it creates them with a first form, reads them for a tenant, updates
 * them and removes them along with their forms. Most public methods first ask the tenant service
 * whether the tenant is on the caller's branch hierarchy. They then query the repository, often
 * with Tenant.Any, and narrow the results afterwards by hierarchy branch ids or asset owner.
 * CreateNew stores a workflow and then calls CreateFirstForm, which stores the form and calls
 * Update, so a new workflow passes the access and duplicate checks twice. GetOrCreateInProgress
 * reuses a matching in-progress workflow or builds one through CreateNew.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Workflows;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public class WorkflowDomainService : DomainService<Workflow>, IWorkflowDomainService
    {
        /// <summary>
        /// Kept alongside the base class because GetOrCreateInProgress reads the current user's
        /// scopes from it.
        /// </summary>
        readonly IApplicationContext _applicationContext;
        readonly IAssetDomainService _assetDomainService;
        readonly IAttributeDomainService _attributeDomainService;
        readonly ITenantDomainService _tenantDomainService;
        readonly IWorkflowTemplateDomainService _workflowTemplateDomainService;

        public WorkflowDomainService(IApplicationContext applicationContext, 
            IAssetDomainService assetDomainService, 
            IAttributeDomainService attributeDomainService, 
            IWorkflowTemplateDomainService workflowTemplateDomainService, 
            ITenantDomainService tenantDomainService) : base(applicationContext)
        {
            // Each dependency is required; a null one throws TESSALinkException with the parameter
            // name as its message.
            _applicationContext = applicationContext ?? throw new TESSALinkException(nameof(applicationContext));
            _assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
            _attributeDomainService = attributeDomainService ?? throw new TESSALinkException(nameof(attributeDomainService));
            _workflowTemplateDomainService = workflowTemplateDomainService ?? throw new TESSALinkException(nameof(workflowTemplateDomainService));
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException(nameof(tenantDomainService));
        }

        /// <summary>
        /// Only the template's first node is used; a template with no nodes returns the workflow
        /// untouched and stores nothing.
        /// </summary>
        public async Task<IWorkflow> CreateFirstForm(string tenantId, Workflow workflow)
        {
            if (workflow.WorkflowTemplate.WorkflowTemplateNodes.Length > 0)
            {
                var nextNode = workflow.WorkflowTemplate.WorkflowTemplateNodes[0];

                // The asset is read again by id so the form is built from the stored asset record
                // and not the reference carried on the workflow; a null result still reaches the
                // builder and the attribute step.
                var asset = await _assetDomainService.GetById(tenantId, workflow.Asset.Id);

                // The form copies the workflow's id, schedule, CustPO and order, takes a form
                // status converted from the workflow status, and records which template node it
                // belongs to.
                Form form = Form.CreateNew(tenantId, nextNode.FormTemplate, asset).
                                    SetWorkflowId(workflow.Id).
                                    SetStatus(workflow.Status.ToFormStatus()).
                                    SetScheduleId(workflow.ScheduleId).
                                    SetCustPO(workflow.CustPO).
                                    SetOrder(workflow.Order).
                                    SetWorkflowNodeId(nextNode.Id);

                // The returned form replaces the local one; with a null asset, null attributes are
                // passed.
                form = await _attributeDomainService.SetAttributesFields(form, asset?.Attributes);

                // The form is stored before the workflow is updated, so a failure in Update leaves
                // this form already saved.
                await UnitOfWork.GetRepository<Form>().Add(tenantId, form, "CreateFirstForm");

                workflow = workflow.AddForm(form);

                // Update repeats the tenant, duplicate and asset checks and needs the workflow to
                // exist already, which is why CreateNew adds it before getting here.
                await Update(tenantId, workflow.Id, workflow);
            }
            return workflow;
        }

        /// <summary>
        /// A workflow counts as a duplicate when another in-progress one shares its asset, template
        /// and schedule; with createFirstForm false, no form is made.
        /// </summary>
        public async Task<IWorkflow> CreateNew(string tenantId, IWorkflow workflow, bool createFirstForm = true)
        {
            // Confirm requesting user has access to object's tenant
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // Check for duplicates
            if (await Repository.Exists(tenantId, x => x.Asset.Id == workflow.Asset.Id && x.WorkflowTemplate.Id == workflow.WorkflowTemplate.Id && x.ScheduleId == workflow.ScheduleId && x.Status == WorkflowStatus.InProgress))
                throw new TESSALinkException("Workflow for this schedule already exists.");

            // Create new Workflow
            var newWorkflow = Workflow.CreateNew(tenantId, workflow);
            // Must come before CreateFirstForm, whose call to Update finds the workflow by id.
            await Repository.Add(tenantId, newWorkflow, "CreateNew");

            if (createFirstForm)
                await CreateFirstForm(tenantId, newWorkflow);

            // The value returned by CreateFirstForm is not used; the stored workflow built here is
            // returned.
            return newWorkflow;
        }

        /// <summary>
        /// Reads across all tenants and keeps only workflows whose TenantId is in the hierarchy
        /// branch ids, ordered by StartDate, with no page size or number passed.
        /// </summary>
        public async Task<IWorkflow[]> GetAll(string tenantId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            return await Repository.Find(Tenant.Any, x => hierarchyBranchIds.Contains(x.TenantId), x => x.StartDate, null, null, "GetAll");
        }

        /// <summary>
        /// No tenant access check is made here; workflows without an asset are skipped, and an
        /// empty assetIds list matches nothing.
        /// </summary>
        public async Task<IWorkflow[]> GetByAssetIds(string tenantId, params string[] assetIds)
        {
            return await Repository.Find(tenantId, n => n.Asset != null && assetIds.Contains(n.Asset.Id), n => n.StartDate, null, null, "GetByAssetIds");
        }

        /// <summary>
        /// The tenant check covers tenantId, not the workflow, so the asset is checked as well
        /// whenever the caller's own tenant is not the asset owner. For example, caller tenant A,
        /// owner B, tenantId C and an asset with TenantId D and OwnerId B throws. A null asset, or
        /// one that is not a Model.Assets.Asset, is not rejected.
        /// </summary>
        public async Task<IWorkflow> GetById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            var workflow = await Repository.FindById(Tenant.Any, id, "GetById");

            if (CurrentUser.TenantId != workflow.Asset.Owner.Id)
            {
                var asset = (await _assetDomainService.GetById(tenantId, workflow.Asset.Id)) as Model.Assets.Asset;

                if (asset != null && asset.TenantId != tenantId && asset.OwnerId != tenantId)
                    throw new TESSALinkException("This Workflow cannot be retrieved because you do not have access.");
            }
            return workflow;
        }

        /// <summary>
        /// Ids are read across all tenants; a workflow is kept if its tenant is in the hierarchy,
        /// or if its asset owner is tenantId or the caller's tenant. Workflows without an asset
        /// owner pass only through the hierarchy.
        /// </summary>
        public async Task<IWorkflow[]> GetByIds(string tenantId, string[] ids)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            var workflows = await Repository.FindByIds(Tenant.Any, ids, "GetByIds");

            var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            return workflows.Where(x => hierarchyBranchIds.Contains(x.TenantId)
                || (x.Asset?.Owner != null && (x.Asset.Owner.Id == tenantId || x.Asset.Owner.Id == CurrentUser.TenantId))).ToArray();
        }

        /// <summary>
        /// "Completed" means any status other than InProgress; results are further limited to
        /// hierarchy tenants.
        /// </summary>
        public async Task<IWorkflow[]> GetCompletedWorkflows(string tenantId, string assetId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            var workflows = await Repository.Find(tenantId, x => x.Asset.Id == assetId && x.Status != WorkflowStatus.InProgress, x => x.StartDate, null, null, "GetCompletedWorkflows");

            var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            workflows = workflows.Where(x => hierarchyBranchIds.Contains(x.TenantId)).ToArray();

            return workflows;
        }

        /// <summary>
        /// Same as GetByAssetIds, limited to in-progress workflows, and also made without a tenant
        /// access check.
        /// </summary>
        public async Task<IWorkflow[]> GetInProgressByAssetIds(string tenantId, params string[] assetIds)
        {
            return await Repository.Find(tenantId, n => n.Status == WorkflowStatus.InProgress && n.Asset != null && assetIds.Contains(n.Asset.Id), n => n.StartDate, null, null, "GetInProgressByAssetIds");
        }

        /// <summary>
        /// Returns an array because more than one stored workflow can match, ordered by StartDate.
        /// </summary>
        public async Task<IWorkflow[]> GetInProgressWorkflow(string tenantId, string assetId, string templateId, string scheduleId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            var workflows = await Repository.Find(tenantId, x => x.Asset.Id == assetId && x.WorkflowTemplate.Id == templateId && x.ScheduleId == scheduleId && x.Status == WorkflowStatus.InProgress, x => x.StartDate, null, null, "GetInProgressWorkflow");

            var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            workflows = workflows.Where(x => hierarchyBranchIds.Contains(x.TenantId)).ToArray();

            return workflows;
        }

        public async Task<IWorkflow[]> GetInProgressWorkflows(string tenantId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // The query also matches workflows whose asset is owned by tenantId, but the hierarchy
            // filter below keeps only those whose own TenantId is in the hierarchy.
            var workflows = await Repository.Find(x => (x.TenantId == tenantId || x.Asset.Owner.Id == tenantId) && x.Status == WorkflowStatus.InProgress, x => x.StartDate, null, null, "GetInProgressWorkflows");

            var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            workflows = workflows.Where(x => hierarchyBranchIds.Contains(x.TenantId)).ToArray();

            return workflows;
        }

        /// <summary>
        /// Example: a null or empty scheduleId matches a stored null or empty ScheduleId, while
        /// "S1" matches only "S1"; the first match in the result is used.
        /// </summary>
        public async Task<IWorkflow> GetOrCreateInProgress(string tenantId, string assetId, string templateId, string scheduleId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // The schedule is matched after the query, as FormDomainService does: in the query a
            // missing ScheduleId never equals a null one.
            var workflow = (await Repository.Find(n => n.Status == WorkflowStatus.InProgress && n.Asset.Id == assetId && n.WorkflowTemplate.Id == templateId, null, null, "GetOrCreateInProgress"))
                .FirstOrDefault(n => string.IsNullOrEmpty(scheduleId) ? string.IsNullOrEmpty(n.ScheduleId) : n.ScheduleId == scheduleId);

            // An existing workflow is returned without any scope check; the create:workflow scope
            // is needed only to create one.
            if (workflow != null) return workflow;

            if (!_applicationContext.CurrentUser.HasScope("create:workflow"))
                throw new TESSALinkException("You do not have permission to create Workflows.");

            var asset = await _assetDomainService.GetById(tenantId, assetId);
            // The template is looked up across all tenants, while the asset is read under
            // tenantId.
            var template = await _workflowTemplateDomainService.GetById(Tenant.Any, templateId);
            var newWorkflow = Workflow.CreateNew(tenantId, template, asset).SetScheduleId(scheduleId);

            // CreateNew repeats the access and duplicate checks and, by default, also creates the
            // first form.
            return await CreateNew(tenantId, newWorkflow);
        }

        public async Task RemoveById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // Found across all tenants; access then depends on the asset being held or owned by
            // tenantId.
            var existingWorkflow = await Repository.FindById(Tenant.Any, id);

            var asset = (await _assetDomainService.GetById(tenantId, existingWorkflow.Asset.Id)) as Model.Assets.Asset;

            if (asset.TenantId != tenantId && asset.OwnerId != tenantId)
                throw new TESSALinkException("This Workflow cannot be deleted because you do not have access.");

            var formRepo = UnitOfWork.GetRepository<Form>();
            // Only forms stored under tenantId for this workflow are found, and each is removed
            // under the workflow's own tenant id.
            var completedForms = await formRepo.Find(n => n.TenantId == tenantId && n.WorkflowId == existingWorkflow.Id);

            // Remove Forms that exist for this Workflow
            foreach (var form in completedForms)
                await formRepo.Remove(existingWorkflow.TenantId, form.Id, "RemoveById");

            // Remove Workflow
            await Repository.Remove(existingWorkflow.TenantId, existingWorkflow.Id, "RemoveById");
        }

        /// <summary>
        /// The tenant access rule is added ahead of the caller's criteria: the tenant is one of the
        /// branches, with recursive passed to GetBranches, or the asset owner is tenantId. Results
        /// are ordered by StartDate and paged with the criteria's PageSize and PageNumber.
        /// </summary>
        public async Task<IWorkflow[]> Search(string tenantId, ISearchCriteria<Workflow> searchCriteria, bool recursive = false)
        {
            // Confirm requesting user has access to object's tenant
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // Get a list of tenants the user has access to, and filter results by
            // tenants user has access to plus tenants user has access to based 
            // on the asset owner tenant.
            var branches = (await _tenantDomainService.GetBranches(tenantId, recursive)).Select(x => x.Id).ToArray();
            // The branch ids are the values for the In operation on the "tenantId" field.
            var tenantSearch = SearchCriteriaItem<Workflow>.CreateNew("tenantId", SearchCriteriaOperation.In, branches);
            // The Or condition on this item puts owner matches alongside the branch match.
            var assetOwnerTenantSearch = SearchCriteriaItem<Workflow>.CreateNew("asset.owner.id", SearchCriteriaOperation.Equal, tenantId, null, SearchCriteriaCondition.Or);

            var expression = new SearchCriteriaExpressionBuilder<Workflow>()
                .AddSearchCriteriaItem(tenantSearch)
                .AddSearchCriteriaItem(assetOwnerTenantSearch)
                .AddSearchCriteria(searchCriteria)
                .Build();

            return await Repository.Find(Tenant.Any, expression, n => n.StartDate, searchCriteria.PageSize, searchCriteria.PageNumber, "Search");
        }

        /// <summary>
        /// Only the tenant check is applied; the caller's expression is run as given with no tenant
        /// narrowing, and no page size or number is passed.
        /// </summary>
        public async Task<IWorkflow[]> Search(string tenantId, System.Linq.Expressions.Expression<Func<Workflow, bool>> expression)
        {
            // Confirm requesting user has access to object's tenant
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            return await Repository.Find<DateTime>(expression, x => x.StartDate, null, null, "Search");
        }

        /// <summary>
        /// The duplicate check leaves out the record with this id, so a workflow is not counted as
        /// a duplicate of itself.
        /// </summary>
        public async Task<IWorkflow> Update(string tenantId, string id, IWorkflow workflow)
        {
            // Confirm requesting user has access to object's tenant
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // Check for duplicates
            if (await Repository.CheckForDuplicates(tenantId, id, x => x.Asset.Id == workflow.Asset.Id && x.WorkflowTemplate.Id == workflow.WorkflowTemplate.Id && x.ScheduleId == workflow.ScheduleId && x.Status == WorkflowStatus.InProgress, "Update"))
                throw new TESSALinkException("Workflow for this schedule already exists.");

            // Access is decided by the stored workflow's asset, not by the asset on the incoming
            // workflow.
            var existingWorkflow = await Repository.FindById(Tenant.Any, id, "Update");

            var asset = (await _assetDomainService.GetById(tenantId, existingWorkflow.Asset.Id)) as Model.Assets.Asset;

            if (asset.TenantId != tenantId && asset.OwnerId != tenantId)
                throw new TESSALinkException("This Workflow cannot be updated because you do not have access.");

            // If Workflow order or CustPO has changed, update associated Forms.
            if (existingWorkflow.Order != workflow.Order || existingWorkflow.CustPO != workflow.CustPO)
                await UpdateWorkflowForms(existingWorkflow.TenantId, workflow);

            // Update Workflow
            existingWorkflow = existingWorkflow.Update(workflow);
            // Saved under the stored workflow's TenantId, not under tenantId.
            await Repository.Update(existingWorkflow.TenantId, id, existingWorkflow, "Update");

            return existingWorkflow;
        }

        /// <summary>
        /// Each form is looked up under tenantId; a null Forms list does nothing, forms that are
        /// not found are skipped, and each found form is saved on its own.
        /// </summary>
        async Task UpdateWorkflowForms(string tenantId, IWorkflow workflow)
        {
            var formRepo = UnitOfWork.GetRepository<Form>();

            if (workflow.Forms != null)
            {
                // Update all Forms' order and CustPO properties.
                foreach (var workflowForm in workflow.Forms)
                {
                    var form = await formRepo.FindById(tenantId, workflowForm.Id, "UpdateWorkflowForms");

                    if (form != null)
                    {
                        form.SetOrder(workflow.Order);
                        form.SetCustPO(workflow.CustPO);

                        await formRepo.Update(form.TenantId, form.Id, form, "UpdateWorkflowForms");
                    }
                }
            }
        }
    }
}
