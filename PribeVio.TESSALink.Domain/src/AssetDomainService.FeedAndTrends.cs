/*
 * Builds dashboard figures for one tenant's assets: month-by-month counts of created, expiring and
 * scrapped assets, and a summary of due and overdue assets and open jobs. Both methods first check
 * that the tenant is on the caller's branch hierarchy, without recursion, and throw before reading
 * any data if it is not.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Ignite = PribeVio.Ignite;

using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Dashboard;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tasks;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Workflows;

namespace PribeVio.TESSALink.Domain
{
    public partial class AssetDomainService : Ignite.DomainService<Asset, AssetProjection>, IAssetDomainService
    {
        public async Task<AssetFeed> GetAssetFeed(string tenantId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // An asset matches when the tenant either holds it or owns it, and all three feeds
            // below are built from this one list.
            var assets = await Repository.Find(n => n.TenantId == tenantId || n.OwnerId == tenantId);

            // Each asset falls into the bucket for the first day of its creation month. An asset
            // created on the 17th and one created on the 2nd of the same month share a key and
            // give one item with Count 2. That item is labelled with the current culture's short
            // month name and year. Ordering on the DateTime key keeps the months in time order,
            // which sorting the label text would not.
            var assetsFeed = assets
                .Where(n => n.CreationDate != null)
                .GroupBy(n => new DateTime(n.CreationDate.Value.Year, n.CreationDate.Value.Month, 1))
                .OrderBy(n => n.Key.Date)
                .Select(n => new AssetFeedItem() { Count = n.Count(), Date = n.Key.ToString("MMM yyyy") });

            // The upper bound is six months from today's UTC date and there is no lower bound, so
            // assets that have already expired are counted too.
            var expiredAssetsFeed = assets
                .Where(n => n.ExpiryDate.HasValue && n.ExpiryDate.Value.Date <= DateTime.UtcNow.AddMonths(6).Date)
                .GroupBy(n => new DateTime(n.ExpiryDate.Value.Year, n.ExpiryDate.Value.Month, 1))
                .OrderBy(n => n.Key.Date)
                .Select(n => new AssetFeedItem() { Count = n.Count(), Date = n.Key.ToString("MMM yyyy") });

            // Scrapped assets are grouped by the month of the first entry in their status log.
            // First throws if a scrapped asset's log is empty, and Value throws if that entry has
            // no date.
            var scrappedAssetsFeed = assets
                .Where(n => n.CurrentStatus == AssetStatusType.Scrapped)
                .GroupBy(n => new DateTime(n.StatusLog.First().Date.Value.Year, n.StatusLog.First().Date.Value.Month, 1))
                .OrderBy(n => n.Key.Date)
                .Select(n => new AssetFeedItem() { Count = n.Count(), Date = n.Key.ToString("MMM yyyy") });


            return new AssetFeed()
            {
                Assets = assetsFeed.ToArray(),
                ExpiredAssets = expiredAssetsFeed.ToArray(),
                ScrappedAssets = scrappedAssetsFeed.ToArray()
            };
        }

        public async Task<AssetTrends> GetAssetTrends(string tenantId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var emptyArray = new AssetSchedule[0];
            // Only assets whose Schedules is not null are read, and Tenant.Any is passed to Find
            // alongside the filter.
            var assets = await Repository
                .Find(Tenant.Any, n => (n.TenantId == tenantId || n.OwnerId == tenantId) && n.Schedules != null && n.Schedules != emptyArray);

            // Forms and workflows are matched on TenantId only, and their in-progress and total
            // counts are added together to give the job figures.
            var forms = await UnitOfWork.GetRepository<Form>().Find(n => n.TenantId == tenantId);
            var workflows = await UnitOfWork.GetRepository<Workflow>().Find(n => n.TenantId == tenantId);
            
            // Asset stats
            return new AssetTrends()
            {
                AssetsDue = assets.Where(n => n.Schedules.Any(x => x.DueStatus == Ignite.DueStatus.Due)).Count(),
                AssetsOverdue = assets.Where(n => n.Schedules.Any(x => x.DueStatus == Ignite.DueStatus.Overdue)).Count(),
                AssetsTotal = assets.Count(),

                InProgressJobs = forms.Where(n => n.Status == FormStatus.InProgress).Count() + workflows.Where(n => n.Status == WorkflowStatus.InProgress).Count(),
                JobsTotal = forms.Count() + workflows.Count(),
            };
        }
    }
}
