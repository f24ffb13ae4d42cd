/*
 * Fills in each asset projection in a batch with its related records. ResolveDependencies first
 * collects the distinct tenant, location, manufacturer, custom status and tag ids from all assets.
 * It loads each kind with one call to its domain service and attaches the results through LINQ
 * joins on those ids. It then passes the batch to ResolveEcoCircleDependencies, optionally
 * attaches parent assets, and ends with ResolveSchedulerStatus. Each step replaces the assets
 * array with its join result, so the order of the steps decides which assets remain and what each
 * later step sees.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Tenants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public partial class AssetDomainService : DomainService<Asset, AssetProjection>,
                                            IAssetDomainService,
                                            IDomainService
    {
        /// <summary>
        /// Each element must be an AssetProjection, because the tenant id is read through an
        /// as-cast. The returned array can hold fewer assets than were passed in, because several
        /// steps below are inner joins.
        /// </summary>
        private async Task<IAssetProjection[]> ResolveDependencies
            (
                bool resolveChildAssets = true,
                params IAssetProjection[] assets
            )
        {
            //Tenant
            var tenantIds =
                assets
                    .Where(n => !string.IsNullOrEmpty(n.OwnerId))
                    .Select(n => n.OwnerId)
                    .ToList();

            // Creator and tenant ids go into the same list as owner ids, so a single GetByIds call
            // below serves all three relations.
            tenantIds
                .AddRange(
                            assets
                            .Where(n => !string.IsNullOrEmpty(n.CreatorId))
                            .Select(n => n.CreatorId));

            tenantIds
                .AddRange(
                            assets
                            .Where(n => !string.IsNullOrEmpty((n as AssetProjection).TenantId))
                            .Select(n => (n as AssetProjection).TenantId));

            // Removes ids that appear as both owner and creator, or on several assets, so each
            // tenant is requested only once.
            tenantIds = tenantIds.Distinct().ToList();

            var tenants = await _tenantDomainService.GetByIds(tenantIds.ToArray());

            // Locations are requested with Tenant.Any rather than a specific tenant id, using the
            // distinct non-empty LocationIds.
            var locations =
                await
                    _locationDomainService
                        .GetByIds(Tenant.Any, assets
                                        .Where(n => !string.IsNullOrEmpty(n.LocationId))
                                        .Select(n => n.LocationId)
                                        .Distinct()
                                        .ToArray(), true);

            var manufacturers =
                await
                    _manufacturerDomainService
                        .GetByIds(assets
                                        .Where(n => !string.IsNullOrEmpty(n.ManufacturerId))
                                        .Select(n => n.ManufacturerId)
                                        .Distinct()
                                        .ToArray());

            var customStatuses = await _customStatusDomainService.GetByIds
                (assets
                .Where(n => !string.IsNullOrEmpty(n.CustomStatusId))
                .Select(n => n.CustomStatusId)
                .Distinct()
                .ToArray());

            // Only assets with a non-empty TagIds array contribute. The TagId of each entry is
            // collected, and duplicates across assets are removed before the single tag lookup.
            var tagList =
                assets
                .Where(n => n.TagIds != null && n.TagIds.Length > 0)
                .SelectMany(a => a.TagIds)
                .Select(n => n.TagId)
                .Distinct()
                .ToArray();

            var tags =
                await _tagsDomainService
                        .GetByIds(tagList);

            // Join is an inner join, so any asset whose TenantId matches no loaded tenant is left
            // out of the array from here on. For the assets that remain, the tenant's corporate
            // contact name becomes the tenant name.
            assets =
                assets
                    .Join(tenants,
                            asset => (asset as AssetProjection).TenantId,
                            tenant => (tenant as DomainEntity).Id,
                            (asset, tenant) => (AssetProjection)(asset as DomainEntity).SetTenantName(tenant.CorporateContact.Name))
                    .ToArray();

            // Tags are attached to each asset in parallel, with up to five times the processor
            // count of concurrent workers, and each worker calls AddTag on the asset it was given.
            Parallel
                .ForEach
                    (assets
                        .Where(n => n.TagIds != null && n.TagIds.Count() > 0),
                        new ParallelOptions
                        {
                            MaxDegreeOfParallelism = Environment.ProcessorCount * 5
                        },
                        asset =>
                        {
                            // The trailing ToArray forces the lazy Join to run; without it AddTag
                            // would never be called.
                            var tagIds =
                                    asset
                                        .TagIds
                                        .Join(tags,
                                                assetTag => assetTag.TagId,
                                                tag => (tag as DomainEntity).Id,
                                                (assetTag, tag)
                                                    => (asset as AssetProjection).AddTag(assetTag.TenantId, tag))
                                        .ToArray();
                        });

            // Creator and owner are both matched against the same tenant list. As inner joins,
            // each step drops any asset whose CreatorId or OwnerId has no matching tenant,
            // including assets where that id is empty.
            assets =
                assets
                    .Join(tenants,
                            asset => asset.CreatorId,
                            creator => (creator as DomainEntity).Id,
                            (asset, creator) => (asset as AssetProjection).SetCreator(creator))
                    .ToArray();

            assets =
                assets
                    .Join(tenants
                            , asset => asset.OwnerId
                            , owner => (owner as DomainEntity).Id
                            , (asset, owner) => (asset as AssetProjection).SetOwner(owner))
                    .ToArray();

            // This is also an inner join, so an asset with no LocationId, or whose location was
            // not returned, leaves the array at this step.
            assets =
                assets
                    .Join(locations,
                            asset => asset.LocationId,
                            location => (location as DomainEntity).Id,
                            (asset, location) => (asset as AssetProjection).SetLocation(location))
                    .ToArray();

            // GroupJoin keeps every asset. An asset with no matching manufacturer gets
            // SetManufacturer(null), while more than one match would make SingleOrDefault throw.
            assets =
                assets
                    .GroupJoin(
                                manufacturers,
                                asset => asset.ManufacturerId,
                                manufacturer => (manufacturer as DomainEntity).Id,
                                (asset, manufacturer) => (asset as AssetProjection).SetManufacturer(manufacturer.SingleOrDefault()))
                    .ToArray();

            // Same pattern as the manufacturer step, so an asset without a custom status stays in
            // the array with a null status.
            assets =
                assets
                    .GroupJoin(
                                customStatuses,
                                asset => asset.CustomStatusId,
                                customStatus => (customStatus as DomainEntity).Id,
                                (asset, customStatus) => (asset as AssetProjection).SetCustomStatus(customStatus.SingleOrDefault()))
                    .ToArray();

            // Runs after all the joins, so eco circle values are set only on the assets that
            // survived them.
            assets =
                await ResolveEcoCircleDependencies(assets);

            if (resolveChildAssets)
            {
                // Parent assets are loaded directly from the repository with Tenant.Any, using the
                // distinct non-empty ParentIds; the last argument passes this method's name.
                var parentAssets
                    = await Repository
                            .FindByIds<Asset>(
                                Tenant.Any,
                                assets
                                    .Where(n => !string.IsNullOrEmpty(n.ParentId))
                                    .Select(n => n.ParentId)
                                    .Distinct()
                                    .ToArray()
                                , "ResolveDependencies"
                                );

                // Each asset is cast to Asset for SetParent. An asset with no ParentId, or whose
                // parent was not found, gets a null parent.
                assets = assets.GroupJoin(parentAssets,
                    asset => asset.ParentId,
                    parentAsset => parentAsset.Id,
                    (asset, parentAsset) => (asset as Asset).SetParent(parentAsset.SingleOrDefault()))
                        .ToArray();
            }

            // Scheduler status is resolved last, on whatever assets remain after every step above.
            assets =
                await ResolveSchedulerStatus(assets);

            return assets;
        }
        /// <summary>
        /// Sets eco circle visibility and public access on a batch, judged from the current user's
        /// tenant, and returns the input unchanged when no asset has an eco circle id.
        /// </summary>
        private async Task<IAssetProjection[]> ResolveEcoCircleDependencies
            (
                params IAssetProjection[] assets
            )
        {
            if (assets.Any(n => !string.IsNullOrEmpty(n.EcoCircleId)))
            {
                /// Eco Circles
                var ecoCircles
                    = await UnitOfWork.GetRepository<EcoCircle>()
                                .FindByIds<EcoCircle>(
                                    Tenant.Any,
                                    assets
                                        .Where(n => !string.IsNullOrEmpty(n.EcoCircleId))
                                        .Select(n => n.EcoCircleId)
                                        .Distinct()
                                        .ToArray()
                                        , "ResolveEcoCircleDependencies"
                                    );

                //Tenants
                var tenants = await _tenantDomainService.GetBranches(_currentUser.TenantId, true);

                // Holds the ids of the tenants that GetBranches returns for the current user's
                // tenant; they separate the user's own assets from assets seen through a circle.
                var branchIds =
                    tenants
                        .Select(x => (x as DomainEntity).Id)
                        .ToArray();

                // An asset counts as shown by an eco circle when neither its TenantId nor its
                // OwnerId is among those branch ids. Example: with branches A and B, an asset with
                // tenant C and owner D gets true, and one with tenant A gets false. The flag is
                // set on every asset in the batch, whether or not it has an eco circle id.
                assets =
                    assets
                        .Select(n => (n as AssetProjection).SetIsShownByEcoCircle(!branchIds.Contains((n as AssetProjection).TenantId) && !branchIds.Contains(n.OwnerId)))
                        .ToArray();

                assets =
                assets
                    .GroupJoin(ecoCircles,
                        asset => asset.EcoCircleId,
                        ecoCircle => ecoCircle.Id,
                        (asset, ecoCircle) =>
                        {
                            // An asset whose eco circle id is empty, or matches no loaded circle,
                            // is passed on without eco circle or public access values.
                            if (!ecoCircle.Any())
                            {
                                return asset;
                            }

                            // Public access is true when the circle belongs to the current tenant,
                            // or when the asset is not shown by the circle. It is also true when
                            // the current tenant's association on the circle has
                            // ShareSettings.Protected. A tenant with no association on the circle
                            // gets false, and if the tenant is listed twice the first association
                            // is used.
                            var assetProjection
                                    = (asset as AssetProjection)
                                            .SetEcoCircle(ecoCircle.SingleOrDefault())
                                            .SetHasPublicAccess
                                            (
                                                ecoCircle.SingleOrDefault().TenantId == _currentUser.TenantId ||
                                                !asset.IsShownByEcoCircle ||
                                                (ecoCircle.SingleOrDefault().TenantAssociations.Any(x => x.TenantId == _currentUser.TenantId)
                                                    ? ecoCircle.SingleOrDefault().TenantAssociations.FirstOrDefault(x => x.TenantId == _currentUser.TenantId).ShareSettings
                                                        == ShareSettings.Protected
                                                    : false)
                                            );

                            return assetProjection;
                        })
                    .ToArray();
            }

            return assets;
        }
    }
}
