/*
 * Synchronizes the workflows named among a set of entity ids. Only ids starting with "workflow::"
 * are used, and they are loaded in batches of 200 from the calling tenant's scope. Each batch goes
 * to the calling tenant's chain, to the chains of the assets' owners, to the tenant's other parent
 * tenants, and to the other participants of the assets' eco circles. The forms attached to the
 * batch's workflows are then synchronized through SynchronizeForms. Parent tenants are fetched
 * once and reused across batches.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Services.EmailService;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Workflows;

namespace PribeVio.TESSALink.Domain
{
    public partial class SynchronizationDomainService : DomainService, ISynchronizationDomainService
    {
        #region Private Methods

        /// <summary>
        /// Returns without doing anything when no entity id has the workflow prefix.
        /// </summary>
        private async Task SynchronizeWorkflows(string tenantId, params string[] entityIds)
        {
            string[] workfloewIds = entityIds.Where(x => x.StartsWith("workflow::")).ToArray();

            if (workfloewIds != null && workfloewIds.Any())
            {
                IRepository<Workflow> workflowRepository = this.UnitOfWork.GetRepository<Workflow>();

                // Example: 450 workflow ids give batches at offsets 0, 200 and 400 holding 200,
                // 200 and 50 ids; current then reaches 600 and the loop stops. current grows
                // before the lookup, so a batch that finds no workflows does not end the loop.
                int size = 200;
                int current = 0;
                int totalCount = workfloewIds.Length;

                Tenant[] parentTenants = await this.GetParentTenants(tenantId);

                while (current < totalCount)
                {
                    string[] tenantEntityIds = workfloewIds.Skip(current).Take(size).ToArray();
                    current += size;

                    Workflow[] workflows = await workflowRepository.FindByIds<Workflow>(tenantId, tenantEntityIds, "SynchronizeWorkflows");

                    if (workflows != null && workflows.Any())
                    {
                        // The tenant's own chain gets the workflows with their assets' metadata,
                        // as forms do, so a device that synchronizes by owner receives them.
                        await this.AddChange(tenantId, await GetWorkflowChange(tenantId, workflows));

                        // Owners equal to the calling tenant are left out because that chain
                        // already got the batch; empty owner ids are dropped.
                        string[] workflowOwnerIds = workflows
                                                            .Select(x => x.Asset.Owner.Id)
                                                            .Where(x => !string.IsNullOrEmpty(x) && x != tenantId)
                                                            .Distinct()
                                                            .ToArray();

                        if (workflowOwnerIds != null && workflowOwnerIds.Any())
                        {
                            foreach (string ownerId in workflowOwnerIds)
                            {
                                // A branch is fetched or created for each owner, and an owner
                                // whose branch comes back null is skipped.
                                IBranch branch = await this.SynchronizationUnitOfWork.GetOrCreateBranch(ownerId);

                                if (branch != null)
                                {
                                    // Workflows are also dropped when their asset's owner is the
                                    // workflow's own TenantId, so an owner receives only workflows
                                    // held by another tenant.
                                    Workflow[] changedWorkflows = workflows.Where(x => x.Asset.Owner.Id == ownerId && x.Asset.Owner.Id != x.TenantId).ToArray();

                                    if (changedWorkflows != null && changedWorkflows.Any())
                                    {
                                        var change = await GetWorkflowChange(ownerId, changedWorkflows);

                                        if (change != null)
                                        {
                                            if ((change.DocumentRevisions != null && change.DocumentRevisions.Any()) ||
                                                (change.FileInternalNames != null && change.FileInternalNames.Any()))
                                            {
                                                await this.AddChange(ownerId, change);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (parentTenants != null && parentTenants.Any())
                        {
                            // The calling tenant is skipped because it already received the batch.
                            // Each other parent gets the whole batch, with asset metadata looked
                            // up under the parent's id.
                            var otherParentTenants = parentTenants.Where(x => x.Id != tenantId);
                            if (otherParentTenants != null)
                            {
                                foreach (var parentTenant in otherParentTenants)
                                {
                                    var change = await GetWorkflowChange(parentTenant.Id, workflows);

                                    if (change != null)
                                    {
                                        if ((change.DocumentRevisions != null && change.DocumentRevisions.Any()) ||
                                            (change.FileInternalNames != null && change.FileInternalNames.Any()))
                                        {
                                            await this.AddChange(parentTenant.Id, change);
                                        }
                                    }
                                }
                            }
                        }

                        // Assets are read with Tenant.Any, outside the calling tenant's scope, and
                        // only those in an eco circle are kept. Workflows whose assets are not
                        // found here reach no circle.
                        Asset[] assets = (await this.UnitOfWork.GetRepository<Asset>()
                                                               .FindByIds<Asset>(Tenant.Any, workflows.Select(n => n.Asset.Id).ToArray(), "SynchronizeWorkflows"))
                                                               .Where(x => !string.IsNullOrEmpty(x.EcoCircleId))
                                                               .ToArray();

                        if (assets != null && assets.Any())
                        {
                            IRepository<EcoCircle> ecoCircleRepository = this.UnitOfWork.GetRepository<EcoCircle>();

                            foreach (Asset asset in assets)
                            {
                                EcoCircle ecoCircle = await ecoCircleRepository.FindById(Tenant.Any, asset.EcoCircleId, "SynchronizeWorkflows");

                                if (ecoCircle != null && ecoCircle.TenantAssociations != null)
                                {
                                    // Every circle participant except the calling tenant receives
                                    // the changes of this asset's workflows. When one batch has several assets in
                                    // the same circle, that circle is processed once per asset.
                                    Workflow[] assetWorkflows = workflows.Where(x => x.Asset.Id == asset.Id).ToArray();

                                    // Participants are compared by TenantId, so the calling tenant
                                    // is excluded here, unlike in InternalSynchronizeAssets.
                                    foreach (var participant in ecoCircle.TenantAssociations.Where(x => x.TenantId != tenantId))
                                    {
                                        var change = await GetWorkflowChange(participant.TenantId, assetWorkflows);

                                        if (change != null)
                                        {
                                            if (change.DocumentRevisions != null && change.DocumentRevisions.Any() ||
                                                change.FileInternalNames != null && change.FileInternalNames.Any())
                                            {
                                                await this.AddChange(participant.TenantId, change);

                                                if (change.FileInternalNames != null && change.FileInternalNames.Any())
                                                {
                                                    // File versions sent to a participant are also
                                                    // wrapped in a change built with the calling
                                                    // tenantId and added to that tenant's chain.
                                                    var masterChange = Change.CreateNew(tenantId, change.FileInternalNames);

                                                    if (masterChange != null)
                                                    {
                                                        if (masterChange.DocumentRevisions != null && masterChange.DocumentRevisions.Any() ||
                                                            masterChange.FileInternalNames != null && masterChange.FileInternalNames.Any())
                                                        {
                                                            await this.AddChange(tenantId, masterChange);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Runs for every non-empty batch, after all fan-outs. Form ids are
                        // collected from every workflow that has forms, without removing
                        // duplicates, and the flag passed is always true.
                        await SynchronizeForms(tenantId, true, workflows.Where(n => n.Forms != null && n.Forms.Any()).SelectMany(n => n.Forms).Select(n => n.Id).ToArray());
                    }
                }
            }
        }
        #endregion
    }
}
