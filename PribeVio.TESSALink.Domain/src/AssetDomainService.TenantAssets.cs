/*
 * Returns the assets visible for a tenant's branch hierarchy, after rejecting any tenant outside
 * the caller's own branch hierarchy with a TESSALinkException. Both methods expand the tenant to
 * its hierarchy branch ids and match assets by holding tenant or owner. GetAssets also includes
 * assets placed in eco circles tied to the hierarchy. The two methods pass different flags to
 * ResolveDependencies.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Dashboard;
using PribeVio.TESSALink.Model.EcoCircles;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public partial class AssetDomainService : DomainService<Asset, AssetProjection>, IAssetDomainService
    {
        public async Task<IAsset[]> GetAssets(string tenantId)
        {
            // The access check runs before any query, so a rejected caller never reaches the
            // repositories.
            bool isMyHierarchy = await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false);

            if (!isMyHierarchy)
                throw new TESSALinkException("You do not have access to this tenant's data.");

            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            var ecoCircles = await UnitOfWork.GetRepository<EcoCircle>().Find(x => hierarchyBranchIds.Contains(x.TenantId) || x.TenantAssociations.Any(y => tenantId.Contains(y.TenantId)), x => x.Name);

            // Only the ids are kept, so the asset query can test membership by EcoCircleId.
            var ecoCircleIds = ecoCircles.Select(x => x.Id).ToArray();

            var result = await Repository.Find(x => hierarchyBranchIds.Contains(x.TenantId) || hierarchyBranchIds.Contains(x.OwnerId) || ecoCircleIds.Contains(x.EcoCircleId), GetSortCriteria());

            return await ResolveDependencies(true, result);

        }

        /// <summary>
        /// The assets held or owned by the tenant's branch hierarchy.
        /// </summary>
        public async Task<IAsset[]> GetAll(string tenantId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            // Unlike GetAssets, eco circle membership is ignored here.
            var result = await Repository.Find(x => hierarchyBranchIds.Contains(x.TenantId) || hierarchyBranchIds.Contains(x.OwnerId), GetSortCriteria());

            return await ResolveDependencies(false, result);
        }
    }
}
