/*
 * Manages pallets for each tenant and, when a pallet is completed, pushes its item data into
 * assets and inspection workflow forms. CreateNew and a completed-status Update both upsert one
 * asset per pallet item, matched by serial number, and write the asset id back onto the item. A
 * completed update then runs CreateWorkflowForms, which picks a workflow for each item by
 * inspection level and fills its forms in order: visual, wall thickness, assemble/disassemble,
 * then magnetic particle. Each form after the first runs only when the previous one completed and
 * the level allows it. Reads pass through the repository with a work-order-number sort and then
 * ResolveDependencies.
 */
#region

using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Sorting;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Pallets;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.WorkOrders;
using PribeVio.TESSALink.Model.Workflows;
using Microsoft.Extensions.Options;

#endregion

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    ///     Business logic specific to the management of Pallet.
    /// </summary>
    public class PalletDomainService : DomainService<Pallet>, IPalletDomainService
    {
        /// <summary>
        /// Read once from the options at construction; supplies the workflow id for each inspection
        /// level and the tag put on newly created assets.
        /// </summary>
        private readonly TESSALinkApplicationOptions _applicationOptions;
        /// <summary>
        /// Used by UpsertPalletAssets to find assets by serial number and to create or update them.
        /// </summary>
        private readonly IAssetDomainService _assetDomainService;
        /// <summary>
        /// Its Name is stamped on every filled form as the performer and, on the visual form, as
        /// the inspector.
        /// </summary>
        private readonly ICurrentUser _currentUser;
        private readonly IFormDomainService _formDomainService;
        private readonly IWorkflowDomainService _workflowDomainService;
        private readonly IWorkOrderDomainService _workOrderDomainService;

        /// <summary>
        ///     Domain Service Constructor
        /// </summary>
        /// <param name="applicationContext"></param>
        /// <param name="applicationMode"></param>
        /// <param name="currentUser"></param>
        /// <param name="domainServiceProxy"></param>
        /// <param name="applicationOptions"></param>
        public PalletDomainService(IApplicationContext applicationContext,
            IApplicationMode applicationMode, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy,
            IOptions<TESSALinkApplicationOptions> applicationOptions)
            : base(applicationContext)
        {
            // The options snapshot is taken here, so option values that change later are not seen
            // by this instance.
            this._applicationOptions = applicationOptions.Value;
            this._currentUser = currentUser;
            // Each collaborating service is obtained through the proxy for the current application
            // mode, not injected directly.
            this._assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(applicationMode.Mode);
            this._formDomainService =
                domainServiceProxy.GetServiceProxy<IFormDomainService>(applicationMode.Mode);
            this._workOrderDomainService =
                domainServiceProxy.GetServiceProxy<IWorkOrderDomainService>(applicationMode.Mode);
            this._workflowDomainService =
                domainServiceProxy.GetServiceProxy<IWorkflowDomainService>(applicationMode.Mode);
        }

        /// <summary>
        ///     Create a new Pallet.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="pallet"></param>
        /// <returns></returns>
        public async Task<IPallet> CreateNew(string tenantId, IPallet pallet)
        {
            // Check for duplicate pallets.
            var allPallets = await Repository.Find(tenantId,
                x => pallet.WorkOrderNumber == x.WorkOrderNumber && pallet.Number == x.Number &&
                     pallet.User.Id == x.User.Id, null, null, "CreateNew");
            // A pallet counts as a duplicate when work order number, pallet number and user id all
            // match an existing one; the message shows the Code of the first match.
            if (allPallets.Any()) throw new TESSALinkException("Pallet " + allPallets.First().Code + " already exists.");

            // The work order supplies the customer and location given to any asset that
            // UpsertPalletAssets creates.
            var workOrder = await _workOrderDomainService.GetById(tenantId, pallet.WorkOrderId);
            // The stored pallet is built before the asset upsert runs; UpsertPalletAssets writes
            // asset ids onto the items of the incoming pallet.
            var newPallet = Pallet.CreateNew(tenantId, pallet);

            // Attempt to create or update the assets for pallet items.
            await UpsertPalletAssets(tenantId, workOrder, pallet);

            // The pallet is added only after every item's asset has been created or updated, so a
            // failing asset call leaves no pallet behind.
            var result = await Repository.Add(tenantId, newPallet, "CreateNew");
            // ResolveDependencies returns an array, so the single added pallet is taken back out
            // of it.
            return (await ResolveDependencies(result)).FirstOrDefault();
        }

        /// <summary>
        ///     Get all Pallets.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task<IPallet[]> GetAll(string tenantId)
        {
            // This Find overload takes no tenant argument, so tenant scoping rests entirely on the
            // TenantId filter in the expression.
            var result = await Repository.Find(n => n.TenantId == tenantId, GetSortCriteria(), null, null,
                "GetAll");
            // The repository result is cast straight to an interface array before it is passed on.
            var projections = (IPallet[])result;
            return await ResolveDependencies(projections);
        }

        /// <summary>
        ///     Get Pallets by Id.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<IPallet> GetById(string tenantId, string id)
        {
            // ResolveDependencies takes params, so the single found pallet becomes a one-element
            // array and First takes it back out.
            var result = await Repository.FindById(tenantId, id, "GetById");
            return (await ResolveDependencies(result)).First();
        }

        public async Task<IPallet[]> GetByUser(string tenantId, string email)
        {
            // Matches the pallet's user Name against the given email, not the user Id used by the
            // duplicate checks.
            var result = await Repository.Find(tenantId, n => n.User.Name == email, GetSortCriteria(), null, null,
                "GetByUser");
            var projections = (IPallet[])result;
            return await ResolveDependencies(projections);
        }

        public async Task<IPallet[]> GetByWorkOrder(string tenantId, string workOrderId)
        {
            // Returns every pallet of one work order, in the same work-order-number sort order as
            // the other list reads.
            var result = await Repository.Find(tenantId, n => n.WorkOrderId == workOrderId, GetSortCriteria(), null,
                null, "GetByWorkOrder");
            var projections = (IPallet[])result;
            return await ResolveDependencies(projections);
        }

        /// <summary>
        ///     Remove an existing Pallet by Id.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task RemoveById(string tenantId, string id)
        {
            // Find the pallet.
            var item = await GetById(tenantId, id);
            // The lookup runs before removal so that a missing id throws a not-found exception
            // instead of reaching Remove.
            if (item == null) throw new TESSALinkNotFoundException("Work Order " + id + " was not found.");

            // Remove the Pallet.
            await Repository.Remove(tenantId, id, "RemoveById");
        }

        /// <summary>
        ///     Search Pallets.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="searchCriteria"></param>
        /// <returns></returns>
        public async Task<IPallet[]> Search(string tenantId, ISearchCriteria<Pallet> searchCriteria)
        {
            // Turns the search criteria into a filter expression, which is then combined with the
            // tenant, the default sort and paging.
            var expression = new SearchCriteriaExpressionBuilder<Pallet>()
                .AddSearchCriteria(searchCriteria)
                .Build();
            // PageSize and PageNumber come from the criteria themselves, so paging is set by the
            // caller.
            var result = await Repository.Find(tenantId, expression, GetSortCriteria(), searchCriteria.PageSize,
                searchCriteria.PageNumber, "Search");
            var projections = (IPallet[])result;


            return await ResolveDependencies(projections);
        }

        /// <summary>
        ///     Update an existing Pallet.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="id"></param>
        /// <param name="pallet"></param>
        /// <returns></returns>
        public async Task<IPallet> Update(string tenantId, string id, IPallet pallet)
        {
            // Check for duplicate Pallet by work order number, number and user.
            if (await Repository.CheckForDuplicates(tenantId, id, x =>
                    pallet.WorkOrderNumber == x.WorkOrderNumber && pallet.Number == x.Number && pallet.User.Id == x.User.Id, "Update"))
                throw new TESSALinkException("Pallet " + pallet.WorkOrderNumber + " already exists.");

            // Find the pallet.
            var existingPallet = await Repository.FindById(tenantId, id, "Update");
            // The duplicate check runs before this existence check, so a conflicting update throws
            // a duplicate error even when the id itself is missing.
            if (existingPallet == null) throw new TESSALinkNotFoundException("Pallet " + id + " was not found.");
            // Assets and workflow forms are handled only when the incoming status is Completed;
            // any other status just merges and saves the pallet.
            if(pallet.Status == PalletStatusType.Completed)
            {
                // The work order is cast to its concrete type because FillWallThicknessForm and
                // SetStartedOn need WorkOrder members.
                var workOrder = (WorkOrder)await _workOrderDomainService.GetById(tenantId, pallet.WorkOrderId);

                // Create or update the assets associated with pallet items.
                await UpsertPalletAssets(tenantId, workOrder, pallet);

                // Create additional frac log forms with the values from the pallet.
                await CreateWorkflowForms(tenantId, pallet, workOrder);
                
                // Only the first completed pallet of a work order stamps its start time; later
                // completions find StartedOn already set and skip the update.
                if(workOrder.StartedOn == null)
                {
                    workOrder.SetStartedOn(DateTime.UtcNow);
                    await _workOrderDomainService.Update(workOrder.TenantId, workOrder.Id, workOrder);
                }
            }
            // Update the Pallet.
            existingPallet = existingPallet.Update(pallet);
            // Assets and forms are written before the pallet itself, so the asset ids are already
            // on the incoming items when they are merged into existingPallet.
            await Repository.Update(tenantId, id, existingPallet, "Update");
            return (await ResolveDependencies(existingPallet)).First();
        }

        /// <summary>
        /// Needs each item's AssetId already set, because the workflow is fetched or created per
        /// asset; Update calls UpsertPalletAssets first for this reason.
        /// </summary>
        private async Task CreateWorkflowForms(string tenantId, IPallet pallet, IWorkOrder workOrder)
        {
            foreach (var item in pallet.Items)
            {
                // Level falls back from item to pallet to work order; for example, item null,
                // pallet 3 and work order 1 gives 3. The result is written back onto the item.
                item.Level = item.Level ?? pallet.Level ?? workOrder.Level;

                // Levels 1 to 3 map to their own workflow option; any other value, including null,
                // uses the level 2 workflow.
                var workflowId = item.Level switch
                {
                    1 => _applicationOptions.FracLogWorkflowLevel1,
                    2 => _applicationOptions.FracLogWorkflowLevel2,
                    3 => _applicationOptions.FracLogWorkflowLevel3,
                    _ => _applicationOptions.FracLogWorkflowLevel2
                };
                // The first form of this workflow is always filled as the visual inspection.
                var workflow =
                    await _workflowDomainService.GetOrCreateInProgress(tenantId, item.AssetId, workflowId, string.Empty);
                await FillVisualInspectionForm(tenantId, item, workflow.Forms.First().Id, workOrder);
                // The workflow is read again after each fill so that the next Forms length check
                // and form id come from the stored workflow rather than the earlier copy.
                workflow = await _workflowDomainService.GetById(tenantId, ((Workflow)workflow).Id);

                // Wall thickness, the second form, is filled only after a completed visual
                // inspection, and only if the workflow has a second form.
                if (item.VisualInspectionForm.Status == FormStatus.Completed && workflow.Forms.Length > 1)
                    await FillWallThicknessForm(tenantId, item, workOrder as WorkOrder, workflow.Forms[1].Id);

                workflow = await _workflowDomainService.GetById(tenantId, ((Workflow)workflow).Id);
                // Assemble/disassemble needs level 2 or higher plus a completed wall thickness
                // form. A null level compares false here, so that item stops after wall thickness.
                if (item.Level >= 2 && item.WallThicknessForm.Status == FormStatus.Completed &&
                    workflow.Forms.Length > 2)
                    await FillAssembleDisassembleForm(tenantId, item, workflow.Forms[2].Id, workOrder);

                workflow = await _workflowDomainService.GetById(tenantId, ((Workflow)workflow).Id);
                // Magnetic particle inspection needs level 3 plus a completed assemble/disassemble
                // form, so each item reaches it only through the whole chain.
                if (item.Level >= 3 && item.AssembleDisassembleForm.Status == FormStatus.Completed &&
                    workflow.Forms.Length > 3)
                    await FillMagneticParticleForm(tenantId, item, workflow.Forms[3].Id, workOrder);
            }
        }

        /// <summary>
        ///     Fill Assemble Disassemble Form.
        /// </summary>
        private async Task FillAssembleDisassembleForm(string tenantId, PalletItem item, string formId,
            IWorkOrder workOrder)
        {
            // The form is loaded fresh, filled in memory, and saved only once through ChangeStatus
            // at the end.
            var form = (Form)await _formDomainService.GetById(tenantId, formId);

            // Attach the pallet item picture.
            if (!string.IsNullOrEmpty(item.AssembleDisassembleForm.Picture?.InternalName))
                form.SetAttachments(new[] { item.AssembleDisassembleForm.Picture });

            // Fields are looked up by name; a field missing from the form template is skipped
            // silently, not treated as an error.
            var commentsField = form.GetFieldByName("Comments");
            if (commentsField != null) commentsField.Value = item.AssembleDisassembleForm.Comments;

            // Kits, seals and retaining rings each fill a value field and a quantity field in the
            // Inspection section.
            var kitsField = form.GetFieldBySectionNameAndFieldName("Inspection", "Kits");
            if (kitsField != null) kitsField.Value = item.AssembleDisassembleForm.Kits.Value;
            var kitQuantityField = form.GetFieldBySectionNameAndFieldName("Inspection", "Kit Quantity");
            if (kitQuantityField != null) kitQuantityField.Value = item.AssembleDisassembleForm.Kits.Quantity;

            var sealsField = form.GetFieldBySectionNameAndFieldName("Inspection", "Seals");
            if (sealsField != null) sealsField.Value = item.AssembleDisassembleForm.Seals.Value;
            var sealQuantityField = form.GetFieldBySectionNameAndFieldName("Inspection", "Seal Quantity");
            if (sealQuantityField != null) sealQuantityField.Value = item.AssembleDisassembleForm.Seals.Quantity;

            var ringsField = form.GetFieldBySectionNameAndFieldName("Inspection", "Retaining Rings");
            if (ringsField != null) ringsField.Value = item.AssembleDisassembleForm.Rings.Value;
            var ringQuantityField = form.GetFieldBySectionNameAndFieldName("Inspection", "Retaining Ring Quantity");
            if (ringQuantityField != null) ringQuantityField.Value = item.AssembleDisassembleForm.Rings.Quantity;

            // Order number, status, performer and completion time are set the same way by all four
            // fill methods before saving.
            form.SetOrder(workOrder.Number);
            // Reading Status.Value requires this item form's status to be set.
            form.SetStatus(item.AssembleDisassembleForm.Status.Value);
            form.SetPerformedBy(_currentUser.Name);
            form.SetCompletedDate(DateTime.UtcNow);
            // The last argument is true only when the form's status is Fail.
            await _formDomainService.ChangeStatus(tenantId, form.Id, form,
                form.Status == FormStatus.Fail);
        }

        /// <summary>
        ///     Fill Magnetic Particle Form.
        /// </summary>
        private async Task FillMagneticParticleForm(string tenantId, PalletItem item, string formId,
            IWorkOrder workOrder)
        {
            var form = (Form)await _formDomainService.GetById(tenantId, formId);

            // Attach the pallet item picture.
            if (!string.IsNullOrEmpty(item.MagneticParticleForm.Picture?.InternalName))
                form.SetAttachments(new[] { item.MagneticParticleForm.Picture });

            var commentsField = form.GetFieldByName("Comments");
            if (commentsField != null) commentsField.Value = item.MagneticParticleForm.Comments;

            // These three calibration dates are copied from the item into the MPI section
            // unchanged.
            var annualGaugeCALDateField = form.GetFieldBySectionNameAndFieldName("MPI", "Annual Gauge CAL Date");
            if (annualGaugeCALDateField != null)
                annualGaugeCALDateField.Value = item.MagneticParticleForm.AnnualGaugeCALDate;

            var blackLightCalDateField = form.GetFieldBySectionNameAndFieldName("MPI", "Black Light Cal Date");
            if (blackLightCalDateField != null) blackLightCalDateField.Value = item.MagneticParticleForm.BlackLightCalDate;

            var gaugeCalField = form.GetFieldBySectionNameAndFieldName("MPI", "Gauge CAL Date");
            if (gaugeCalField != null) gaugeCalField.Value = item.MagneticParticleForm.GaugeCALDate;

            form.SetOrder(workOrder.Number);
            form.SetStatus(item.MagneticParticleForm.Status.Value);
            form.SetPerformedBy(_currentUser.Name);
            form.SetCompletedDate(DateTime.UtcNow);
            await _formDomainService.ChangeStatus(tenantId, form.Id, form,
                form.Status == FormStatus.Fail);
        }

        /// <summary>
        ///     Fill Visual Inspection Form.
        /// </summary>
        private async Task FillVisualInspectionForm(string tenantId, PalletItem item, string formId,
            IWorkOrder workOrder)
        {
            // The visual form takes the current user as inspector and the current UTC time as test
            // date, not values supplied on the item.
            var form = (Form)await _formDomainService.GetById(tenantId, formId);

            // Attach the pallet item picture.
            if (!string.IsNullOrEmpty(item.VisualInspectionForm.Picture?.InternalName))
                form.SetAttachments(new[] { item.VisualInspectionForm.Picture });

            var commentsField = form.GetFieldByName("Comments");
            if (commentsField != null) commentsField.Value = item.VisualInspectionForm.Comments;
            var inspectedByField = form.GetFieldByName("Inspected by");
            if (inspectedByField != null) inspectedByField.Value = _currentUser.Name;
            var testDateField = form.GetFieldByName("Test Date");
            if (testDateField != null) testDateField.Value = DateTime.UtcNow;

            form.SetOrder(workOrder.Number);
            // Status is passed here without .Value, unlike the other three fill methods.
            form.SetStatus(item.VisualInspectionForm.Status);
            form.SetPerformedBy(_currentUser.Name);
            form.SetCompletedDate(DateTime.UtcNow);
            await _formDomainService.ChangeStatus(tenantId, form.Id, form,
                form.Status == FormStatus.Fail);
        }

        /// <summary>
        ///     Fill Wall Thickness Form.
        /// </summary>
        private async Task FillWallThicknessForm(string tenantId, PalletItem item, WorkOrder workOrder,
            string formId)
        {
            var form = (Form)await _formDomainService.GetById(tenantId, formId);

            // Attach the pallet item picture.
            if (!string.IsNullOrEmpty(item.WallThicknessForm.Picture?.InternalName))
                form.SetAttachments(new[] { item.WallThicknessForm.Picture });

            var commentsField = form.GetFieldByName("Comments");
            if (commentsField != null) commentsField.Value = item.WallThicknessForm.Comments;

            // UT values are copied by position into the section's fields. For example, with 5
            // values and 3 fields, values 0 to 2 are copied and the rest are dropped; a null value
            // leaves its field unchanged.
            var utValuesSection = form.GetSectionBySectionName("UT Values");
            if (utValuesSection != null)
                for (var i = 0; i < item.WallThicknessForm.UTValues.Length; i++)
                    if (item.WallThicknessForm.UTValues[i] != null && utValuesSection.FormFields.Length >= i + 1)
                        utValuesSection.FormFields[i].Value = item.WallThicknessForm.UTValues[i].Value;

            // The UT calibration date comes from the work order, not from the pallet item.
            var utCalField = form.GetFieldBySectionNameAndFieldName("Test Info", "UT CAL Date");
            if (utCalField != null)
                utCalField.Value = workOrder.UTCalibrationDate;

            form.SetOrder(workOrder.Number);
            form.SetStatus(item.WallThicknessForm.Status.Value);
            form.SetPerformedBy(_currentUser.Name);
            form.SetCompletedDate(DateTime.UtcNow);
            await _formDomainService.ChangeStatus(tenantId, form.Id, form,
                form.Status == FormStatus.Fail);
        }

        /// <summary>
        ///     Get a SortingCriteria object that is used to sort items by the desired criteria.
        /// </summary>
        /// <returns></returns>
        private ISortingCriteria<Pallet> GetSortCriteria()
        {
            var sortCriteria = SortingCriteria<Pallet>.CreateNew();
            // Sorts ascending on the lowercased, trimmed work order number, so " WO-2" and "wo-2"
            // sort as equal.
            sortCriteria.AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.WorkOrderNumber.ToLower().Trim());
            return sortCriteria;
        }

        /// <summary>
        /// Returns the given pallets unchanged inside an already-completed task; every read and
        /// write result passes through here.
        /// </summary>
        private Task<IPallet[]> ResolveDependencies(params IPallet[] pallets)
        {
            return Task.FromResult(pallets);
        }

        private async Task UpsertPalletAssets(string tenantId, IWorkOrder workOrder, IPallet pallet)
        {
            // A pallet with null or empty Items creates or updates no assets.
            if(pallet.Items != null && pallet.Items.Any())
            {
                foreach(var item in pallet.Items)
                {
                    // Check for existing asset by number.
                    var existingAssets = await _assetDomainService.SearchByNumberOrSerialNumber(tenantId, item.SerialNumber, 1, 1, true, false, false, false);
                    // Only the first search result is used, and the item's serial number is what
                    // is searched.
                    if(existingAssets.Any())
                    {
                        // If the asset exists, set its serial number when missing and assign it to the item.
                        var existingAsset = existingAssets.First() as Asset;
                        // An existing asset's serial number is filled in only when empty; a serial
                        // number already present is never overwritten.
                        if (string.IsNullOrEmpty(existingAsset.SerialNumber))
                            existingAsset.SetSerialNumber(item.SerialNumber);
                        // The existing asset is updated even when nothing was changed, and its
                        // returned id is assigned to the item.
                        existingAsset = (Asset)await _assetDomainService.Update(existingAsset.TenantId, existingAsset.Id, existingAsset, false, true, true);
                        item.AssetId = existingAsset.Id;
                    }
                    else
                    {
                        // Else create a new asset. 
                        var assetToCreate = Asset.CreateNew(tenantId)
                            .SetNumber(item.SerialNumber)
                            .SetSerialNumber(item.SerialNumber)
                            .SetOwnerId(workOrder.CustomerId)
                            .SetLocationId(workOrder.LocationId)
                            .SetManufacturerId(item.ManufacturerId)
                            .SetDescription(item.Description)
                            .SetTagIds(new[] { new TagAssociation { TagId = _applicationOptions.DefaultNewAssetTagId } });

                        // A new asset takes the serial number as both its number and serial
                        // number, and gets its owner and location from the work order.
                        var createdAsset = (Asset)await _assetDomainService.CreateNew(tenantId, assetToCreate);
                        item.AssetId = createdAsset.Id;
                    }
                }
            }
        }
    }
}
