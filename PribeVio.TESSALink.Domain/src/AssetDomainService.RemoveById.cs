/*
 * Deletes one asset only after access and dependency checks. The given tenant must be in the
 * current user's branch hierarchy, and the asset's TenantId or OwnerId must be among that tenant's
 * hierarchy branch ids. No child asset, form or workflow may reference the asset. When all checks
 * pass, the asset is taken out of asset lists first and then removed under its own TenantId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Workflows;

namespace PribeVio.TESSALink.Domain
{
    public partial class AssetDomainService : DomainService<Asset, AssetProjection>, IAssetDomainService
    {
        public async Task RemoveById(string tenantId, string id)
        {
            if (await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId) == false)
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // get the asset
            var asset = await Repository.FindById(Tenant.Any, id);
            
            // determine which tenant ids should be checked for dependent records
            var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
            // Either the asset's tenant or its owner being in the hierarchy is enough to pass this
            // check.
            if (!hierarchyBranchIds.Contains(asset.TenantId) && !hierarchyBranchIds.Contains(asset.OwnerId))
                throw new TESSALinkException("This Asset cannot be deleted because you do not have access.");

            var relatedTenants = await _tenantDomainService.GetCustomersBranchesAndEcoCircleParticipants(tenantId);
            // Dependent forms and workflows are searched under the requested tenant together with
            // its customers, branches and eco circle participants.
            var relatedTenantIds = new List<string> { tenantId };
            relatedTenantIds.AddRange(relatedTenants.Select(x => ((Tenant)x).Id).ToList());

            // a dependent record is a child of this asset or a form or workflow associated with the asset
            var anyDependentRecords =
                    await Repository.Exists(n => n.ParentId == id) ||
                    await UnitOfWork.GetRepository<Form>().Exists(n => n.Asset.Id == id && relatedTenantIds.Contains(n.TenantId)) ||
                    await UnitOfWork.GetRepository<Workflow>().Exists(n => n.Asset.Id == id && relatedTenantIds.Contains(n.TenantId));

            // The || chain stops at the first query that finds a record. The child asset query has
            // no tenant filter, while forms and workflows are limited to the related tenant ids.
            if (anyDependentRecords)
                throw new TESSALinkException("This Asset cannot be deleted because it is associated with one or more dependent records.");

            // remove the asset from asset lists
            await _assetListDomainService.RemoveAssetFromLists(null, id);

            // remove the asset
            await Repository.Remove(asset.TenantId, id);
        }
    }
}
