/*
 * Fans out asset check-in/out records and eco circle documents as synchronization changes to each
 * tenant that should receive them. InternalSynchonizeAssetCheckInOut loads the referenced assets
 * across all tenants and queues a change for the caller. It then queues changes for other asset
 * owners, for parent tenants other than the caller, and for tenants associated with each asset's
 * eco circle. InternalSynchronizeEcoCircles gathers every owner and participant of the given eco
 * circles and sends each one the documents of the circles it belongs to. Except for the caller's
 * own check-in/out change, a change is queued only when it carries document revisions or file
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Synchronization;

using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using Microsoft.Extensions.Configuration;

namespace PribeVio.TESSALink.Domain
{
    public partial class SynchronizationDomainService : DomainService, ISynchronizationDomainService
    {
        /// <summary>
        /// Runs four passes over the same batch in order: caller, other asset owners, parent
        /// tenants, eco circle members. A null or empty batch does nothing.
        /// </summary>
        private async Task InternalSynchonizeAssetCheckInOut(string tenantId, Tenant[] parentTenants, AssetCheckInOut[] assetCheckInOuts)
        {
           
            if (assetCheckInOuts != null && assetCheckInOuts.Any())
            {
                // Collects distinct asset ids, so records on assets A, A and B give [A, B].
                // Records without an asset id are dropped here.
                var assetIds = assetCheckInOuts.Where(n => n.AssetId != null && n.AssetId != null).Select(n => n.AssetId).Distinct().ToArray();

                // Tenant.Any loads assets whatever their owner, because a tenant can check in or
                // out an asset that another tenant owns.
                Asset[] assets = await base.UnitOfWork.GetRepository<Asset>().FindByIds(Tenant.Any, assetIds);

                // The caller's change holds every record and asset, and it is queued without the
                // non-empty check applied to the other recipients.
                var tenantChange = GetAssetCheckInOutChange(tenantId, assetCheckInOuts, assets);
                await this.AddChange(tenantId, tenantChange);

                // Keeps owners other than the caller and skips empty owner ids.
                var otherOwnerIds = assets.Select(x => x.OwnerId).Where(x => !string.IsNullOrEmpty(x) && x != tenantId).Distinct()?.ToArray(); ;

                if (otherOwnerIds != null && otherOwnerIds.Any())
                {

                    foreach (var ownerId in otherOwnerIds)
                    {
                        var ownerAssets = assets.Where(n => n.OwnerId == ownerId).ToArray();
                        // Only owners for whom GetOrCreateBranch returns a tenant receive a
                        // change.
                        var tenant = await this.SynchronizationUnitOfWork.GetOrCreateBranch(ownerId);

                        if (tenant != null)
                        {
                            // Keeps only records on this owner's assets that were not recorded
                            // under the owner's own tenant id. If owner O holds asset X and both
                            // tenant T and O checked X in, only T's record is kept.
                            var ownerCheckInOuts = assetCheckInOuts.Where(x => ownerAssets.Select(n => n.Id).Contains(x.AssetId) && x.TenantId != ownerId).ToArray();

                            if (ownerCheckInOuts != null && ownerCheckInOuts.Any())
                            {
                                var ownerChange = GetAssetCheckInOutChange(ownerId, ownerCheckInOuts, ownerAssets);
                                if (ownerChange != null)
                                {
                                    if ((ownerChange.DocumentRevisions != null && ownerChange.DocumentRevisions.Any()) ||
                                        (ownerChange.FileInternalNames != null && ownerChange.FileInternalNames.Any())
                                    )
                                    {
                                        await this.AddChange(ownerId, ownerChange);
                                    }
                                }
                            }
                        }
                    }
                }
                if (parentTenants != null && parentTenants.Any())
                {
                    // Each parent gets the full batch. The caller is skipped because it was
                    // already handled above.
                    foreach (var parentTenant in parentTenants.Where(x => x.Id != tenantId))
                    {
                        var parentChange = GetAssetCheckInOutChange(parentTenant.Id, assetCheckInOuts, assets);

                        if (parentChange != null)
                        {
                            if ((parentChange.DocumentRevisions != null && parentChange.DocumentRevisions.Any()) ||
                                (parentChange.FileInternalNames != null && parentChange.FileInternalNames.Any())
                            )
                            {
                                await this.AddChange(parentTenant.Id, parentChange);
                            }
                        }
                    }
                }

                if (assets != null && assets.Any())
                {
                    // Only assets linked to an eco circle take part, and the circle is fetched
                    // once per asset, so assets sharing a circle repeat the lookup.
                    var ecoCircleAssets = assets.Where(x => !string.IsNullOrEmpty(x.EcoCircleId)).ToArray();

                    if (ecoCircleAssets != null && ecoCircleAssets.Any())
                    {
                        IRepository<EcoCircle> ecoCircleRepository = base.UnitOfWork.GetRepository<EcoCircle>();

                        foreach (var asset in ecoCircleAssets)
                        {
                            var ecoCircle = await ecoCircleRepository.FindById(Tenant.Any, asset.EcoCircleId);

                            if (ecoCircle != null && ecoCircle.TenantAssociations != null)
                            {

                                // Each associated tenant other than the caller gets a change
                                // limited to this asset's records.
                                foreach (var association in ecoCircle.TenantAssociations.Where(x => x.TenantId != tenantId))
                                {
                                    var change = GetAssetCheckInOutChange(association.TenantId, assetCheckInOuts?.Where(n => n.AssetId == asset.Id).ToArray(), new Asset[] { asset });
                                    if (change != null)
                                    {
                                        if ((change.DocumentRevisions != null && change.DocumentRevisions.Any()) ||
                                            (change.FileInternalNames != null && change.FileInternalNames.Any())
                                        )
                                        {
                                            await this.AddChange(association.TenantId, change);

                                            if (change.FileInternalNames != null && change.FileInternalNames.Any())
                                            {
                                                // When the member's change references files, the
                                                // same file names are also queued as a change for
                                                // the caller.
                                                var fileChange = Change.CreateNew(tenantId, change.FileInternalNames);

                                                if (fileChange != null)
                                                {
                                                    if ((fileChange.DocumentRevisions != null && fileChange.DocumentRevisions.Any()) ||
                                                        (fileChange.FileInternalNames != null && fileChange.FileInternalNames.Any())
                                                    )
                                                    {
                                                        await this.AddChange(tenantId, fileChange);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends each eco circle's documents to its owning tenant and to all associated tenants. A
        /// null or empty array does nothing.
        /// </summary>
        private async Task InternalSynchronizeEcoCircles(EcoCircle[] ecoCircles)
        {


            if (ecoCircles != null && ecoCircles.Any())
            {
                // Recipients are the distinct non-empty association tenant ids, followed by any
                // owner ids not already present. For example, circle C1 owned by A with
                // associations B and C, plus circle C2 owned by B, gives [B, C, A].
                List<string> affectedTenants = ecoCircles.Where(x => x.TenantAssociations != null && x.TenantAssociations.Any()).SelectMany(x => x.TenantAssociations.Select(y => y.TenantId)).Where(x => !string.IsNullOrEmpty(x)).Distinct().Union(ecoCircles.Select(x => x.TenantId)).ToList();

                if (affectedTenants != null && affectedTenants.Any())
                {
                    foreach (var participantId in affectedTenants)
                    {
                        // Passes only the circles this participant owns or is associated with. In
                        // the example, A gets C1's documents and B gets the documents of both C1
                        // and C2.
                        DocumentVersion[] documents = await GetEcoCircleDocuments(ecoCircles.Where(x => x.TenantId == participantId || (x.TenantAssociations != null && x.TenantAssociations.Any(y => y.TenantId == participantId))).ToArray());

                        if (documents != null && documents.Any())
                        {
                            // All documents for one participant go into a single change.
                            var change = Change.CreateNew(participantId, documents.ToList());

                            if (change != null)
                            {
                                if ((change.DocumentRevisions != null && change.DocumentRevisions.Any()) ||
                                    (change.FileInternalNames != null && change.FileInternalNames.Any())
                                )
                                {
                                    await this.AddChange(participantId, change);
                                }
                            }
                        }
                    }


                }
            }
        }
    }
}
