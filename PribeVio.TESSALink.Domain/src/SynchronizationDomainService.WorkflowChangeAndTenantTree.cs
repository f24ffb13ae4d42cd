/*
 * Builds file and document versions for themes, users and workflows, and walks the tenant
 * relationship graph held in an in-memory Tenant array. The file helpers turn logo and signature
 * references into FileVersion entries keyed by the owning record and its TenantId.
 * GetWorkflowChange wraps workflows, with their assets' metadata, in a Change.
 * InternalGetParentTenants climbs through CustomerOf and head-office Branches links, and
 * InternalGetTenants builds on it to collect the related set around one tenant, descending into
 * the branches of head offices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.Users;

namespace PribeVio.TESSALink.Domain;

public partial class SynchronizationDomainService : DomainService, ISynchronizationDomainService
{
    /// <summary>
    /// The result lists every banner logo first, then, per distinct TenantId, that tenant's report
    /// header logos followed by its footer logos. Logos without an InternalName are skipped, and
    /// repeated names are kept.
    /// </summary>
    private Ignite.Domain.Synchronization.FileVersion[] GetThemeFilesInternalName(params Theme[] themes)
    {
        var list = new List<Ignite.Domain.Synchronization.FileVersion>();

        var hostThemes = themes.Where(x => x.BannerLogo != null && !String.IsNullOrEmpty(x.BannerLogo.InternalName))
                               .Select(x => Ignite.Domain.Synchronization.FileVersion.CreateNew(x, x.TenantId, x.BannerLogo.InternalName))
                               .ToArray();

        if (hostThemes != null && hostThemes.Any())
            list.AddRange(hostThemes);

        foreach (var tenantId in themes.Select(x => x.TenantId).Distinct())
        {
            var tenantLogos = themes.Where(theme => theme.TenantId == tenantId && theme.ReportTemplate != null && theme.ReportTemplate.Any())
                                    .SelectMany(theme => theme.ReportTemplate.Where(reportTemplate => reportTemplate.ReportHeaderLogo != null && !String.IsNullOrEmpty(reportTemplate.ReportHeaderLogo.InternalName))
                                                                             .Select(y => Ignite.Domain.Synchronization.FileVersion.CreateNew(theme, theme.TenantId, y.ReportHeaderLogo.InternalName)))
                                    .ToArray();

            if (tenantLogos != null && tenantLogos.Any())
                list.AddRange(tenantLogos);

            var tenantFooterLogos = themes.Where(theme => theme.TenantId == tenantId && theme.ReportTemplate != null && theme.ReportTemplate.Any())
                .SelectMany(theme => theme.ReportTemplate.Where(reportTemplate => reportTemplate.ReportFooterLogo != null && !String.IsNullOrEmpty(reportTemplate.ReportFooterLogo.InternalName))
                                                         .Select(y => Ignite.Domain.Synchronization.FileVersion.CreateNew(theme, theme.TenantId, y.ReportFooterLogo.InternalName)))
                .ToArray();

            if (tenantFooterLogos != null && tenantFooterLogos.Any())
                list.AddRange(tenantFooterLogos);
        }

        return list.ToArray();
    }

    /// <summary>
    /// Users whose SignatureImage is missing or has an empty InternalName contribute nothing.
    /// </summary>
    private Ignite.Domain.Synchronization.FileVersion[] GetUserFilesInternalName(User[] users)
    {
        var list = new List<Ignite.Domain.Synchronization.FileVersion>();

        var userSignatures = users.Where(x => x.SignatureImage != null && !String.IsNullOrEmpty(x.SignatureImage.InternalName))
                                  .Select(x => Ignite.Domain.Synchronization.FileVersion.CreateNew(x, x.TenantId, x.SignatureImage.InternalName))
                                  .ToArray();

        if (userSignatures != null && userSignatures.Any())
            list.AddRange(userSignatures);

        return list.ToArray();
    }

    /// <summary>
    /// Returns null only for a null or empty array; otherwise each workflow yields one document
    /// revision, so a change is always built. fileInternalNames is never filled, so the change
    /// holds no file versions.
    /// </summary>
    private async Task<Ignite.Domain.Synchronization.Change?> GetWorkflowChange(string tenantId, params Model.Workflows.Workflow[] workflows)
    {
        if (workflows == null || !workflows.Any())
            return null;

        Ignite.Domain.Synchronization.Change? change = null;

        var documentRevisions = new List<Ignite.Domain.Synchronization.DocumentVersion>();
        var fileInternalNames = new List<Ignite.Domain.Synchronization.FileVersion>();

        var assetIds = workflows.Select(x => x.Asset.Id).Distinct();
        // Assets are loaded in tenantId's scope. Example: three workflows on assets A, A and B
        // load A and B once and give three revisions; a workflow whose asset is not found there
        // gets null metadata.
        var assets = await UnitOfWork.GetRepository<Model.Assets.Asset>().FindByIds<Model.Assets.Asset>(tenantId, assetIds.ToArray(), nameof(GetWorkflowChange));

        var workflowRevisions = workflows.Select(x => Ignite.Domain.Synchronization.DocumentVersion.CreateNew(x, assets.FirstOrDefault(y => y.Id == x.Asset.Id)?.GetMetadata()));
        documentRevisions.AddRange(workflowRevisions);

        if (documentRevisions.Any() || fileInternalNames.Any())
            change = Ignite.Domain.Synchronization.Change.CreateNew(tenantId, documentRevisions, fileInternalNames);

        return change;
    }

    /// <summary>
    /// The result starts with the tenant itself, or is empty when tenantId is not in tenants.
    /// </summary>
    private Model.Tenants.Tenant[] InternalGetParentTenants(string tenantId, Model.Tenants.Tenant[] tenants)
    {
        var list = new List<Model.Tenants.Tenant>();

        var tenant = tenants.FirstOrDefault(x => x.Id == tenantId);

        if (tenant == null)
            return list.ToArray();

        list.Add(tenant);

        // CustomerOf may be null here, in which case the tenant found contributes no
        // customer-of tenants.
        var customerOfs = tenants.Where(x => tenant.CustomerOf != null && tenant.CustomerOf.Contains(x.Id));
        list.AddRange(customerOfs);

        // Head offices are the tenants that list tenantId in Branches; each is added and then
        // climbed from recursively, which also adds its own customer-of tenants. Example: if B is
        // a branch of H and H a branch of G, the result is B, B's customer-of tenants, H, H's
        // customer-of tenants and G, with duplicates removed by Distinct.
        var headOffices = tenants.Where(x => x.Branches != null && x.Branches.Any() && x.Branches.Contains(tenantId));
        list.AddRange(headOffices);

        foreach (var item in headOffices)
        {
            var parentTenantId = item.Id;
            var parentTenants = this.InternalGetParentTenants(parentTenantId, tenants);
            list.AddRange(parentTenants);
        }

        return list.Distinct().ToArray();
    }

    /// <summary>
    /// When tenant is passed it is used as is, but the customer and parent lookups still go by
    /// tenantId.
    /// </summary>
    private Model.Tenants.Tenant[] InternalGetTenants(string tenantId, Model.Tenants.Tenant[] tenants, Model.Tenants.Tenant? tenant = null)
    {
        var list = new List<Model.Tenants.Tenant>();

        if (tenant == null)
        {
            tenant = tenants.FirstOrDefault(x => x.Id == tenantId);
            if (tenant == null)
                return list.ToArray();
        }

        list.Add(tenant);

        var customerOfs = tenants.Where(x => tenant.CustomerOf != null && tenant.CustomerOf.Any(n => n == x.Id)).ToList();
        list.AddRange(customerOfs);

        var customers = tenants.Where(x => x.CustomerOf != null && x.CustomerOf.Any() && x.CustomerOf.Contains(tenantId));
        list.AddRange(customers);

        var parentTenants = this.InternalGetParentTenants(tenantId, tenants);
        list.AddRange(parentTenants);

        // Only head offices descend further. Each branch is expanded by a recursive call, and
        // unlicensed tenants that are customers of that branch are added.
        if (tenant.IsHeadOffice)
        {
            var branchTenants = tenants.Where(x => tenant.Branches != null && tenant.Branches.Any() && tenant.Branches.Contains(x.Id));
            list.AddRange(branchTenants);

            foreach (var item in branchTenants)
            {
                var branchId = item.Id;
                var tenantsOf = this.InternalGetTenants(branchId, tenants);
                list.AddRange(tenantsOf);

                var nonInitiatedTenants = tenants.Where(x => !x.IsLicensed && x.CustomerOf != null && x.CustomerOf.Any() && x.CustomerOf.Contains(branchId));
                list.AddRange(nonInitiatedTenants);
            }
        }

        return list.Distinct().ToArray();
    }
}
