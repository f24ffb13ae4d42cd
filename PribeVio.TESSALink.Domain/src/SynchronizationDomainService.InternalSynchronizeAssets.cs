/*
 * Fans one set of assets out into synchronization changes for several chains: the calling tenant,
 * each asset owner, each given parent tenant, and each tenant associated with an asset's eco
 * circle. The related location histories, check-ins and check-outs, forms and workflows are loaded
 * once up front. They are then passed whole to GetAssetChange for every recipient, together with
 * only the assets that recipient should get. Each call runs in sequence, and a result goes through
 * AddChange only when it holds at least one document revision or file version. With setRemoved,
 * the owner, parent and eco-circle changes are flagged for removal before they are added, while
 * the calling tenant's change and its optional file-only change are not.
 */
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.Ignite;
using Task = System.Threading.Tasks.Task;
using PribeVio.TESSALink.Model.AssetLocationHistories;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Workflows;

namespace PribeVio.TESSALink.Domain
{
    public partial class SynchronizationDomainService : DomainService, ISynchronizationDomainService
    {
        /// <summary>
        /// Does nothing when assets is null or empty. parentTenants receive only assets whose
        /// TenantId matches their id. formDocuments, when given, replace the asset-based form
        /// lookup with a lookup by the documents' own ids.
        /// </summary>
        public async Task InternalSynchronizeAssets(string tenantId, Asset[] assets, bool addAssetFiles = false, bool setRemoved = false, Tenant[] parentTenants = null, IgniteDocument[] formDocuments = null)
        {
            if(assets != null && assets.Any())
            {
                // Duplicate asset ids are dropped here; this list filters the record queries
                // below, each of which runs in the calling tenant's scope.
                var assetIds = assets.Select(n => n.Id).Distinct().ToArray();
                var assetLocationHistories = await this.UnitOfWork.GetRepository<AssetLocationHistory>().Find(tenantId, x => assetIds.Contains(x.AssetId), null, null, "InternalSynchronizeAssets");
                var assetCheckInOuts = await this.UnitOfWork.GetRepository<AssetCheckInOut>().Find(tenantId, x => assetIds.Contains(x.AssetId), null, null, "InternalSynchronizeAssets");
                var formRepository = this.UnitOfWork.GetRepository<Form>();
                Form[] forms = new Form[] { };
                // Without formDocuments, forms are found through the asset each one is linked to.
                // With formDocuments, only the documents' ids count and entries with a null or
                // empty id are skipped, so an array holding only such entries looks up an empty id
                // list.
                if (formDocuments == null)
                {
                    forms = await formRepository.Find(tenantId, x => assetIds.Contains(x.Asset.Id), null, null, "InternalSynchronizeAssets");
                }
                else
                {
                    var formIds = formDocuments.Where(x => !string.IsNullOrEmpty(x.Id)).Select(n => n.Id).ToArray();
                    forms = await formRepository.FindByIds(tenantId, formIds, "InternalSynchronizeAssets");
                }

                var workflows = await this.UnitOfWork.GetRepository<Workflow>().Find(tenantId, x => assetIds.Contains(x.Asset.Id), null, null, "InternalSynchronizeAssets");
                // documentRevisions stays empty here, so this change carries only the asset photo
                // and file versions. It is added only when GetAssetFilesInternalName returns at
                // least one, and never gets the removal flag.
                if(addAssetFiles)
                {
                    List<DocumentVersion> documentRevisions = new List<DocumentVersion>();
                    List<FileVersion> fileInternalNames = new List<FileVersion>();
                    var photosAndFiles = this.GetAssetFilesInternalName(assets);
                    if(photosAndFiles != null && photosAndFiles.Any())
                        fileInternalNames.AddRange(photosAndFiles);

                    if(documentRevisions.Any() || fileInternalNames.Any())
                        await this.AddChange(tenantId, Change.CreateNew(tenantId, documentRevisions, fileInternalNames));
                }

                // The calling tenant's change covers every asset and is added unflagged whatever
                // setRemoved says; the change variable is then reused for each later recipient.
                var change = await this.GetAssetChange(tenantId, assetLocationHistories, assetCheckInOuts, forms.ToArray(), workflows, assets);
                if (change != null)
                {
                    if ((change.DocumentRevisions != null && change.DocumentRevisions.Any()) || (change.FileInternalNames != null && change.FileInternalNames.Any()))
                        await this.AddChange(tenantId, change);
                }



                // Owner ids are made distinct before CheckDomainObject filters them, so each
                // passing owner is handled once. Example: owners A, A, B where B fails the check
                // give a single pass for A that carries both of A's assets.
                var ownerIds = assets.Select(x => x.OwnerId).Distinct().Where(x => this.CheckDomainObject(x)).ToArray();
                if (ownerIds != null && ownerIds.Any())
                {
                    foreach (var ownerId in ownerIds)
                    {
                        var accountAssets = assets.Where(x => ownerId == x.OwnerId).ToArray();
                        // A branch is fetched or created for the owner before its change is built,
                        // and an owner whose branch comes back null gets nothing. The full
                        // histories, forms and workflows are passed along, but only this owner's
                        // assets.
                        var branch = await this.SynchronizationUnitOfWork.GetOrCreateBranch(ownerId);
                        if (branch != null && accountAssets != null && accountAssets.Any())
                        {
                            change = await this.GetAssetChange(ownerId, assetLocationHistories, assetCheckInOuts, forms.ToArray(), workflows, accountAssets);
                            if (change != null)
                            {
                                if ((change.DocumentRevisions != null && change.DocumentRevisions.Any()) || (change.FileInternalNames != null && change.FileInternalNames.Any()))
                                {
                                    // Flagging happens before AddChange, so the owner's chain
                                    // receives the change already marked.
                                    if(setRemoved)
                                    {
                                        change.DocumentRevisions.ForEach(x =>
                                        {
                                            // Document revisions get the removal flag unless they
                                            // carry an "isMetadata" entry whose string form is
                                            // anything other than exactly "false". So "true" skips
                                            // the flag, while a missing or null entry or "false" gets it.
                                            // File versions below are always flagged.
                                            if (x.Metadata == null || !x.Metadata.ContainsKey("isMetadata") || (x.Metadata.ContainsKey("isMetadata") && (x.Metadata["isMetadata"]?.ToString() ?? "false") == "false"))
                                                x.AppendMetadata(new Dictionary<string, object>() { { "remove", true } });
                                        });
                                        
                                        
                                        change.FileInternalNames.ForEach(x =>
                                        {
                                            x.AppendMetadata(new Dictionary<string, object>() { { "remove", true } });
                                        });
                                    }
                                    await this.AddChange(ownerId, change);
                                }
                            }
                        }
                    }

                }

                if(parentTenants != null && parentTenants.Any())
                {
                    foreach(var parentTenant in parentTenants.Where(x => this.CheckDomainObject(x)))
                    {
                        // A parent tenant only receives assets whose TenantId equals its own id.
                        // A parent with no such asset gets no change.
                        var parentAssets = assets.Where(x => parentTenant.Id == x.TenantId).ToArray();
                        // Unlike the owner loop, no branch is fetched or created for a parent
                        // tenant before its change is added.
                        if(parentAssets != null && parentAssets.Any())
                        {

                            change = await this.GetAssetChange(parentTenant.Id, assetLocationHistories, assetCheckInOuts, forms.ToArray(), workflows, parentAssets);
                            if (change != null)
                            {
                                if ((change.DocumentRevisions != null && change.DocumentRevisions.Any()) || (change.FileInternalNames != null && change.FileInternalNames.Any()))
                                {
                                    // Same removal rule as in the owner loop: document revisions
                                    // keep the isMetadata exception, and file versions are flagged
                                    // unconditionally.
                                    if (setRemoved)
                                    {
                                        change.DocumentRevisions.ForEach(x =>
                                        {
                                            if (x.Metadata == null || !x.Metadata.ContainsKey("isMetadata") || (x.Metadata.ContainsKey("isMetadata") && (x.Metadata["isMetadata"]?.ToString() ?? "false") == "false"))
                                                x.AppendMetadata(new Dictionary<string, object>() { { "remove", true } });
                                        });


                                        change.FileInternalNames.ForEach(x =>
                                        {
                                            x.AppendMetadata(new Dictionary<string, object>() { { "remove", true } });
                                        });
                                    }
                                    await this.AddChange(parentTenant.Id, change);
                                }
                            }
                        }
                    }
                }

                // Each asset in a circle is handled on its own, so its circle is loaded again for
                // every asset and each participant gets one change per asset. The circle is read
                // with Tenant.Any, outside the calling tenant's scope.
                var ecoCircleAssets = assets.Where(x => !string.IsNullOrEmpty(x.EcoCircleId)).ToArray();
                if (ecoCircleAssets != null && ecoCircleAssets.Any())
                {
                    var ecoCircleRepository = this.UnitOfWork.GetRepository<EcoCircle>();
                    foreach (var asset in ecoCircleAssets)
                    {
                        var ecoCircle = await ecoCircleRepository.FindById(Tenant.Any, asset.EcoCircleId, "InternalSynchronizeAssets");
                        if (ecoCircle != null && ecoCircle.TenantAssociations != null)
                        {
                            // Only null associations are skipped. No association is excluded by
                            // tenant, so a circle that lists the calling tenant sends it a change
                            // for this asset here as well.
                            var associations = ecoCircle.TenantAssociations.Where(x => x != null);
                            if (associations != null && associations.Any())
                            {
                                foreach (var association in associations)
                                {
                                    // Only this one asset is passed, while the batch-wide
                                    // histories, forms and workflows go along with it.
                                    change = await this.GetAssetChange(association.TenantId, assetLocationHistories, assetCheckInOuts, forms.ToArray(), workflows, asset);
                                    if (change != null)
                                    {
                                        if ((change.DocumentRevisions != null && change.DocumentRevisions.Any()) || (change.FileInternalNames != null && change.FileInternalNames.Any()))
                                        {
                                            if (setRemoved)
                                            {
                                                change.DocumentRevisions.ForEach(x =>
                                                {
                                                    if (x.Metadata == null || !x.Metadata.ContainsKey("isMetadata") || (x.Metadata.ContainsKey("isMetadata") && (x.Metadata["isMetadata"]?.ToString() ?? "false") == "false"))
                                                        x.AppendMetadata(new Dictionary<string, object>() { { "remove", true } });
                                                });


                                                change.FileInternalNames.ForEach(x =>
                                                {
                                                    x.AppendMetadata(new Dictionary<string, object>() { { "remove", true } });
                                                });
                                            }
                                            await this.AddChange(association.TenantId, change);
                                            if (change.FileInternalNames != null && change.FileInternalNames.Any())
                                            {
                                                // The file versions from the participant's change
                                                // are wrapped in a new change built with the calling
                                                // tenantId, and that change is then added to the
                                                // participant's chain as well.
                                                var fileChange = Change.CreateNew(tenantId, change.FileInternalNames);
                                                if (fileChange != null && ((fileChange.DocumentRevisions != null && fileChange.DocumentRevisions.Any()) || (fileChange.FileInternalNames != null && fileChange.FileInternalNames.Any())))
                                                {
                                                    // When setRemoved is set, the first pass flags the
                                                    // file versions that lack an isMetadata entry other
                                                    // than "false". The second pass flags every one, so
                                                    // all of them end up flagged.
                                                    if (setRemoved)
                                                    {
                                                        fileChange.FileInternalNames.ForEach(x =>
                                                        {
                                                            if (x.Metadata == null || !x.Metadata.ContainsKey("isMetadata") || (x.Metadata.ContainsKey("isMetadata") && (x.Metadata["isMetadata"]?.ToString() ?? "false") == "false"))
                                                                x.AppendMetadata(new Dictionary<string, object>() { { "remove", true } });
                                                        });


                                                        fileChange.FileInternalNames.ForEach(x =>
                                                        {
                                                            x.AppendMetadata(new Dictionary<string, object>() { { "remove", true } });
                                                        });
                                                    }
                                                    await this.AddChange(association.TenantId, fileChange);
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
}
