/*
 * Recomputes each asset schedule's last completed date from the forms and workflows with a
 * non-default status linked to that asset. UpdateAllSchedules checks tenant access, loads the
 * tenant's assets with schedules and passes them on with saving turned on.
 * SetScheduleLastCompleteDate loads workflows in one query and forms in batches, takes the latest
 * matching record for each schedule, and saves an asset only if one of its dates changed.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Workflows;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public partial class AssetDomainService : 
        DomainService<Asset, AssetProjection>, 
        IAssetDomainService
    {
        /// <summary>
        /// Updates the last complete dates of all asset schedules of the tenant
        /// </summary>
        public async Task<bool> UpdateAllSchedules(string tenantId)
        {
            // This throws instead of returning false, so the method only ever returns true.
            if (!(await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false)))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            var assets = await Repository.Find(tenantId, n => n.Schedules != null && n.Schedules != new AssetSchedule[] {});

            await SetScheduleLastCompleteDate(assets,true);

            return true;
        }

        /// <summary>
        /// Sets the LastCompletedDate on each asset schedule
        /// </summary>
        /// <param name="updateAsset">indicates if the updated asset should be saved or not</param>
        public async Task<IAsset[]> SetScheduleLastCompleteDate(IAsset[] assets, bool updateAsset = false)
        {
            if (assets.Length == 0)
                return assets;

            #region workflows and forms
            // The casts assume every element is an Asset; any other IAsset implementation throws
            // InvalidCastException.
            var assetIds = assets.Select(n => ((Asset)n).Id).ToArray();
            var tenantIds = assets.Select(n => ((Asset)n).TenantId).Distinct().ToArray();

            var wfs = await UnitOfWork.GetRepository<Workflow>()
                .Find(n =>
                    tenantIds.Contains(n.TenantId) &&
                    assetIds.Contains(n.Asset.Id) &&
                    n.Status != default(WorkflowStatus)
                    );

            var formList = new List<Form>();
            var skip = 0;
            // Forms are fetched 200 asset ids at a time, so 450 assets give batches at skip 0, 200
            // and 400 of 200, 200 and 50 ids, while workflows use every id in one query.
            var take = 200;
            var count = assetIds.Count();

            while (skip < count)
            {
                var childAssetIds = assetIds.Skip(skip).Take(take).ToArray();
                var forms = await UnitOfWork.GetRepository<Form>()
                            .Find(n =>
                                tenantIds.Contains(n.TenantId) &&
                                childAssetIds.Contains(n.Asset.Id) &&
                                n.Status != default(FormStatus)
                                );

                formList.AddRange(forms);
                skip += take;
            }

            #endregion

            foreach (Asset asset in assets.Where(n => n.Schedules != null))
            {
                var changed = false;

                foreach (var schedule in asset.Schedules)
                {
                    var lastCompletedDate = schedule.LastCompletedDate;
                    // The date is cleared first so that a schedule with no template or no matching
                    // record ends up null rather than keeping its old value.
                    schedule.LastCompletedDate = null;

                    if (!string.IsNullOrEmpty(schedule.TemplateId))
                    {
                        // The prefix chooses the source: form templates match FormTemplateId, and
                        // any other template id matches the workflow template id.
                        if (schedule.TemplateId.StartsWith("formTemplate::"))
                        {
                            // Sorting by CompletedDate and taking the last item gives the newest
                            // record, and because nulls sort first a dated record wins over an
                            // undated one.
                            var form = formList
                                .Where(n => n.ScheduleId == schedule.Id && n.FormTemplateId == schedule.TemplateId)
                                .OrderBy(n => n.CompletedDate)
                                .LastOrDefault();

                            if (form != null)
                                schedule.LastCompletedDate = form.CompletedDate;
                        }
                        else
                        {
                            var wf = wfs
                                .Where(n => n.ScheduleId == schedule.Id && n.WorkflowTemplate.Id == schedule.TemplateId)
                                .OrderBy(n => n.CompletedDate)
                                .LastOrDefault();

                            if (wf != null)
                                schedule.LastCompletedDate = wf.CompletedDate;
                        }
                    }

                    // Any difference counts as a change, including a date that became null.
                    if (lastCompletedDate != schedule.LastCompletedDate)
                        changed = true;


                }

                // Unsaved changes still remain on the returned in-memory assets.
                if (updateAsset && changed)
                    await Repository.Update(asset.TenantId, asset.Id, asset, "SetScheduleLastCompleteDate");

            }

            return assets;
        }
    }
}
