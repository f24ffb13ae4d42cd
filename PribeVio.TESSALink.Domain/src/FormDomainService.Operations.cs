/*
 * Reads, creates, updates and removes forms, and runs the steps that follow when a form is closed.
 * Most public members call EnsureAccess first. They then load forms with Tenant.Any and filter
 * them in memory through IsVisible, using the branch ids of the caller's tenant. Closing always
 * goes through ChangeStatus. The bulk fill methods reach it via FillAssetForm or FillWorkflowForm
 * and then FillForm. ChangeStatus updates the asset, its schedule and the workflow entry, and
 * CreateWorkflowNextForm moves a workflow to its next node or ends it. Results pass through
 * ResolveDependencies to get their form type set.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.TESSALink.Model.Workflows;
using iText.Kernel.Pdf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// Form operations over the local database: every call is scoped by the tenant and checks that
    /// the tenant is on the current user's branch hierarchy first. A form is visible to a tenant
    /// of the hierarchy that holds it or that owns its asset.
    /// </summary>
    public partial class FormDomainService :
        DomainService<Form, FormProjection>,
        IFormDomainService
    {
        #region Property Definitions

        private readonly IAssetDomainService _assetDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly IWorkflowDomainService _workflowDomainService;
        private readonly IWorkflowTemplateDomainService _workflowTemplateDomainService;

        #endregion

        public FormDomainService(IApplicationContext applicationContext, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext)
        {
            // Attribute and file services are resolved for the current application mode; the other
            // services are resolved without one.
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
            // The user's name is used as the default performer and in status history. Its TenantId
            // decides visibility in ExportPDFAttachments.
            _currentUser = applicationContext.CurrentUser;
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(applicationMode.Mode);
            _formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>();
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>();
            _workflowDomainService = domainServiceProxy.GetServiceProxy<IWorkflowDomainService>();
            _workflowTemplateDomainService = domainServiceProxy.GetServiceProxy<IWorkflowTemplateDomainService>();
        }

        public async Task<IForm> CreateNew(string tenantId, IForm form)
        {
            await EnsureAccess(tenantId);

            // The new form is stored under the caller's tenant, whatever tenant the source form
            // carries.
            var newForm = Form.CreateNew(tenantId, form);
            await Repository.Add(tenantId, newForm, "CreateNew");

            return newForm;
        }

        public async Task<IForm> GetById(string tenantId, string id)
        {
            await EnsureAccess(tenantId);

            // Loaded across all tenants so that forms on owned assets can be found. A missing id
            // therefore gives not-found before any visibility check runs.
            var form = await Repository.FindById(Tenant.Any, id, "GetById");

            if (form == null)
                throw new TESSALinkNotFoundException("Form with id '" + id + "' was not found.");

            var branchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            if (!IsVisible(form, branchIds, tenantId))
                throw new TESSALinkException("This Form cannot be retrieved because you do not have access.");

            return (await ResolveDependencies(form)).First();
        }

        public async Task<IForm[]> GetByIds(string tenantId, string[] ids)
        {
            await EnsureAccess(tenantId);

            // Ids that are unknown or not visible are dropped silently, and the result keeps the
            // repository's order.
            var forms = await Repository.FindByIds<string>(Tenant.Any, ids, "GetByIds");
            var branchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            return await ResolveDependencies(forms.Where(n => IsVisible(n, branchIds, tenantId)).ToArray());
        }

        public async Task<IForm[]> GetByAssetId(string tenantId, string assetId)
        {
            return await GetByAssetIds(tenantId, new[] { assetId });
        }

        public async Task<IForm[]> GetByAssetIds(string tenantId, string[] assetIds, bool resolveDependencies = true)
        {
            // The always-true filter keeps every visible form of these assets, newest first.
            var forms = await FindByAssets(tenantId, assetIds, n => true);
            return resolveDependencies ? await ResolveDependencies(forms) : forms;
        }

        public async Task<IForm[]> GetCompleted(string tenantId, string assetId)
        {
            // This method and the in-progress, passed and failed variants below return forms
            // without ResolveDependencies, so their form type is not set.
            return await FindByAssets(tenantId, new[] { assetId }, n => n.Status == FormStatus.Completed);
        }

        /// <summary>
        /// All work done on the asset (every form that is no longer in progress), newest first.
        /// </summary>
        public async Task<IForm[]> GetCompletedWork(string tenantId, string assetId)
        {
            // Not InProgress covers Completed, Pass, Fail, Blackout and any other status.
            return await ResolveDependencies(await FindByAssets(tenantId, new[] { assetId }, n => n.Status != FormStatus.InProgress));
        }

        public async Task<IForm[]> GetInProgress(string tenantId, string assetId)
        {
            return await FindByAssets(tenantId, new[] { assetId }, n => n.Status == FormStatus.InProgress);
        }

        public async Task<IForm[]> GetPassed(string tenantId, string assetId)
        {
            return await FindByAssets(tenantId, new[] { assetId }, n => n.Status == FormStatus.Pass);
        }

        public async Task<IForm[]> GetFailed(string tenantId, string assetId)
        {
            return await FindByAssets(tenantId, new[] { assetId }, n => n.Status == FormStatus.Fail);
        }

        public async Task<IForm[]> GetAll(string tenantId)
        {
            await EnsureAccess(tenantId);

            var branchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            // Filters in the query on the holding tenant only. Forms held elsewhere on assets
            // owned by the hierarchy, which IsVisible would accept, are not returned.
            return await Repository.Find(Tenant.Any, x => branchIds.Contains(x.TenantId), null, null, "GetAll");
        }

        /// <summary>
        /// The forms of the tenant and all its branches, together with the forms on assets they own.
        /// </summary>
        public async Task<IForm[]> GetFormsByQueryString(string tenantId, bool resolveDependecies = true)
        {
            var branches = await _tenantDomainService.GetBranches(tenantId, true);
            // The tenant's own id is added to its recursive branches, and Distinct removes it if
            // it was already there.
            var tenantIds = branches.Select(x => ((DomainEntity)x).Id).Union(new[] { tenantId }).Distinct().ToArray();

            var forms = await Repository.Find(Tenant.Any, x => tenantIds.Contains(x.TenantId) || (x.Asset != null && x.Asset.Owner != null && tenantIds.Contains(x.Asset.Owner.Id)), null, null, "GetFormsByQueryString");

            return resolveDependecies ? await ResolveDependencies(forms) : forms;
        }

        /// <summary>
        /// The latest finished form of the same asset and template as the given form, or null.
        /// </summary>
        public async Task<IForm> GetLastFilledForm(string tenantId, string currentFormId)
        {
            // Throws when the current form is missing or not visible to the tenant.
            var currentForm = await GetById(tenantId, currentFormId);

            if (currentForm.Asset == null || string.IsNullOrEmpty(currentForm.Asset.Id))
                return null;

            var forms = await FindByAssets(tenantId, new[] { currentForm.Asset.Id },
                n => n.Id != currentForm.Id && n.FormTemplateId == currentForm.FormTemplateId && n.Status != FormStatus.InProgress);

            // FindByAssets orders newest first by CompletedDate, or CreatedDate when that is null,
            // so the first match is the latest.
            return forms.FirstOrDefault();
        }

        public async Task<IForm> GetOrCreateInProgress(string tenantId, string assetId, string templateId, string scheduleId)
        {
            await EnsureAccess(tenantId);

            // Matches in-progress forms of the asset and template in every tenant; the schedule
            // and workflow checks come next, in memory.
            var existingForms = await Repository.Find(Tenant.Any, n => n.Status == FormStatus.InProgress && n.Asset != null && n.Asset.Id == assetId && n.FormTemplateId == templateId, null, null, "GetOrCreateInProgress");

            // A form of a workflow belongs to the workflow; only a stand-alone form of the same
            // schedule (or of no schedule) is taken up again.
            var existingForm = existingForms.FirstOrDefault(n => string.IsNullOrEmpty(n.WorkflowId)
                && (string.IsNullOrEmpty(scheduleId) ? string.IsNullOrEmpty(n.ScheduleId) : n.ScheduleId == scheduleId));

            if (existingForm != null)
                return (await ResolveDependencies(existingForm)).First();

            var asset = await _assetDomainService.GetById(tenantId, assetId);
            var formTemplate = await _formTemplateDomainService.GetById(Tenant.Any, templateId);

            if (formTemplate == null)
                throw new TESSALinkNotFoundException("Form template with id '" + templateId + "' was not found.");

            // The template is converted to a BasicFormTemplate before use. The schedule id may be
            // null, which gives a form that matches later unscheduled lookups.
            var form = Form.CreateNew(tenantId, ToBasicFormTemplate(formTemplate), asset).SetScheduleId(scheduleId);
            // Attribute fields come from the asset's attributes. With no asset, null is passed.
            form = await _attributeDomainService.SetAttributesFields(form, asset?.Attributes);

            await Repository.Add(tenantId, form, "GetOrCreateInProgress");

            return (await ResolveDependencies(form)).First();
        }

        /// <summary>
        /// Closes the form as Completed, Pass or Fail with the values given. The asset takes the
        /// form's attribute values and its outcome (and, for a form of a schedule, the schedule's
        /// last completion); a failed asset is scrapped when changeAssetStatus is set. A form of a
        /// workflow moves the workflow on to its next form.
        /// </summary>
        public async Task<IForm> ChangeStatus(string tenantId, string id, IForm form, bool changeAssetStatus = false)
        {
            await EnsureAccess(tenantId);

            // InProgress and Blackout are rejected, so a form can only be closed here, never
            // reopened.
            if (form.Status != FormStatus.Completed && form.Status != FormStatus.Pass && form.Status != FormStatus.Fail)
                throw new TESSALinkException("Invalid form status");

            var existingForm = await Repository.FindById(Tenant.Any, id, "ChangeStatus");

            if (existingForm == null)
                throw new TESSALinkNotFoundException("Form with id '" + id + "' was not found.");

            var branchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            if (!IsVisible(existingForm, branchIds, tenantId))
                throw new TESSALinkException("This Form cannot be updated because you do not have access.");

            CopyValues(existingForm, form)
                .SetStatus(form.Status)
                .SetCompletedDate(form.CompletedDate ?? DateTime.UtcNow)
                .SetPerformedBy(string.IsNullOrEmpty(form.PerformedBy) ? _currentUser?.Name : form.PerformedBy);

            // Saved under the form's stored tenant, which may differ from the caller's when access
            // comes through asset ownership.
            await Repository.Update(existingForm.TenantId, existingForm.Id, existingForm, "ChangeStatus");

            if (existingForm.Asset != null && !string.IsNullOrEmpty(existingForm.Asset.Id))
            {
                var assetRepository = UnitOfWork.GetRepository<Asset>();
                var asset = await assetRepository.FindById(Tenant.Any, existingForm.Asset.Id, "ChangeStatus");

                if (asset != null)
                {
                    // UpdateAssetAttributes runs only when the form carries attribute fields.
                    if (existingForm.HasAttributeFields)
                        await UpdateAssetAttributes(existingForm, asset);

                    // The asset is read again after the attribute step, so the status and schedule
                    // changes are made on a fresh copy rather than the one read before it.
                    asset = await assetRepository.FindById(Tenant.Any, existingForm.Asset.Id, "ChangeStatus");
                    asset.SetLastCompletionStatus(existingForm.Status);

                    // Only a stand-alone form updates its schedule here. For a workflow's
                    // schedule, SetScheduleCompletion does this when CreateWorkflowNextForm finds
                    // no next node.
                    var schedule = string.IsNullOrEmpty(existingForm.WorkflowId) && !string.IsNullOrEmpty(existingForm.ScheduleId)
                        ? asset.Schedules?.FirstOrDefault(n => n.Id == existingForm.ScheduleId)
                        : null;

                    if (schedule != null)
                    {
                        schedule.LastCompletedDate = existingForm.CompletedDate;
                        schedule.LastCompletionStatus = existingForm.Status;
                    }

                    // Saved before ScrapAssets, which re-reads the asset. If the order were
                    // reversed, this update would write back the copy without the scrapped status.
                    await assetRepository.Update(asset.TenantId, asset.Id, asset, "ChangeStatus");

                    if (changeAssetStatus && existingForm.Status == FormStatus.Fail)
                        await ScrapAssets(tenantId, new IAsset[] { asset });
                }
            }

            if (!string.IsNullOrEmpty(existingForm.WorkflowId))
            {
                // The workflow's entry gets this form's outcome first, and then UpdateWorkflow is
                // called with the updated form.
                await UpdateWorkflowFormEntry(existingForm);
                await UpdateWorkflow(tenantId, existingForm, true);
            }

            return (await ResolveDependencies(existingForm)).First();
        }

        /// <summary>
        /// Takes the form's values; its status, completion date and performer stay as stored.
        /// </summary>
        public async Task<IForm> Update(string tenantId, string id, IForm form)
        {
            await EnsureAccess(tenantId);

            var existingForm = await Repository.FindById(Tenant.Any, id, "Update");

            if (existingForm == null)
                throw new TESSALinkNotFoundException("Form with id '" + id + "' was not found.");

            var branchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            if (!IsVisible(existingForm, branchIds, tenantId))
                throw new TESSALinkException("This Form cannot be updated because you do not have access.");

            // CopyValues leaves status, completion date and performer alone. Order and customer PO
            // are always overwritten, so a null on the input clears them.
            CopyValues(existingForm, form);
            await Repository.Update(existingForm.TenantId, existingForm.Id, existingForm, "Update");

            return (await ResolveDependencies(existingForm)).First();
        }

        /// <summary>
        /// Removes the form, and its entry from the workflow it belongs to.
        /// </summary>
        public async Task RemoveById(string tenantId, string id)
        {
            await EnsureAccess(tenantId);

            var existingForm = await Repository.FindById(Tenant.Any, id, "RemoveById");

            if (existingForm == null)
                throw new TESSALinkNotFoundException("Form with id '" + id + "' was not found.");

            var branchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            if (!IsVisible(existingForm, branchIds, tenantId))
                throw new TESSALinkException("This Form cannot be deleted because you do not have access.");

            if (!string.IsNullOrEmpty(existingForm.WorkflowId))
            {
                // The form is taken out of its workflow's list before it is removed. If the
                // workflow is missing, the form is still removed.
                var workflowRepository = UnitOfWork.GetRepository<Workflow>();
                var workflow = await workflowRepository.FindById(Tenant.Any, existingForm.WorkflowId, "RemoveById");

                if (workflow != null && workflow.Forms != null)
                {
                    workflow.SetForms(workflow.Forms.Where(n => n.Id != existingForm.Id).ToArray());
                    await workflowRepository.Update(workflow.TenantId, workflow.Id, workflow, "RemoveById");
                }
            }

            // Removed under the stored tenant of the form, not the caller's tenant.
            await Repository.Remove(existingForm.TenantId, existingForm.Id, "RemoveById");
        }

        public async Task RemoveByIds(string tenantId, string[] ids)
        {
            // Runs one at a time. A failing id stops the loop, and the forms already removed stay
            // removed.
            foreach (var id in ids)
                await RemoveById(tenantId, id);
        }

        /// <summary>
        /// Counts the tenant's forms per month: all forms by creation month, and the completed,
        /// passed and failed ones by the month they were closed.
        /// </summary>
        public async Task<TaskFeed> GetTaskFeed(string tenantId)
        {
            await EnsureAccess(tenantId);

            // Only the tenant itself counts here, not its branches: forms it holds, plus forms on
            // assets it owns.
            var forms = await Repository.Find(Tenant.Any, n => n.TenantId == tenantId || (n.Asset != null && n.Asset.Owner != null && n.Asset.Owner.Id == tenantId), null, null, "GetTaskFeed");

            return new TaskFeed()
            {
                Forms = BuildFeed(forms.Select(n => ((IFormProjection)n).CreatedDate), null),
                CompletedForms = BuildFeed(forms.Where(n => n.Status == FormStatus.Completed).Select(n => n.CompletedDate), FormStatus.Completed),
                PassForms = BuildFeed(forms.Where(n => n.Status == FormStatus.Pass).Select(n => n.CompletedDate), FormStatus.Pass),
                FailForms = BuildFeed(forms.Where(n => n.Status == FormStatus.Fail).Select(n => n.CompletedDate), FormStatus.Fail)
            };
        }

        public async Task<IForm[]> Search(string tenantId, ISearchCriteria<Form> searchCriteria, bool recursive = false, bool searchAssetCurrentState = false)
        {
            await EnsureAccess(tenantId);

            // Branches, recursive or direct depending on the flag, plus the tenant's own id.
            var branches = (await _tenantDomainService.GetBranches(tenantId, recursive)).Select(x => ((DomainEntity)x).Id).Union(new[] { tenantId }).ToArray();

            if (!searchAssetCurrentState)
            {
                var expression = BuildSearchExpression(tenantId, branches, searchCriteria.Items);
                // The repository applies paging first, so the newest-first order below only sorts
                // within the returned page.
                var forms = await Repository.Find(Tenant.Any, expression, searchCriteria.PageSize, searchCriteria.PageNumber, "Search");
                return await ResolveDependencies(forms.OrderByDescending(n => n.CompletedDate ?? ((IFormProjection)n).CreatedDate).ToArray());
            }

            // The asset criteria are matched against the assets as they are now rather than the
            // copy each form keeps of its asset, so the forms come back with the current copy.
            var formItems = searchCriteria.Items.Where(n => !IsAssetCriteria(n.PropertyName)).ToArray();
            var assetItems = searchCriteria.Items.Where(n => IsAssetCriteria(n.PropertyName)).ToArray();

            // All candidates are loaded without paging, because asset criteria can only be applied
            // after the current assets have been attached.
            var candidates = await Repository.Find(Tenant.Any, BuildSearchExpression(tenantId, branches, formItems), null, null, "Search");
            var assetIds = candidates.Where(n => n.Asset != null && !string.IsNullOrEmpty(n.Asset.Id)).Select(n => n.Asset.Id).Distinct().ToArray();
            // One query for the distinct asset ids. With no ids, no query is made.
            var assets = assetIds.Any() ? await UnitOfWork.GetRepository<Asset>().FindByIds(Tenant.Any, assetIds, "Search") : new Asset[0];

            foreach (var candidate in candidates.Where(n => n.Asset != null))
            {
                var asset = assets.FirstOrDefault(n => n.Id == candidate.Asset.Id);
                if (asset != null)
                    candidate.SetAsset(new FormAsset(asset));
            }

            // Compiled and run in memory against the refreshed asset copies. With no asset
            // criteria, every candidate passes.
            var assetFilter = assetItems.Any() ? BuildItemsExpression(assetItems).Compile() : (n => true);
            var results = candidates.Where(assetFilter).OrderByDescending(n => n.CompletedDate ?? ((IFormProjection)n).CreatedDate).AsEnumerable();

            if (searchCriteria.PageSize.HasValue)
                results = results.Skip(Math.Max((searchCriteria.PageNumber ?? 1) - 1, 0) * searchCriteria.PageSize.Value).Take(searchCriteria.PageSize.Value);

            return await ResolveDependencies(results.ToArray());
        }

        public async Task<IFormProjection[]> Project(string tenantId, ISearchCriteria<FormProjection> searchCriteria, bool recursive = false, bool searchAssetCurrentState = false)
        {
            await EnsureAccess(tenantId);

            // The expression combines the criteria with the tenant and asset-owner clauses, and
            // paging happens in the repository.
            var expression = await BuildProjectExpression(tenantId, searchCriteria, recursive);
            var forms = await Repository.Project(Tenant.Any, expression, searchCriteria.PageSize, searchCriteria.PageNumber, "Project");

            return forms.OrderByDescending(n => n.CompletedDate ?? ((IFormProjection)n).CreatedDate).ToArray();
        }

        public async Task<int> SearchCount(string tenantId, ISearchCriteria<FormProjection> searchCriteria, bool recursive = false, bool searchAssetCurrentState = false)
        {
            await EnsureAccess(tenantId);

            var expression = await BuildProjectExpression(tenantId, searchCriteria, recursive);

            // The count is the length of an unpaged projection of every match.
            return (await Repository.Project(Tenant.Any, expression, null, null, "SearchCount")).Length;
        }

        public async Task<IForm[]> Search(string tenantId, Expression<Func<Form, bool>> expression, bool recursive = false)
        {
            await EnsureAccess(tenantId);

            var branchIds = recursive
                ? (await _tenantDomainService.GetBranches(tenantId, true)).Select(x => ((DomainEntity)x).Id).Union(new[] { tenantId }).ToArray()
                : await _tenantDomainService.GetHierarchyBranchIds(tenantId);
            // The caller's expression runs without a tenant scope, and visibility is applied
            // afterwards in memory.
            var forms = await Repository.Find(Tenant.Any, expression, null, null, "Search");

            return await ResolveDependencies(forms.Where(n => IsVisible(n, branchIds, tenantId)).OrderByDescending(n => n.CompletedDate ?? ((IFormProjection)n).CreatedDate).ToArray());
        }

        public async Task<IFormProjection[]> Project(string tenantId, Expression<Func<FormProjection, bool>> expression, bool recursive = false)
        {
            await EnsureAccess(tenantId);

            var branchIds = recursive
                ? (await _tenantDomainService.GetBranches(tenantId, true)).Select(x => ((DomainEntity)x).Id).Union(new[] { tenantId }).ToArray()
                : await _tenantDomainService.GetHierarchyBranchIds(tenantId);
            var forms = await Repository.Project(Tenant.Any, expression, null, null, "Project");

            // The same rule as IsVisible, written out for projections because IsVisible takes a
            // Form.
            return forms.Where(n => branchIds.Contains(n.TenantId) || (n.Asset?.Owner != null && (n.Asset.Owner.Id == tenantId || branchIds.Contains(n.Asset.Owner.Id))))
                        .OrderByDescending(n => n.CompletedDate ?? ((IFormProjection)n).CreatedDate)
                        .ToArray();
        }

        public async Task<IForm[]> ChangeOrderAndCustPO(string tenantId, string[] formIds, string order, string custPO)
        {
            // GetByIds enforces access and leaves out invisible ids, so only visible forms are
            // changed.
            var forms = await GetByIds(tenantId, formIds);

            // The elements are Form instances, because ResolveDependencies returns a Form array,
            // so the cast holds.
            foreach (Form form in forms)
            {
                form.SetOrder(order).SetCustPO(custPO);
                await Repository.Update(form.TenantId, form.Id, form, "ChangeOrderAndCustPO");
            }

            return forms;
        }

        /// <summary>
        /// Gives every form of the workflow the workflow's order and customer PO.
        /// </summary>
        public async Task UpdateWorkflowForms(string tenantId, Workflow workflow)
        {
            if (workflow.Forms == null)
                return;

            foreach (var workflowForm in workflow.Forms)
            {
                // Looked up under the given tenant rather than Tenant.Any. Forms of the workflow
                // stored under another tenant are not found and are skipped.
                var form = await Repository.FindById(tenantId, workflowForm.Id, "UpdateWorkflowForms");

                if (form != null)
                {
                    form.SetOrder(workflow.Order).SetCustPO(workflow.CustPO);
                    await Repository.Update(form.TenantId, form.Id, form, "UpdateWorkflowForms");
                }
            }
        }

        /// <summary>
        /// Creates the form of the workflow's next node: the first node when the workflow has no
        /// form yet, otherwise the node the last form's outcome leads to. The in-progress form is
        /// returned when there is one. When no node follows, the workflow ends with the outcome of
        /// its last form and null is returned.
        /// </summary>
        public async Task<IForm> CreateWorkflowNextForm(string tenantId, string newWorkflowId, Asset asset = null)
        {
            var workflow = (Workflow)await _workflowDomainService.GetById(tenantId, newWorkflowId);
            var nodes = workflow.WorkflowTemplate?.WorkflowTemplateNodes ?? new WorkflowTemplateNode[0];
            var lastForm = workflow.Forms?.LastOrDefault();

            // While a form is still open, the workflow stays on it and nothing new is created.
            if (lastForm != null && lastForm.Status == FormStatus.InProgress)
                return await Repository.FindById(Tenant.Any, lastForm.Id, "CreateWorkflowNextForm");

            WorkflowTemplateNode nextNode;

            if (lastForm == null)
            {
                nextNode = nodes.FirstOrDefault();
            }
            else
            {
                var node = nodes.FirstOrDefault(n => n.Id == lastForm.WorkflowNodeId);
                // The last form's outcome picks the branch: Pass goes to the pass node, Fail to
                // the fail node, and any other status to the completed node. Example: a Fail on
                // node A whose fail node is C creates a form from C's template.
                var nextNodeId = node == null ? null
                    : lastForm.Status == FormStatus.Pass ? node.WorkflowPassNodeId
                    : lastForm.Status == FormStatus.Fail ? node.WorkflowFailNodeId
                    : node.WorfklowCompletedNodeId;

                // An empty next-node id, or one not among the template's nodes, ends the workflow.
                nextNode = string.IsNullOrEmpty(nextNodeId) ? null : nodes.FirstOrDefault(n => n.Id == nextNodeId);
            }

            if (nextNode == null)
            {
                if (lastForm != null)
                {
                    // The workflow takes the last form's status. A workflow whose template has no
                    // nodes and has no forms is left unchanged.
                    workflow.SetStatus(lastForm.Status);
                    await _workflowDomainService.Update(workflow.TenantId, workflow.Id, workflow);

                    if (!string.IsNullOrEmpty(workflow.ScheduleId))
                        await SetScheduleCompletion(workflow.Asset?.Id, workflow.ScheduleId, lastForm.PerformedDate, lastForm.Status);
                }

                return null;
            }

            // A passed-in asset saves the lookup; otherwise the asset is fetched through the
            // workflow's asset id.
            IAsset formAsset = asset ?? await _assetDomainService.GetById(tenantId, workflow.Asset.Id);

            var form = Form.CreateNew(workflow.TenantId, nextNode.FormTemplate, formAsset)
                            .SetWorkflowId(workflow.Id)
                            .SetStatus(FormStatus.InProgress)
                            .SetScheduleId(workflow.ScheduleId)
                            .SetCustPO(workflow.CustPO)
                            .SetOrder(workflow.Order)
                            .SetWorkflowNodeId(nextNode.Id);

            form = await _attributeDomainService.SetAttributesFields(form, formAsset?.Attributes);
            // The form is stored first and then added to the workflow, so the workflow's new entry
            // refers to a stored form.
            await Repository.Add(workflow.TenantId, form, "CreateWorkflowNextForm");

            workflow.AddForm(form);
            await _workflowDomainService.Update(workflow.TenantId, workflow.Id, workflow);

            return form;
        }

        /// <summary>
        /// A new form of the template, not stored: the form a mass action fills for many assets.
        /// </summary>
        public async Task<IForm> CreateFromTemplate(string tenantId, string templateId)
        {
            await EnsureAccess(tenantId);

            var formTemplate = await _formTemplateDomainService.GetById(Tenant.Any, templateId);

            if (formTemplate == null)
                throw new TESSALinkNotFoundException("Form template with id '" + templateId + "' was not found.");

            // Built without an asset and never stored; FillForms callers apply its values to each
            // asset's own form.
            return Form.CreateNew(tenantId, ToBasicFormTemplate(formTemplate), null);
        }

        /// <summary>
        /// Closes as Blackout each schedule that is due while it is in a blackout period: a
        /// Blackout form (or workflow) is recorded for it, and the schedule counts as done. With no
        /// assets given, all the tenant's assets are looked at.
        /// </summary>
        public async Task CreateBlackoutFormsWorkflows(string tenantId, IAsset[] assets = null)
        {
            var assetRepository = UnitOfWork.GetRepository<Asset>();
            var assetsToCheck = assets != null
                ? assets.Cast<Asset>().ToArray()
                : await assetRepository.Find(tenantId, n => n.Schedules != null, null, null, "CreateBlackoutFormsWorkflows");

            foreach (var asset in assetsToCheck.Where(n => n.Schedules != null))
            {
                var changed = false;

                // A schedule qualifies when it is in a blackout period, not Current and tied to a
                // template. Each qualifying schedule takes its own timestamp.
                foreach (var schedule in asset.Schedules.Where(n => n.IsOnBlackoutPeriod && n.DueStatus != DueStatus.Current && !string.IsNullOrEmpty(n.TemplateId)))
                {
                    var now = DateTime.UtcNow;

                    // Ids with this prefix are looked up as workflow templates, and all others as
                    // form templates. If the template is missing, the schedule is skipped and left
                    // as it was.
                    if (schedule.TemplateId.StartsWith("workflowTemplate"))
                    {
                        var workflowTemplate = await _workflowTemplateDomainService.GetById(Tenant.Any, schedule.TemplateId);
                        if (workflowTemplate == null)
                            continue;

                        // The workflow is stored with Blackout status and gets no forms.
                        var workflow = Workflow.CreateNew(asset.TenantId, workflowTemplate, asset)
                                                .SetScheduleId(schedule.Id)
                                                .SetStatus(WorkflowStatus.Blackout);
                        await UnitOfWork.GetRepository<Workflow>().Add(asset.TenantId, workflow, "CreateBlackoutFormsWorkflows");
                    }
                    else
                    {
                        var formTemplate = await _formTemplateDomainService.GetById(Tenant.Any, schedule.TemplateId);
                        if (formTemplate == null)
                            continue;

                        var form = Form.CreateNew(asset.TenantId, ToBasicFormTemplate(formTemplate), asset)
                                        .SetScheduleId(schedule.Id)
                                        .SetStatus(FormStatus.Blackout)
                                        .SetCompletedDate(now)
                                        .SetPerformedBy(_currentUser?.Name);
                        await Repository.Add(asset.TenantId, form, "CreateBlackoutFormsWorkflows");
                    }

                    // The schedule counts as done now with a Blackout outcome, and this happens
                    // whether a form or a workflow was recorded.
                    schedule.LastCompletedDate = now;
                    schedule.LastCompletionStatus = FormStatus.Blackout;
                    changed = true;
                }

                // One update per asset covers all of its changed schedules.
                if (changed)
                    await assetRepository.Update(asset.TenantId, asset.Id, asset, "CreateBlackoutFormsWorkflows");
            }
        }

        public async Task<Form> SetAttributesFields(string tenantId, Form form, IAsset asset)
        {
            return await _attributeDomainService.SetAttributesFields(form, asset?.Attributes);
        }

        /// <summary>
        /// Marks the assets scrapped, as a failed form with "change asset status" asks.
        /// </summary>
        public async Task ScrapAssets(string tenantId, IAsset[] assets)
        {
            var assetRepository = UnitOfWork.GetRepository<Asset>();

            // Distinct ids mean an asset listed twice is scrapped once. Each asset is re-read, and
            // assets no longer stored are skipped.
            foreach (var assetId in assets.Select(n => n.Id).Distinct())
            {
                var asset = await assetRepository.FindById(Tenant.Any, assetId, "ScrapAssets");
                if (asset == null)
                    continue;

                // Adds a status history entry, sets the current status and clears any custom
                // status, all in a single update.
                asset.SetStatus(new AssetStatus
                {
                    Date = DateTime.UtcNow,
                    Status = AssetStatusType.Scrapped,
                    UpdatedBy = _currentUser?.Name
                });
                asset.CurrentStatus = AssetStatusType.Scrapped;
                asset.CustomStatusId = string.Empty;
                await assetRepository.Update(asset.TenantId, asset.Id, asset, "ScrapAssets");
            }
        }

        /// <summary>
        /// Closes the in-progress form of the template on each asset with the given status, its
        /// unanswered pass/fail fields taking the value of that status.
        /// </summary>
        public async Task FillForms(string tenantId, FormStatus formStatus, string formTemplateId, string[] assetIds, bool changeAssetStatus = false)
        {
            // Checked before any asset is touched, so InProgress is rejected here, unlike the
            // filled-form overloads.
            EnsureClosingStatus(formStatus);

            foreach (var assetId in assetIds)
            {
                // A null schedule id means only an unscheduled, stand-alone in-progress form is
                // reused; otherwise a new one is created.
                var form = (Form)await GetOrCreateInProgress(tenantId, assetId, formTemplateId, null);

                form.FillIncompeteFields(formStatus).SetStatus(formStatus);
                // ChangeStatus reloads the stored form and copies this object's values onto it.
                // Assets are processed in order, and a failure stops the rest.
                await ChangeStatus(tenantId, form.Id, form, changeAssetStatus);
            }
        }

        /// <summary>
        /// Fills, on each asset, the current form of a new (or the in-progress) workflow of the
        /// template with the values of the filled form.
        /// </summary>
        public async Task FillNewWorkflowForms(string tenantId, FormStatus formStatus, string[] assetIds, IForm filledForm, string workflowtemplateId,
            bool changeAssetStatus = false, AssetSchedule assetSchedule = null)
        {
            foreach (var assetId in assetIds)
            {
                // The workflow is linked to the asset's matching schedule, if any, before it is
                // fetched or created.
                var scheduleId = await FindScheduleId(assetId, assetSchedule);
                var workflow = await _workflowDomainService.GetOrCreateInProgress(tenantId, assetId, workflowtemplateId, scheduleId);

                await FillWorkflowForm(tenantId, formStatus, workflow, filledForm, changeAssetStatus);
            }
        }

        /// <summary>
        /// Each asset gets its own filled form: assetIds[i] takes filledForms[i].
        /// </summary>
        public async Task FillForms(string tenantId, FormStatus formStatus, string[] assetIds, IForm[] filledForms, bool changeAssetStatus = false)
        {
            // Pairing is by index, so both arrays must have the same length. No schedule is
            // matched in this overload.
            if (filledForms == null || filledForms.Length != assetIds.Length)
                throw new TESSALinkException("Each asset needs its own filled form.");

            for (int i = 0; i < assetIds.Length; i++)
            {
                await FillAssetForm(tenantId, formStatus, assetIds[i], filledForms[i], changeAssetStatus, null);
            }
        }

        /// <summary>
        /// The PDF attachments of the given forms, merged into one PDF (empty when there are none).
        /// </summary>
        public async Task<byte[]> ExportPDFAttachments(string[] formIds)
        {
            var forms = await Repository.FindByIds<string>(Tenant.Any, formIds, "ExportPDFAttachments");
            // Visibility here is judged for the current user's tenant, since no tenant id is
            // passed in.
            var branchIds = await _tenantDomainService.GetHierarchyBranchIds(_currentUser.TenantId);
            var files = new List<byte[]>();

            // Forms follow the order of formIds, so a duplicate id merges its PDFs twice. Missing
            // and invisible forms are skipped.
            foreach (var form in formIds.Select(id => forms.FirstOrDefault(n => n.Id == id)).Where(n => n != null && IsVisible(n, branchIds, _currentUser.TenantId)))
            {
                foreach (var attachment in (form.Attachments ?? new Attachment[0]).Where(n => IsPdf(n)))
                {
                    // Files are read under the form's tenant. Empty content is skipped rather than
                    // failing the merge.
                    var content = await _fileDomainService.GetFileBase64(form.TenantId, attachment.InternalName);
                    if (!string.IsNullOrEmpty(content))
                        files.Add(Convert.FromBase64String(content));
                }
            }

            if (!files.Any())
                return new byte[0];

            using (var ms = new MemoryStream())
            {
                using (var doc = new PdfDocument(new PdfWriter(ms)))
                {
                    foreach (var file in files)
                    {
                        using (var msTemp = new MemoryStream(file))
                        using (var reader = new PdfReader(msTemp))
                        {
                            var pdfDoc = new PdfDocument(reader);
                            // All pages of each source are appended to the merged document in
                            // order.
                            pdfDoc.CopyPagesTo(1, pdfDoc.GetNumberOfPages(), doc);
                        }
                    }
                    // Close writes the PDF into ms. MemoryStream.ToArray works even after the
                    // stream is closed, so the bytes can be read afterwards.
                    doc.Close();
                }

                return ms.ToArray();
            }
        }

        public async Task<IForm[]> GetByAssetAndFormTemplateIds(string tenantId, string[] assetIds, string formTemplateId)
        {
            // Visible forms of these assets built from this template, newest first and without
            // their form type set.
            return await FindByAssets(tenantId, assetIds, n => n.FormTemplateId == formTemplateId);
        }

        /// <summary>
        /// One filled form applied to every asset: each asset's in-progress form of the template
        /// (of the asset's matching schedule) takes its values and status. In Progress saves the
        /// values and leaves the forms open.
        /// </summary>
        public async Task FillForms(string tenantId, FormStatus formStatus, string[] assetIds, IForm filledForm, bool changeAssetStatus = false, AssetSchedule assetSchedule = null)
        {
            foreach (var assetId in assetIds)
            {
                // Each asset gets its own in-progress form, so the same filled values are copied
                // onto many forms.
                await FillAssetForm(tenantId, formStatus, assetId, filledForm, changeAssetStatus, assetSchedule);
            }
        }

        /// <summary>
        /// Fills the current form of each of the given workflows with the values of the filled form.
        /// </summary>
        public async Task FillWorkflowForms(string tenantId, FormStatus formStatus, string[] workflowIds, IForm filledForm, bool changeAssetStatus = false)
        {
            foreach (var workflowId in workflowIds)
            {
                // Each workflow is fetched through the workflow service, and its current form is
                // filled.
                var workflow = await _workflowDomainService.GetById(tenantId, workflowId);
                await FillWorkflowForm(tenantId, formStatus, workflow, filledForm, changeAssetStatus);
            }
        }

        #region Private Methods

        private async Task EnsureAccess(string tenantId)
        {
            // Every guarded method calls this first, so a tenant off the caller's hierarchy fails
            // before any data is read.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        private static void EnsureClosingStatus(FormStatus formStatus)
        {
            // The same closing set that ChangeStatus checks.
            if (formStatus != FormStatus.Completed && formStatus != FormStatus.Pass && formStatus != FormStatus.Fail)
                throw new TESSALinkException("Invalid form status");
        }

        private static bool IsVisible(Form form, string[] branchIds, string tenantId)
        {
            // Example: a form held by a tenant outside the hierarchy is still visible when its
            // asset is owned by the caller's tenant or by one of its branches.
            return branchIds.Contains(form.TenantId)
                || (form.Asset?.Owner != null && (form.Asset.Owner.Id == tenantId || branchIds.Contains(form.Asset.Owner.Id)));
        }

        private static bool IsAssetCriteria(string propertyName)
        {
            // Case-insensitive, so "Asset.Owner.Id" counts as an asset criterion; a null name does
            // not.
            return propertyName != null && propertyName.StartsWith("asset.", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsPdf(Attachment attachment)
        {
            // Either name can mark the file as a PDF. Example: Name "report" with InternalName
            // "x.pdf" counts, and an empty InternalName never counts.
            return attachment != null && !string.IsNullOrEmpty(attachment.InternalName)
                && ((attachment.Name ?? attachment.InternalName).EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)
                    || attachment.InternalName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Outside code gets a BasicFormTemplate by deserialisation: the template is read back in
        /// its shape (same JSON names).
        /// </summary>
        private static BasicFormTemplate ToBasicFormTemplate(IFormTemplate formTemplate)
        {
            // Round-trips through JSON, so the result is a separate object. Properties are matched
            // by JSON name, and any without a match keep their defaults.
            var settings = new JsonSerializerSettings { ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor };
            return JsonConvert.DeserializeObject<BasicFormTemplate>(JsonConvert.SerializeObject(formTemplate), settings);
        }

        private static TaskFeedForm[] BuildFeed(IEnumerable<DateTime?> dates, FormStatus? status)
        {
            // Null dates are dropped, and dates are grouped by the first of their month, oldest
            // first. Example: two dates in one month and one in the next give counts 2 then 1.
            // Labels use the current culture's month abbreviation.
            return dates
                .Where(n => n.HasValue)
                .GroupBy(n => new DateTime(n.Value.Year, n.Value.Month, 1))
                .OrderBy(n => n.Key)
                .Select(n => new TaskFeedForm() { Count = n.Count(), Date = n.Key.ToString("MMM yyyy"), Status = status })
                .ToArray();
        }

        private async Task<Form[]> FindByAssets(string tenantId, string[] assetIds, Func<Form, bool> filter)
        {
            await EnsureAccess(tenantId);

            // The query matches on asset ids across all tenants; visibility, the caller's filter
            // and the newest-first order are applied in memory.
            var forms = await Repository.Find(Tenant.Any, n => n.Asset != null && assetIds.Contains(n.Asset.Id), null, null, "FindByAssets");
            var branchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            return forms.Where(n => IsVisible(n, branchIds, tenantId))
                        .Where(filter)
                        .OrderByDescending(n => n.CompletedDate ?? ((IFormProjection)n).CreatedDate)
                        .ToArray();
        }

        private Expression<Func<Form, bool>> BuildSearchExpression(string tenantId, string[] branches, IEnumerable<SearchCriteriaItem<Form>> items)
        {
            var tenantSearch = SearchCriteriaItem<Form>.CreateNew("tenantId", SearchCriteriaOperation.In, branches);
            // The owner clause compares with the tenant itself only, so forms on assets owned by a
            // branch are not matched here.
            var assetOwnerTenantSearch = SearchCriteriaItem<Form>.CreateNew("asset.owner.id", SearchCriteriaOperation.Equal, tenantId, null, SearchCriteriaCondition.Or);

            var builder = new SearchCriteriaExpressionBuilder<Form>();

            foreach (var item in items)
                builder.AddSearchCriteriaItem(item);

            // The criteria go first: the builder folds from the last item, so the owner clause
            // pairs with the tenant clause alone, giving criteria AND (tenant OR owner).
            return builder
                .AddSearchCriteriaItem(tenantSearch)
                .AddSearchCriteriaItem(assetOwnerTenantSearch)
                .Build();
        }

        private static Expression<Func<Form, bool>> BuildItemsExpression(IEnumerable<SearchCriteriaItem<Form>> items)
        {
            // Criteria only, with no tenant clauses; used for the in-memory asset filter after the
            // tenant scope is already applied.
            var builder = new SearchCriteriaExpressionBuilder<Form>();

            foreach (var item in items)
                builder.AddSearchCriteriaItem(item);

            return builder.Build();
        }

        private async Task<Expression<Func<FormProjection, bool>>> BuildProjectExpression(string tenantId, ISearchCriteria<FormProjection> searchCriteria, bool recursive)
        {
            // Same shape as BuildSearchExpression: the caller's criteria AND (tenant in branches
            // OR asset owned by the tenant).
            var branches = (await _tenantDomainService.GetBranches(tenantId, recursive)).Select(x => ((DomainEntity)x).Id).Union(new[] { tenantId }).ToArray();
            var tenantSearch = SearchCriteriaItem<FormProjection>.CreateNew("tenantId", SearchCriteriaOperation.In, branches);
            var assetOwnerTenantSearch = SearchCriteriaItem<FormProjection>.CreateNew("asset.owner.id", SearchCriteriaOperation.Equal, tenantId, null, SearchCriteriaCondition.Or);

            return new SearchCriteriaExpressionBuilder<FormProjection>()
                .AddSearchCriteria(searchCriteria)
                .AddSearchCriteriaItem(tenantSearch)
                .AddSearchCriteriaItem(assetOwnerTenantSearch)
                .Build();
        }

        /// <summary>
        /// Sets the form types' names on the forms.
        /// </summary>
        private async Task<Form[]> ResolveDependencies(params Form[] forms)
        {
            // One query covers all distinct form type ids. Forms whose type is not found keep
            // their current value.
            var formTypeIds = forms.Where(n => !string.IsNullOrEmpty(n.FormTypeId)).Select(n => n.FormTypeId).Distinct().ToArray();

            // With no type ids, the same array comes back without a query; params lets single
            // forms be passed directly.
            if (!formTypeIds.Any())
                return forms;

            var formTypes = await UnitOfWork.GetRepository<FormType>().FindByIds(Tenant.Any, formTypeIds, "ResolveDependencies");

            foreach (var form in forms)
            {
                var formType = formTypes.FirstOrDefault(n => n.Id == form.FormTypeId);
                if (formType != null)
                    form.SetFormType(formType);
            }

            return forms;
        }

        /// <summary>
        /// Takes the filled-in values of a form: sections, attachments, diagram, name, title, order
        /// and customer PO.
        /// </summary>
        private static Form CopyValues(Form target, IForm source)
        {
            // A null collection, a null diagram or an empty name on the source keeps the stored
            // value, so a partial source does not clear them.
            if (source.FormSections != null)
                target.SetSectionList(source.FormSections);

            if (source.Attachments != null)
                target.SetAttachments(source.Attachments);

            if (source.Diagram != null)
                target.SetFormDiagram(source.Diagram);

            if (!string.IsNullOrEmpty(source.Name))
                target.SetName(source.Name);

            return target
                .SetReportTitle(source.ReportTitle ?? target.ReportTitle)
                .SetOrder(source.Order)
                .SetCustPO(source.CustPO);
        }

        private async Task<string> FindScheduleId(string assetId, AssetSchedule assetSchedule)
        {
            if (assetSchedule == null)
                return null;

            var asset = await UnitOfWork.GetRepository<Asset>().FindById(Tenant.Any, assetId, "FindScheduleId");
            var schedules = asset?.Schedules ?? new AssetSchedule[0];

            // Tries the schedule's id first, then the first schedule of the same template on this
            // asset. Example: a schedule from another asset with template T maps to this asset's
            // schedule with template T. Returns null when there is no match or no asset.
            return (schedules.FirstOrDefault(n => n.Id == assetSchedule.Id)
                    ?? schedules.FirstOrDefault(n => n.TemplateId == assetSchedule.TemplateId))?.Id;
        }

        private async Task FillAssetForm(string tenantId, FormStatus formStatus, string assetId, IForm filledForm, bool changeAssetStatus, AssetSchedule assetSchedule)
        {
            var scheduleId = await FindScheduleId(assetId, assetSchedule);
            // The template comes from the filled form, so it must carry a FormTemplateId.
            var form = (Form)await GetOrCreateInProgress(tenantId, assetId, filledForm.FormTemplateId, scheduleId);

            await FillForm(tenantId, formStatus, form, filledForm, changeAssetStatus);
        }

        private async Task FillWorkflowForm(string tenantId, FormStatus formStatus, IWorkflow workflow, IForm filledForm, bool changeAssetStatus)
        {
            // The last in-progress entry is the current form. Without one, the workflow is moved
            // on, and CreateWorkflowNextForm returns null when the workflow has ended.
            var currentForm = workflow.Forms?.LastOrDefault(n => n.Status == FormStatus.InProgress);
            var form = currentForm != null
                ? await Repository.FindById(Tenant.Any, currentForm.Id, "FillWorkflowForm")
                : (Form)await CreateWorkflowNextForm(tenantId, workflow.Id);

            if (form == null)
                throw new TESSALinkException("The workflow " + workflow.Name + " has no form to fill.");

            await FillForm(tenantId, formStatus, form, filledForm, changeAssetStatus);
        }

        private async Task FillForm(string tenantId, FormStatus formStatus, Form form, IForm filledForm, bool changeAssetStatus)
        {
            CopyValues(form, filledForm);
            // Performer and completion date come from the filled form. When either is null,
            // ChangeStatus fills it in on closing.
            form.SetPerformedBy(filledForm.PerformedBy).SetCompletedDate(filledForm.CompletedDate);

            // InProgress saves values through Update and leaves the form open; any other status
            // closes it through ChangeStatus.
            if (formStatus == FormStatus.InProgress)
            {
                await Update(tenantId, form.Id, form);
                return;
            }

            form.FillIncompeteFields(formStatus).SetStatus(formStatus);
            await ChangeStatus(tenantId, form.Id, form, changeAssetStatus);
        }

        /// <summary>
        /// Writes the form's outcome onto its entry in the workflow.
        /// </summary>
        private async Task UpdateWorkflowFormEntry(Form form)
        {
            var workflowRepository = UnitOfWork.GetRepository<Workflow>();
            // A missing workflow or entry leaves nothing to update, and the method returns without
            // error.
            var workflow = await workflowRepository.FindById(Tenant.Any, form.WorkflowId, "ChangeStatus");
            var entry = workflow?.Forms?.FirstOrDefault(n => n.Id == form.Id);

            if (entry == null)
                return;

            // The entry keeps a copy of the outcome, and CreateWorkflowNextForm reads that copy
            // when choosing the next node.
            entry.Status = form.Status;
            entry.PerformedBy = form.PerformedBy;
            entry.PerformedDate = form.CompletedDate;
            entry.Name = form.Name;

            await workflowRepository.Update(workflow.TenantId, workflow.Id, workflow, "ChangeStatus");
        }

        private async Task SetScheduleCompletion(string assetId, string scheduleId, DateTime? completedDate, FormStatus status)
        {
            if (string.IsNullOrEmpty(assetId))
                return;

            var assetRepository = UnitOfWork.GetRepository<Asset>();
            var asset = await assetRepository.FindById(Tenant.Any, assetId, "SetScheduleCompletion");
            var schedule = asset?.Schedules?.FirstOrDefault(n => n.Id == scheduleId);

            if (schedule == null)
                return;

            // A null date becomes now in UTC. The asset's overall last completion status is
            // updated along with the schedule.
            schedule.LastCompletedDate = completedDate ?? DateTime.UtcNow;
            schedule.LastCompletionStatus = status;
            asset.SetLastCompletionStatus(status);
            await assetRepository.Update(asset.TenantId, asset.Id, asset, "SetScheduleCompletion");
        }

        #endregion
    }
}
