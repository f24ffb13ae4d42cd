/*
 * Turns changed entities of several kinds into Change records queued per tenant through AddChange,
 * so each tenant's synchronization branch receives the documents and file versions it should see.
 * Callers pass either document ids, filtered by an id prefix such as "asset::" or "ecoCircle::",
 * or already loaded entities. Ids are resolved through UnitOfWork repositories, in pages of 200
 * for assets and for the generic entity path. For forms and asset templates the same change is
 * also built for each parent tenant other than the origin, and forms additionally fan out to asset
 * owners and eco circle participants. Most fan-out changes are queued only when they carry at
 * least one document revision or file version.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Tenants;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public partial class SynchronizationDomainService : DomainService, ISynchronizationDomainService
    {
        #region FormSynchronization Methods
        /// <summary>
        /// Fans a batch of forms out to the tenants that should receive them: the origin tenant,
        /// owners of the forms' assets, the parent tenants passed in, and participants of each
        /// asset's eco circle. Form types and assets are loaded once with Tenant.Any and reused for
        /// every recipient, and each recipient's change comes from GetFormChange with that
        /// recipient's id. A null or empty forms array does nothing.
        /// </summary>
        private async Task InternalSynchronizeForms(string tenantId, bool addFiles, Tenant[] parentTenants, Form[] forms)
        {
            if (forms != null && forms.Any())
            {
                //1.- grab FormTypes, put them all in a dictionary
                FormType[] allFormTypes = await UnitOfWork.GetRepository<FormType>().FindByIds<FormType>(Tenant.Any, forms.Select(n => n.FormTypeId).ToArray(), "InternalSynchronizeForms");

                //2.- extract all asset ids
                var assetIds = forms.Where(n => n.Asset != null && n.Asset.Id != null).Select(n => n.Asset.Id).Distinct().ToArray();
                //2.1.- ge the assets
                var assets = await UnitOfWork.GetRepository<Asset>().FindByIds<Asset>(Tenant.Any, assetIds, "InternalSynchronizeForms");

                // When addFiles is set, the file versions that GetFormFilesInternalName finds for
                // these assets and forms are queued for the origin tenant as a separate change,
                // ahead of the form change. Nothing is queued when none are found.
                if (addFiles)
                {
                    List<DocumentVersion> documentRevisions = new List<DocumentVersion>();
                    List<FileVersion> fileInternalNames = new List<FileVersion>();
                    //3.- extract the files needed
                    var assetFileInternalNames = GetFormFilesInternalName(assets, forms);
                    if (assetFileInternalNames != null && assetFileInternalNames.Any())
                    {
                        fileInternalNames.AddRange(assetFileInternalNames);
                    }

                    if (documentRevisions.Any() || fileInternalNames.Any())
                    {
                        await AddChange(tenantId, Change.CreateNew(tenantId, documentRevisions, fileInternalNames));
                    }
                }


                //4.- get the change and save it for tenants  
                var change = await GetFormChange(tenantId, allFormTypes, forms);
                // The origin tenant's change is queued before any fan-out, and unlike the later
                // recipients it goes to AddChange without checking whether it holds revisions or
                // file versions.
                await AddChange(tenantId, change);
                //5.- add to owner if Form.Asset.OwnerId != Form.TenantId
              
                var ownerIds = forms.Select(x => x.Asset?.Owner.Id).Where(x => !string.IsNullOrEmpty(x) && x != tenantId).Distinct().ToArray();
                // ownerIds holds each distinct non-empty owner id other than the origin tenant;
                // forms without an asset yield a null id and are dropped by the filter.
                if (ownerIds != null && ownerIds.Any())
                {
                    foreach (var ownerId in ownerIds)
                    {
                        // GetOrCreateBranch is awaited for each owner before its change is built,
                        // and an owner whose branch comes back null is skipped entirely.
                        var branch = await SynchronizationUnitOfWork.GetOrCreateBranch(ownerId);
                        if (branch != null)
                        {
                            // The filter compares the owner with each form's own TenantId, not
                            // with tenantId. Example: with origin T1, a form whose TenantId is T2
                            // on an asset owned by T2 is not sent to T2, even though T2 differs
                            // from the origin.
                            var ownedForms = forms.Where(x => x.Asset != null && x.Asset.Owner.Id == ownerId && x.Asset.Owner.Id != x.TenantId).ToArray();
                            if (ownedForms != null && ownedForms.Any())
                            {
                                var changeForOwner = await GetFormChange(ownerId, allFormTypes, ownedForms);
                                if (changeForOwner != null)
                                {
                                    if ((changeForOwner.DocumentRevisions != null && changeForOwner.DocumentRevisions.Any()) || (changeForOwner.FileInternalNames != null && changeForOwner.FileInternalNames.Any()))
                                        await AddChange(ownerId, changeForOwner);
                                }
                            }
                        }
                    }
                }




                //6.- add to tenants as needed that are in the EcoCircle for the asset if any, but only if Form.Asset.EcoCircleId != null
                //Get Parent Tenants
                if (parentTenants != null && parentTenants.Any())
                {
                    // Each parent tenant other than the origin gets a change built from the whole
                    // forms batch, not only forms on its own assets, and it is queued only when it
                    // has revisions or file versions.
                    foreach (var parentTenant in parentTenants.Where(x => x.Id != tenantId))
                    {
                        var changeForParentTenant = await GetFormChange(parentTenant.Id, allFormTypes, forms);
                        if (changeForParentTenant != null)
                        {
                            if ((changeForParentTenant.DocumentRevisions != null && changeForParentTenant.DocumentRevisions.Any()) || (changeForParentTenant.FileInternalNames != null && changeForParentTenant.FileInternalNames.Any()))
                                await AddChange(parentTenant.Id, changeForParentTenant);
                        }
                    }
                }
                //6.1.- ge the assets
                if (assets != null && assets.Any())
                {
                    //Get the Assets that have an EcoCircleId
                    var assetsWithEcoCircleId = assets.Where(x => !string.IsNullOrEmpty(x.EcoCircleId)).ToArray();
                    if (assetsWithEcoCircleId != null && assetsWithEcoCircleId.Any())
                    {
                        var ecoCircleRepository = UnitOfWork.GetRepository<EcoCircle>();

                        //Foreach one get the EcoCircle for EcoCircle.Participans !+ tenantId
                        foreach (var asset in assetsWithEcoCircleId)
                        {
                            // The eco circle is looked up with Tenant.Any once per asset, so two
                            // assets in the same circle load it twice.
                            var ecoCircle = await ecoCircleRepository.FindById(Tenant.Any, asset.EcoCircleId, "InternalSynchronizeForms");
                            if (ecoCircle != null && ecoCircle.TenantAssociations != null)
                            {
                                // The change for a participant is built from the forms on this
                                // asset only, and is queued once per asset that shares the same
                                // eco circle.
                                var assetForms = forms.Where(x => x.Asset != null && x.Asset.Id == asset.Id).ToArray();

                                // Participants come from TenantAssociations, skipping the origin
                                // tenant; a participant may also be a parent tenant or owner that
                                // already received these forms above.
                                foreach (var participant in ecoCircle.TenantAssociations.Where(x => x.TenantId != tenantId))
                                {
                                    var participantChange = await GetFormChange(participant.TenantId, allFormTypes, assetForms);
                                    if (participantChange != null)
                                    {
                                        if ((participantChange.DocumentRevisions != null && participantChange.DocumentRevisions.Any()) || (participantChange.FileInternalNames != null && participantChange.FileInternalNames.Any()))
                                        {
                                            await AddChange(participant.TenantId, participantChange);
                                            //add the files !!! NOT FORMS, BUT THE FILES
                                            if (participantChange.FileInternalNames!=null && participantChange.FileInternalNames.Any())
                                            {
                                                // When a participant's change carries file versions,
                                                // those same file versions are queued again for the
                                                // origin tenant as a files-only change, once per
                                                // participant and asset that produced them.
                                                var changeForTenant = Change.CreateNew(tenantId, participantChange.FileInternalNames);
                                                if (changeForTenant != null)
                                                {
                                                    if ((changeForTenant.DocumentRevisions != null && changeForTenant.DocumentRevisions.Any()) || (changeForTenant.FileInternalNames != null && changeForTenant.FileInternalNames.Any()))
                                                        await AddChange(tenantId, changeForTenant);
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
        #endregion

        #region AssetCheckInOutSynchronization Methods
        /// <summary>
        /// Loads the parent tenants of tenantId and hands them, with the check-in/out records, to
        /// InternalSynchonizeAssetCheckInOut.
        /// </summary>
        private async Task SynchronizeAssetCheckInOut(string tenantId, params AssetCheckInOut[] assetCheckInOuts)
        {
            var parentTenants = await GetParentTenants(tenantId);
            await InternalSynchonizeAssetCheckInOut(tenantId, parentTenants, assetCheckInOuts);
        }
        #endregion

        #region AssetSynchronization Methods
        /// <summary>
        /// Resolves the "asset::" ids among the documents in pages of 200 and synchronizes each
        /// page. Example: 450 ids give three pages starting at 0, 200 and 400, holding 200, 200 and
        /// 50 ids.
        /// </summary>
        private async Task SynchronizeAssets(string tenantId, bool addAssetFiles, params IgniteDocument[] entities)
        {
            //1.- extract asset type ids
            var assetIds = entities.Where(x => x.Id.StartsWith("asset::")).Select(n => n.Id).ToArray();
            if (assetIds != null && assetIds.Any())
            {
                var assetRepository = UnitOfWork.GetRepository<Asset>();
                //2.- brake ids in 200 amounts

                int current = 0;
                int pageSize = 200;
                int totalCount = assetIds.Length;

                // Parent tenants are loaded once, before paging, and reused for every page.
                var parentTenants = await GetParentTenants(tenantId);

                while (current < totalCount)
                {
                    //Get assets by ids

                    var assets = await assetRepository.FindByIds<Asset>(tenantId, assetIds.Skip(current).Take(pageSize).ToArray(), "SynchronizeAssets");

                    // The last argument holds every document with a non-empty AssetId from the
                    // whole input, not just the current page, so each page call receives the same
                    // set.
                    await InternalSynchronizeAssets(tenantId, assets, addAssetFiles, false, parentTenants, entities.Where(n=>!string.IsNullOrEmpty(n.AssetId)).ToArray());

                    current += pageSize;
                }
            }
        }
        /// <summary>
        /// Builds one group from the stored versions of the given assets, read within tenantId,
        /// followed by the passed-in instances; an asset found in the store therefore appears
        /// twice, once as loaded and once as passed. No documents are forwarded, so the last
        /// argument is null.
        /// </summary>
        private async Task SynchronizeAssets(string tenantId, bool addAssetFiles, params Asset[] assets)
        {
            var parentTenants = await GetParentTenants(tenantId);
            //For the loded assets we need to get the rest (from tenantId) and send them as a single group of data
            var assetRepository = UnitOfWork.GetRepository<Asset>();
            var allAssets = (await assetRepository.FindByIds<Asset>(tenantId, assets.Select(n => n.Id).ToArray(), "SynchronizeAssets")).ToList();
            allAssets.AddRange(assets);
            await InternalSynchronizeAssets(tenantId, allAssets.ToArray(), addAssetFiles, false, parentTenants, null);
        }
        #endregion
        #region AssetTemplateSynchronization Methods
        /// <summary>
        /// Handles "assetTemplate::" ids in one lookup without paging. The change from
        /// GetAssetTemplateChange is queued for tenantId, then rebuilt for each parent tenant other
        /// than tenantId, each only when it has revisions or file versions.
        /// </summary>
        private async Task SynchronizeAssetTemplates(string tenantId, string[] documentIds)
        {
            //1.- extract asset template ids
            var ids = documentIds.Where(x => x.StartsWith("assetTemplate::")).ToArray();
            if (ids != null && ids.Any())
            {
                var entityRepository = UnitOfWork.GetRepository<AssetTemplate>();
                // Parent tenants are loaded before the templates, so this lookup runs even when no
                // template is found.
                var parentTenants = await GetParentTenants(tenantId);
                //Get AssetTemplates by ids
                AssetTemplate[] assetTemplates = await entityRepository.FindByIds<AssetTemplate>(tenantId, ids, "SynchronizeAssetTemplates");
                if (assetTemplates != null && assetTemplates.Any())
                {
                    var change = await GetAssetTemplateChange(tenantId, assetTemplates);
                    if (change != null)
                    {
                        if ((change.DocumentRevisions != null && change.DocumentRevisions.Any()) || (change.FileInternalNames != null && change.FileInternalNames.Any()))
                            await AddChange(tenantId, change);
                    }
                    //Add to parent tenants
                    if (parentTenants != null && parentTenants.Any())
                    {
                        foreach (var parentTenant in parentTenants.Where(x => x.Id != tenantId))
                        {
                            var changeForParentTenant = await GetAssetTemplateChange(parentTenant.Id, assetTemplates);
                            if (changeForParentTenant != null)
                            {
                                if ((changeForParentTenant.DocumentRevisions != null && changeForParentTenant.DocumentRevisions.Any()) || (changeForParentTenant.FileInternalNames != null && changeForParentTenant.FileInternalNames.Any()))
                                    await AddChange(parentTenant.Id, changeForParentTenant);
                            }
                        }
                    }

                }
            }

        }
        #endregion

        #region EcoCircleSynchronization Methods
        /// <summary>
        /// tenantId only scopes the lookup of "ecoCircle::" ids; InternalSynchronizeEcoCircles
        /// receives just the loaded circles.
        /// </summary>
        private async Task SynchronizeEcoCircles(string tenantId, params string[] entityIds)
        {
            //1.- extract EcoCircle ids
            var ids = entityIds.Where(x => x.StartsWith("ecoCircle::")).ToArray();
            if (ids != null && ids.Any())
            {
                //Get EcoCircles by ids
                EcoCircle[] ecoCircles = await UnitOfWork.GetRepository<EcoCircle>().FindByIds<EcoCircle>(tenantId, ids, "SynchronizeEcoCircles");

                await InternalSynchronizeEcoCircles(ecoCircles);
            }
        }
        /// <summary>
        /// Synchronizes the stored copies read within tenantId first and the passed-in instances
        /// second, in two separate calls, so a circle found in the store is processed twice.
        /// </summary>
        private async Task SynchronizeEcoCircles(string tenantId, params EcoCircle[] ecoCircles)
        {
            //Get EcoCircles by ids
            EcoCircle[] allEcoCircles = await UnitOfWork.GetRepository<EcoCircle>().FindByIds<EcoCircle>(tenantId, ecoCircles.Select(n => n.Id).ToArray(), "SynchronizeEcoCircles");

            await InternalSynchronizeEcoCircles(allEcoCircles);
            await InternalSynchronizeEcoCircles(ecoCircles);
        }
        #endregion

        /// <summary>
        /// Generic path for entity kinds whose change is only a set of file versions. Ids starting
        /// with entityPrefix are loaded within tenantId in pages of 200, the caller's function maps
        /// each page to file versions, and one change per page is queued for tenantId when it is
        /// non-empty.
        /// </summary>
        private async Task SynchronizeEntity<T>(string tenantId, string[] entityIds,string entityPrefix, Func<T[], FileVersion[]> functionToExtractInternalNames) where T : DomainEntity, IAggregateRoot
        {
            var ids = entityIds.Where(x => x.StartsWith(entityPrefix)).ToArray();
            if (ids != null && ids.Any())
            {
                var entityRepository = UnitOfWork.GetRepository<T>();
                //brake ids in 200 amounts

                int current = 0;
                int pageSize = 200;
                int totalCount = ids.Length;

                while (current < totalCount)
                {
                    try
                    {
                        //Get entities by ids
                        T[] entities = await entityRepository.FindByIds<T>(tenantId, ids.Skip(current).Take(pageSize).ToArray(), "SynchronizeEntity");
                        current += pageSize;
                        //Get the fileInternalNames from the functionToExtractInternalNames
                        if (entities != null && entities.Any())
                        {
                            var fileInternalNames = functionToExtractInternalNames(entities.ToArray());
                            if (fileInternalNames != null && fileInternalNames.Any())
                            {
                                var change = Change.CreateNew(tenantId, fileInternalNames.ToList());
                                if (change != null)
                                {
                                    if ((change.DocumentRevisions != null && change.DocumentRevisions.Any()) || (change.FileInternalNames != null && change.FileInternalNames.Any()))
                                        await AddChange(tenantId, change);
                                }
                            }
                        }
                        entities = null;
                    }
                    catch (Exception ex)
                    {
                        // The error is logged with the entity type and ids, then rethrown, which
                        // ends the loop so no later page is processed.
                        _logger.LogError($"Error on SynchronizeEntity for {typeof(T)}. Ids: {string.Join(",", ids.Skip(current).Take(pageSize))}");
                        throw ex;
                    }
                }
            }
        }
    }
}
