/*
 * Manages eco circles, which are groups of asset ids owned by one tenant and shared with other
 * tenants through tenant associations. Every tenant-scoped public method first asks the tenant
 * service whether the caller may see the given tenant. It then reads or writes through the
 * inherited Repository and, for circles it returns, runs ResolveDependencies to fill in owner and
 * participant names from the full tenant list. Create and update reject a name that clashes after
 * trimming and lower-casing within the owning tenant, and any asset already held by another
 * circle. Removing or shrinking a circle clears the eco circle id on the assets it released,
 * through the asset service.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Tenants;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public class EcoCircleDomainService : DomainService<EcoCircle>, IEcoCircleDomainService
    {
        private readonly IAssetDomainService _assetDomainService;
        private readonly ITenantDomainService _tenantDomainService;

        public EcoCircleDomainService(IApplicationContext applicationContext, IAssetDomainService assetDomainService, ITenantDomainService tenantDomainService) : base(applicationContext)
        {
            this._assetDomainService = assetDomainService ?? throw new TESSALinkException("assetDomainService");
            this._tenantDomainService = tenantDomainService ?? throw new TESSALinkException("tenantDomainService");
        }

        public async Task<IEcoCircle> CreateNew(string tenantId, IEcoCircle ecoCircle)
        {
            // The access check comes before any repository call, so a caller outside the tenant's
            // branch hierarchy learns nothing, not even whether a name is taken.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // The entity is built before the duplicate checks but stored only after both pass.
            EcoCircle newEcoCircle = EcoCircle.CreateNew(tenantId, ecoCircle);

            // Names are compared after lower-casing and trimming both sides, so " Fleet A" and
            // "fleet a" clash, but only within the same owning tenant.
            if (await Repository.Exists(x => x.TenantId == tenantId && x.Name.ToLower().Trim() == ecoCircle.Name.ToLower().Trim()))
                throw new TESSALinkException($"EcoCircle {ecoCircle.Name} already exists.");

            // This asset check has no tenant filter: an asset id held by any stored circle, in any
            // tenant, blocks the creation.
            if (await Repository.Exists(x => x.AssetIds.Any(y => ecoCircle.AssetIds.Contains(y))))
                throw new TESSALinkException("One or more assets are already part of another(s) EcoCircle(s).");

            await Repository.Add(tenantId, newEcoCircle);

            // ResolveDependencies takes params and returns an array, so the single circle is
            // wrapped and then unwrapped with FirstOrDefault.
            return (await ResolveDependencies(newEcoCircle)).FirstOrDefault();
        }

        public async Task<IEcoCircle[]> GetAll(string tenantId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // Circles are selected by owning tenant within the hierarchy branch ids and ordered by
            // Name; circles only shared with these tenants through associations are not included.
            string[] hierarchyBranchIds = await this._tenantDomainService.GetHierarchyBranchIds(tenantId);
            EcoCircle[] ecoCircles = await Repository.Find(x => hierarchyBranchIds.Contains(x.TenantId), x => x.Name);
            return await ResolveDependencies(ecoCircles);
        }

        public async Task<IEcoCircle[]> GetAll()
        {
            // Returns every stored circle with no access check and no tenant names resolved.
            return await Repository.GetAll();
        }

        public async Task<string[]> GetAllAssets(string tenantId, bool recursive = false)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            IEcoCircle[] ecoCircles = null;
            // The recursive flag widens the match from the tenant itself to all of its hierarchy
            // branch ids; both branches match on TenantAssociations, not on the owning TenantId.
            if (recursive)
            {
                string[] hierarchyBranchIds = await this._tenantDomainService.GetHierarchyBranchIds(tenantId);
                ecoCircles = await Repository.Find(x => x.TenantAssociations.Any(y => hierarchyBranchIds.Contains(y.TenantId)));
            }
            else
            {
                ecoCircles = await Repository.Find(x => x.TenantAssociations.Any(y => tenantId == y.TenantId));
            }
            // Asset ids of all matching circles are flattened into one array, in repository order.
            return ecoCircles.SelectMany(x => x.AssetIds).ToArray();
        }

        public async Task<string[]> GetAllParticipants(string tenantId)
        {
            // Filters in memory over all circles. It keeps those where the tenant is a participant
            // and returns the distinct ids of every participant in them, the tenant itself
            // included. The null check must come before Any, which would throw on a null array.
            return (await Repository.GetAll())
                .Where(x => x.TenantAssociations != null && x.TenantAssociations.Any() && x.TenantAssociations.Any(y => y.TenantId == tenantId))
                .SelectMany(x => x.TenantAssociations)
                .Select(x => x.TenantId)
                .Distinct()
                .ToArray();
        }

        public async Task<IEcoCircle> GetById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // The lookup uses Tenant.Any, so a circle owned elsewhere can still be found and then
            // judged by the visibility rule below.
            EcoCircle ecoCircle = await Repository.FindById(Tenant.Any, id);

            if (ecoCircle != null)
            {
                string[] accessibleTenantIds = (await this._tenantDomainService.GetHierarchyBranchIds(tenantId))
                    .Concat((await this._tenantDomainService.GetBranches(tenantId, true)).Select(x => x.Id))
                    .ToArray();

                // A circle is visible if its owner or any one participant is among the hierarchy
                // branch ids or the recursive branches. For example, a circle owned by T9 but
                // associated with T2 is visible when T2 is a branch of the caller's tenant.
                bool isAccessible = accessibleTenantIds.Contains(ecoCircle.TenantId)
                    || (ecoCircle.TenantAssociations != null && ecoCircle.TenantAssociations.Any(y => accessibleTenantIds.Contains(y.TenantId)));

                if (!isAccessible)
                    throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // A missing id yields null rather than an exception.
            if (ecoCircle == null)
                return null;

            return (await ResolveDependencies(ecoCircle)).FirstOrDefault();
        }

        public async Task<IEcoCircle[]> GetByName(string tenantId, string name)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            string[] hierarchyBranchIds = await this._tenantDomainService.GetHierarchyBranchIds(tenantId);
            // Matches the exact, case-sensitive name among circles owned inside the hierarchy; an
            // empty result throws a not-found exception instead of returning an empty array.
            EcoCircle[] ecoCircles = await Repository.Find(tenantId, x => x.Name == name && hierarchyBranchIds.Contains(x.TenantId), x => x.Name);
            if (ecoCircles == null || ecoCircles.Length == 0)
                throw new TESSALinkNotFoundException($"FormType {name} was not found.");

            return await ResolveDependencies(ecoCircles);
        }

        public async Task RemoveById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // The circle is loaded first so its asset ids are known; its assets are detached
            // before the circle itself is removed.
            EcoCircle entity = await Repository.FindById(tenantId, id);

            // Removes reference link to ecocircle in assets
            await CleanUpAssetsEcoCircle(tenantId, entity.AssetIds);

            await Repository.Remove(tenantId, id);
        }

        public async Task<IEcoCircle[]> Search(string tenantId, SearchCriteria<EcoCircle> searchCriteria, bool recursive = false)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // The caller's criteria are optional; with null, only the tenant items added below
            // form the filter.
            SearchCriteriaExpressionBuilder<EcoCircle> expression = new SearchCriteriaExpressionBuilder<EcoCircle>();
            if (searchCriteria != null)
                expression = expression.AddSearchCriteria(searchCriteria);

            //we need to use both child and parent tenantids in handling search excludes tenants in op hierarchy
            string[] tenantIds = (await this._tenantDomainService.GetBranches(tenantId, recursive))
                .Select(x => x.Id)
                .ToArray();
            // Both items use the same branch ids. The association item is joined with And and the
            // owner item with Or, so the owning tenant is an alternative to the association match.
            expression = expression.AddSearchCriteriaItem("tenantAssociations", SearchCriteriaOperation.In, tenantIds, SearchCriteriaCondition.And);
            expression = expression.AddSearchCriteriaItem("tenantId", SearchCriteriaOperation.In, tenantIds, SearchCriteriaCondition.Or);

            EcoCircle[] ecoCircles = await Repository.Find(expression.Build(), x => x.Name);
            return await ResolveDependencies(ecoCircles);
        }

        public async Task<IEcoCircle> Update(string tenantId, string id, IEcoCircle ecoCircle)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // The name check passes Tenant.Any but filters on the owning tenantId, using the same
            // trimmed, case-insensitive comparison as CreateNew.
            if (await Repository.CheckForDuplicates(Tenant.Any, id, x => x.TenantId == tenantId && x.Name.ToLower().Trim() == ecoCircle.Name.ToLower().Trim()))
                throw new TESSALinkException($"Eco Circle {ecoCircle.Name} already exists.");

            if (await Repository.CheckForDuplicates(tenantId, id, x => x.AssetIds.Any(y => ecoCircle.AssetIds.Contains(y))))
                throw new TESSALinkException("One or more assets are already part of another(s) EcoCircle(s).");

            EcoCircle existingEcoCircle = (await Repository.FindById(tenantId, id));

            // Released assets are computed before Update overwrites the list: existing [a1, a2,
            // a3] and incoming [a2, a4] give [a1, a3].
            string[] assetsToCleanUp = existingEcoCircle.AssetIds
                .Where((n) => !ecoCircle.AssetIds.Contains(n))
                .ToArray();

            existingEcoCircle = existingEcoCircle.Update(ecoCircle);
            // The circle is saved before the released assets are cleared, so the new asset list is
            // already stored if the cleanup fails.
            await Repository.Update(tenantId, existingEcoCircle.Id, existingEcoCircle);

            // Removes reference link to ecocircle in assets that were removed
            await CleanUpAssetsEcoCircle(tenantId, assetsToCleanUp);

            return (await ResolveDependencies(existingEcoCircle)).FirstOrDefault();
        }

        private async Task CleanUpAssetsEcoCircle(string tenantId, params string[] assetIds)
        {
            // Null or empty input is a no-op, so an empty release list makes no service call.
            if (assetIds != null && assetIds.Any())
            {
                IAsset[] assets = await _assetDomainService.GetByIds(tenantId, assetIds, true, false, false);

                foreach (Asset privateAsset in assets)
                {
                    // An empty eco circle id detaches the asset, and each asset is saved under its
                    // own TenantId rather than under the tenantId passed in.
                    privateAsset.SetEcoCircleId(string.Empty);
                    await _assetDomainService.Update(privateAsset.TenantId, privateAsset.Id, privateAsset, false, true, true);
                }
            }
        }

        private async Task<IEcoCircle[]> ResolveDependencies(params IEcoCircle[] ecoCircles)
        {
            // All tenants are loaded once per call and reused for both the owner join and the
            // participant lookups.
            ITenant[] allTenants = await this._tenantDomainService.GetAll();

            ecoCircles = ecoCircles
                .GroupJoin(allTenants,
                    ecoCircle => ((EcoCircle)ecoCircle).TenantId,
                    tenant => tenant.Id,
                    (ecoCircle, tenants) =>
                    {
                        // A circle whose owner matches no tenant is returned unchanged, without a
                        // tenant name.
                        if (!tenants.Any())
                            return ecoCircle;

                        // SingleOrDefault throws if two tenants share the id; the name shown is
                        // the owner's corporate contact name.
                        return (EcoCircle)((EcoCircle)ecoCircle).SetTenantName(tenants.SingleOrDefault().CorporateContact.Name);
                    })
                .ToArray();

            foreach (EcoCircle ecoCircle in ecoCircles.Where(n => n.TenantAssociations != null && n.TenantAssociations.Length > 0))
            {
                // Each participant becomes a pair of its share settings and its tenant wrapped in
                // EcoCircleTenant; SingleOrDefault hands null to the wrapper when no tenant has
                // that id. Circles without associations keep TenantNameAssociations as it was.
                ecoCircle.TenantNameAssociations = ecoCircle.TenantAssociations
                    .Select(x => new EcoCircleTenantAssociation
                    {
                        ShareSettings = x.ShareSettings,
                        Tenant = new EcoCircleTenant(allTenants.SingleOrDefault(y => y.Id == x.TenantId))
                    }).ToArray();
            }

            return ecoCircles;
        }
    }
}
