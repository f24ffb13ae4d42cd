/*
 * Builds dashboard statistics, scoped asset queries, a downloadable asset report and the create,
 * update, attachment and tag operations for assets. The dashboard methods start from a fixed
 * string predicate, wrap the caller's filter fragment into it through AppendClause, and fill its
 * two placeholders with the lateral tenant ids and the field user's branch ids. The query methods
 * first check authorizationContext.AllowAccessAsync where a tenant id is passed, then narrow
 * context.Assets by tenant, eco circle and branch, apply ApplyWhereClause, and sort in memory with
 * SortBy. The write methods chain three CreateDomainTaskAsync stages: produce the asset, convert
 * it to a view model through Relationship, then upload through Synchronize.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Dashboard;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Reports.Assets;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.WebApi.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Locations;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Domain
{
    public partial class AssetDomainService : DomainService<Asset, AssetProjection>, IAssetDomainService
    {
        /// <summary>
        /// Gets the dashboard statistics for new assets.
        /// </summary>
        /// <param name="filters">The database vendor agnostic string of asset filters.</param>
        public override async Task<IStatistic[]> GetDashboardStatisticsAsync(string filters)
        {
            // {0} takes the parenthesised tenant list and {1} takes the branch ids. Only the first
            // branch id gets the "0x" written here; string.Join(",0x", ...) below gives every
            // later id the same prefix, so ids A and B become "0xA,0xB".
            var where = @"[Deleted] = 0 AND [TenantId] in  {0} and [Hierarchy.Branch.Id] IN(0x{1})";

            // Passed by reference to AppendClause, so the call may change it; it starts at zero
            // for the single appended clause.
            var parameterPlaceholder = 0;

            var tenantIds = await GetLateralTenantIdsAsync();
            var tenantsClause = string.Empty;

            // Gives each tenant id a "0x" prefix and separates them with commas, so T1, T2 give
            // "0xT1,0xT2". With no lateral tenants the string stays empty and the clause becomes
            // "()".
            foreach (var tenantId in tenantIds)
                tenantsClause += (tenantsClause == String.Empty ? "" : ",") + "0x" + tenantId;

            // The doubled braces are literal braces in the interpolated string. The caller's
            // filters are pasted raw inside a JSON array, so the value must be a comma-separated
            // list of filter objects or empty. The outer object joins the group with " AND ( " and
            // closes it with " ) ".
            var contents = $@"{{""operator"":"" AND ( "", ""filters"":[{{""operator"":"""", ""filters"":[{filters}]}}],""conjunction"":"" AND ( "",""closure"":"" ) ""}}";
            // The lambda wraps each generated condition in parentheses before it is appended to
            // the fixed predicate.
            var whereExtended = @where.AppendClause(contents, now => $" ( {now} ) ", ref parameterPlaceholder);
            var hierarchyBranchIds = await GetFieldUserHierarchyBranchIdsAsync();
            // Only assets with a creation date take part, because the grouping below reads
            // CreationDate.Value. The string Where gets the two format arguments for the
            // placeholders in whereExtended.
            var newAssets = context.Assets.Where(n => n.CreationDate != null)
                .Where(whereExtended, string.Format("({0})", tenantsClause), string.Join(",0x", hierarchyBranchIds));

            // The key is the first day of the creation month, so assets created on the 3rd and the
            // 17th of the same month fall into one group.
            var results = newAssets.GroupBy(n => new DateTime(n.CreationDate.Value.Year, n.CreationDate.Value.Month, 1));
            // Months are ordered ascending and Take(12) keeps the twelve earliest months that have
            // assets. Each group becomes a count plus a label such as "Mar 2021", formatted with
            // the current culture.
            var data = results.OrderBy(n => n.Key.Date).Take(12).Select(n => new AssetFeedItem()
            {
                Count = n.Count(),
                Date = n.Key.ToString("MMM yyyy")
            });

            // The query runs here. Until now every step was deferred.
            return data.ToArray();
        }

        /// <summary>
        /// Gets the dashboard statistics for expiring assets.
        /// </summary>
        /// <param name="filters">The database vendor agnostic string of asset filters.</param>
        public override async Task<IStatistic[]> GetDashboardStatistics(string filters)
        {
            // The same predicate template as the new-assets statistic, with the tenant and branch
            // placeholders filled the same way.
            var where = @"[Deleted] = 0 AND [TenantId] in  {0} and [Hierarchy.Branch.Id] IN(0x{1})";
            var parameterPlaceholder = 0;

            var tenantIds = await GetLateralTenantIdsAsync();
            var tenantsClause = string.Empty;

            foreach (var tenantId in tenantIds)
                tenantsClause += (tenantsClause == String.Empty ? "" : ",") + "0x" + tenantId;

            // The caller's filters are wrapped into one AND group, exactly as in the new-assets
            // statistic.
            var contents = $@"{{""operator"":"" AND ( "", ""filters"":[{{""operator"":"""", ""filters"":[{filters}]}}],""conjunction"":"" AND ( "",""closure"":"" ) ""}}";
            var whereExtended = @where.AppendClause(contents, now => $" ( {now} ) ", ref parameterPlaceholder);

            var hierarchyBranchIds = await GetFieldUserHierarchyBranchIdsAsync();
            // The tenant, branch and caller filters are applied before the expiry filter below.
            var gt = this.context.Assets
                .Where(whereExtended, string.Format("({0})", tenantsClause), string.Join(",0x", hierarchyBranchIds));

            // This keeps every asset whose expiry date is on or before the date six months after
            // the current UTC date, so assets that have already expired are counted too.
            var filtered = gt.Where(n => n.ExpiryDate != null && n.ExpiryDate.Value.Date <= DateTime.UtcNow.AddMonths(6).Date);

            // Groups by expiry month. As above, the twelve earliest months are kept after the
            // ascending sort.
            var results = filtered.GroupBy(n => new DateTime(n.ExpiryDate.Value.Year, n.ExpiryDate.Value.Month, 1));
            var data = results.OrderBy(n => n.Key.Date).Take(12).Select(n => new AssetFeedItem()
            {
                Count = n.Count(),
                Date = n.Key.ToString("MMM yyyy")
            });

            return data.ToArray();
        }

        /// <summary>
        /// Gets the dashboard statistics for retired assets.
        /// </summary>
        /// <param name="filters">The database vendor agnostic string of asset filters.</param>
        public override async Task<IStatistic[]> GetRetiredDashboardStatisticsAsync(string filters)
        {
            // The same predicate template. Its placeholders are filled from the lateral tenant ids
            // and the field user's branch ids.
            var where = @"[Deleted] = 0 AND [TenantId] in  {0} and [Hierarchy.Branch.Id] IN(0x{1})";
            var parameterPlaceholder = 0;

            var tenantIds = await GetLateralTenantIdsAsync();
            var tenantsClause = string.Empty;

            foreach (var tenantId in tenantIds)
                tenantsClause += (tenantsClause == String.Empty ? "" : ",") + "0x" + tenantId;

            var contents = $@"{{""operator"":"" AND ( "", ""filters"":[{{""operator"":"""", ""filters"":[{filters}]}}],""conjunction"":"" AND ( "",""closure"":"" ) ""}}";
            var whereExtended = @where.AppendClause(contents, now => $" ( {now} ) ", ref parameterPlaceholder);

            var hierarchyBranchIds = await GetFieldUserHierarchyBranchIdsAsync();
            // Only assets whose current status is Retired are counted. Their filtering matches the
            // other two statistics.
            var filtered = this.context.Assets.Where(n => n.CurrentStatus == AssetStatusType.Retired)
               .Where(whereExtended, string.Format("({0})", tenantsClause), string.Join(",0x", hierarchyBranchIds));

            // The month key comes from the Date of the first entry in StatusLog, taken in the
            // order the log is stored. It does not come from a creation or expiry date.
            var results = filtered.GroupBy(n => new DateTime(n.StatusLog.First().Date.Value.Year, n.StatusLog.First().Date.Value.Month, 1));
            var data = results.OrderBy(n => n.Key.Date).Take(12).Select(n => new AssetFeedItem()
            {
                Count = n.Count(),
                Date = n.Key.ToString("MMM yyyy")
            });

            return data.ToArray();
        }

        /// <summary>
        /// Counts inspection schedules by due status for the lateral tenants. It ignores caller
        /// filters and branch restrictions.
        /// </summary>
        public override async Task<IStatistic[]> GetFormsDashboardStatisticsAsync()
        {
            // Lateral tenant ids bound the assets whose schedules are counted.
            var tenantIds = await GetLateralTenantIdsAsync();
            // The join against non-deleted assets of those tenants acts only as a filter, because
            // it projects the asset Id alone and returns the schedule. Schedules without a plan
            // end date are excluded. Each of the three counts runs as its own query.
            var pastDue = this.context.Schedules.Where(n => n.Plan.EndDate != null).Join(this.context.Assets.Where(n => tenantIds.Contains(n.TenantId) && n.Deleted == false).Select(n => new { Id = n.Id }), n => n.AssetId, n => n.Id, (n, a) => n).Count(n => DueStatus.PastDue == n.DueStatus);
            var scheduled = this.context.Schedules.Where(n => n.Plan.EndDate != null).Join(this.context.Assets.Where(n => tenantIds.Contains(n.TenantId) && n.Deleted == false).Select(n => new { Id = n.Id }), n => n.AssetId, n => n.Id, (n, a) => n).Count(n => DueStatus.Pending == n.DueStatus);
            var dueNow = this.context.Schedules.Where(n => n.Plan.EndDate != null).Join(this.context.Assets.Where(n => tenantIds.Contains(n.TenantId) && n.Deleted == false).Select(n => new { Id = n.Id }), n => n.AssetId, n => n.Id, (n, a) => n).Count(n => DueStatus.Active == n.DueStatus);
            // The total counts only these three statuses. Each item carries it, so a consumer can
            // show Value as a share of Total.
            var total = scheduled + dueNow + pastDue;

            var data = new List<FormsDashboardItem>()
            {
                new FormsDashboardItem() { Label = "Inspections Past Due", Value = pastDue, Total = total },
                new FormsDashboardItem() { Label = "Inspections Scheduled", Value = scheduled, Total = total },
                new FormsDashboardItem() { Label = "Inspections Due Now", Value = dueNow, Total = total }
            };

            return data.ToArray();
        }

        /// <summary>
        /// Counts work orders, meaning form groups, by form status for the non-deleted assets of
        /// the lateral tenants.
        /// </summary>
        public override async Task<IStatistic[]> GetWorkOrdersDashboardStatisticsAsync()
        {
            var tenantIds = await GetLateralTenantIdsAsync();
            // The asset ids are loaded into an array first and then used in Contains by the three
            // form queries.
            var assetIds = this.context.Assets.Where(n => tenantIds.Contains(n.TenantId) && n.Deleted == false).Select(n => n.Id).ToArray();

            // Forms with no GroupPriority are excluded. Distinct runs over group id, priority,
            // name, description and scheduled date, then grouping by group id counts each work
            // order once. For example, three forms in one group spread over two scheduled dates
            // give two distinct rows but a count of one.
            var past = this.context.Forms.AsNoTracking().Where(n => assetIds.Contains(n.AssetId) && n.GroupPriority != null).Where(n => n.Status == FormStatus.PastDue).Select(n => new { WorkOrderId = n.GroupId, n.GroupPriority, n.GroupName, n.GroupDescription, n.ScheduledDate }).Distinct().GroupBy(n => n.WorkOrderId).Count();
            var scheduled = this.context.Forms.AsNoTracking().Where(n => assetIds.Contains(n.AssetId) && n.GroupPriority != null).Where(n => n.Status == FormStatus.Scheduled).Select(n => new { n.GroupId, n.GroupPriority, n.GroupName, n.GroupDescription, n.ScheduledDate }).Distinct().GroupBy(n => n.GroupId).Count();
            var dueNow = this.context.Forms.AsNoTracking().Where(n => assetIds.Contains(n.AssetId) && n.GroupPriority != null).Where(n => n.Status == FormStatus.Active).Select(n => new { n.GroupId, n.GroupPriority, n.GroupName, n.GroupDescription, n.ScheduledDate }).Distinct().GroupBy(n => n.GroupId).Count();
            // The total is the sum of the three status counts only. Forms in other statuses are
            // not included.
            var total = past + scheduled + dueNow;

            var data = new List<FormsDashboardItem>()
            {
                new FormsDashboardItem() { Label = "Work Orders Past Due", Value = past, Total = total },
                new FormsDashboardItem() { Label = "Work Orders Scheduled", Value = scheduled, Total = total },
                new FormsDashboardItem() { Label = "Work Orders Due Now", Value = dueNow, Total = total }
            };

            return data.ToArray();
        }

        /// <summary>
        /// Gets the total number of assets for the specified tenant.
        /// </summary>
        /// <param name="tenantId">The id of the current tenant.</param>
        /// <returns>Returns an integer containing the asset count.</returns>
        public override async Task<int> GetCountAsync(string tenantId)
        {
            // Access to the requested tenant is checked before any data is read. A refusal throws
            // SecurityException.
            if (!await authorizationContext.AllowAccessAsync(tenantId))
                throw new SecurityException();

            // Eco circle ids are matched against Hierarchy.Room.Id and field user branch ids
            // against Hierarchy.Branch.Id, both ignoring case.
            var ecoCircleIds = await GetEcoCircleIdsAsync();
            var hierarchyBranchIds = await GetFieldUserHierarchyBranchIdsAsync();

            // Counts non-deleted assets of this tenant that fall in the user's eco circles and
            // branches.
            var total = context.Assets.Where(n => n.TenantId == tenantId && n.Deleted == false && ecoCircleIds.Contains(n.Hierarchy.Room.Id, StringComparer.OrdinalIgnoreCase) && hierarchyBranchIds.Contains(n.Hierarchy.Branch.Id, StringComparer.OrdinalIgnoreCase)).Count();

            return total;
        }

        /// <summary>
        /// Gets all non-deleted assets.
        /// </summary>
        public async Task<IAsset[]> GetAllAsync(string tenantId)
        {
            // Fails with SecurityException before querying when the user may not access the
            // tenant.
            if (!await authorizationContext.AllowAccessAsync(tenantId))
                throw new SecurityException();

            // These are the same eco circle and branch restrictions GetCountAsync uses, so the two
            // methods agree on which assets are visible.
            var ecoCircleIds = await GetEcoCircleIdsAsync();
            var hierarchyBranchIds = await GetFieldUserHierarchyBranchIdsAsync();

            //Apply security policy to constrain to the same tenant to which the user belongs.
            var data = context.Assets
                .Where(n => n.TenantId == tenantId && n.Deleted == false && ecoCircleIds.Contains(n.Hierarchy.Room.Id, StringComparer.OrdinalIgnoreCase) && hierarchyBranchIds.Contains(n.Hierarchy.Branch.Id, StringComparer.OrdinalIgnoreCase))
                .Select(AssetProjection.Parse).ToArray();

            // Each asset is returned as an AssetProjection. No paging is applied.
            return data;
        }

        /// <summary>
        /// Gets all the assets for the specified part number and lot number.
        /// </summary>
        public async Task<IAsset[]> GetAssetsByLotsAsync(string partNumber, params string[] lotNumbers)
        {
            //Constrain to user's tenant.
            var tenantId = authorizationContext.User.TenantId;

            // A missing part number is rejected with ArgumentOutOfRangeException, not
            // ArgumentNullException.
            if (string.IsNullOrEmpty(partNumber))
                throw new ArgumentOutOfRangeException(nameof(partNumber));

            // At least one lot number is required.
            if (lotNumbers == null || lotNumbers.Length == 0)
                throw new ArgumentOutOfRangeException(nameof(lotNumbers));

            // When no lateral tenants are returned, every tenant in the context is projected
            // instead, so CastTo below can still find tenant details.
            var currentList = await GetLateralTenantsAsync();
            if (currentList == null)
                currentList = (await context.Tenants.Select(Tenant.Project).ToArrayAsync());

            // Each lot number expands into the part number variants from
            // GenerateLotNumberVariants. Assets are then matched on PartNumber against all
            // variants, ignoring case.
            var pns = lotNumbers.SelectMany(n => GenerateLotNumberVariants(partNumber, n));

            // Assets are limited to the user's own tenant and to the single eco circle in
            // User.EcoCircleId. Each result is cast with its tenant record, or null when that
            // tenant is not in the list.
            var assets = context.Assets.Select(AssetProjection.Parse)
                .Where(n => n.TenantId == tenantId)
                .Where(n => n.Hierarchy.Room.Id == authorizationContext.User.EcoCircleId)
                .Where(n => pns.Contains(n.PartNumber, StringComparer.OrdinalIgnoreCase))
                .Select(n => n.CastTo(n.TenantId, currentList.FirstOrDefault(x => x.Id == n.TenantId)))
                .ToArray();

            return assets;
        }

        /// <summary>
        /// Gets a collection of non-deleted assets for the specified asset database IDs.
        /// </summary>
        public async Task<IAsset[]> GetAssetsByIdsAsync(params string[] ids)
        {
            //Constrain to user's tenant.
            var tenantId = authorizationContext.User.TenantId;

            // As in GetAssetsByLotsAsync, the lateral tenants fall back to all tenants when the
            // lookup returns null.
            var tenants = await GetLateralTenantsAsync();
            if (tenants == null)
                tenants = (await context.Tenants.Select(Tenant.Project).ToArrayAsync());
            // These are every eco circle the user holds, unlike the single EcoCircleId used for
            // lot searches.
            var ecoCircles = authorizationContext.User.EcoCircles.Items.Select(x => x.Id).ToArray();

            // Tenant and id filtering happen in the query. After AsEnumerable, the eco circle,
            // deletion and submission checks run in memory, so unsubmitted assets are never
            // returned even when their ids are requested.
            var assets = context.Assets.Where(n => n.TenantId == tenantId).Where(n => ids.Contains(n.Id, StringComparer.OrdinalIgnoreCase)).AsEnumerable()
                .Where(n => ecoCircles.Contains(n.Hierarchy.Room.Id, StringComparer.OrdinalIgnoreCase))
                .Where(n => n.Deleted == false && n.Submitted == true)
                .Select(n => n.CastTo(n.TenantId, tenants.FirstOrDefault(x => x.Id == n.TenantId)))
                .ToArray();

            // Assets whose ids do not match, or that fail any of these checks, are left out
            // silently rather than reported.
            return assets;
        }

        /// <summary>
        /// Gets the assets with associated schedule items for the specified date for the provided tenant id.
        /// </summary>
        public async Task<IAsset[]> GetAssetsByDateAsync(DateTime date, string tenantId)
        {
            // Delegates to SearchAsync with two filters: HasSchedules must be true, and a schedule
            // DueDate must equal the date. The date is compared as text from date.ToString(),
            // which depends on the current culture.
            var assets = await SearchAsync(tenantId, new SearchRequest()
            {
                PageSkip = 0,
                PageSize = 0,
                SearchText = string.Empty,
                SortBy = null,
                Filters = new SearchFilter[]
                {
                    new SearchFilter()
                    {
                        // Property names are built with nameof, so the filter keys follow renames
                        // of AssetProjection and AssetSchedule.
                        Property = nameof(AssetProjection.HasSchedules),
                        Operator = SearchOperator.Equals,
                        Value = bool.TrueString
                    },
                    new SearchFilter()
                    {
                        Property = $"{nameof(AssetProjection.Schedules)}.{nameof(AssetSchedule.DueDate)}",
                        Operator = SearchOperator.Equals,
                        Value = date.ToString()
                    }
                }
            });

            // The result is whatever SearchAsync returns for the tenant. No further filtering
            // happens here.
            return assets;
        }

        /// <summary>
        /// Gets all the labels (Part Number, Manufacturer Name, etc.) Related to asset associated
        /// with the assets property being queried.
        /// </summary>
        public virtual async Task<string[]> SearchAssetAttributesAsync<TResult>(string tenantId, SearchRequest request)
        {
            // Access to the tenant is checked before the query is built.
            if (!await authorizationContext.AllowAccessAsync(tenantId))
                throw new SecurityException();

            // Starts from non-deleted assets of the tenant through AssetsEfFilter. No eco circle
            // or branch restriction is applied here.
            var query = context.AssetsEfFilter(n => n.TenantId == tenantId && n.Deleted == false);

            //Apply filters.
            query = ApplyWhereClause(query, request);

            // Sorting happens in memory, so the query is materialised once a sort is requested.
            var items = query.AsEnumerable();

            // With no sort entries the items keep the order the query returned.
            if (request.SortBy != null && request.SortBy.Any())
            {
                var list = items.ToList();
                SortBy(list, request);
                items = list.AsEnumerable();
            }

            var results = items.AsQueryable();

            // Each result is reduced to request.SelectProperty and turned into text. Duplicates
            // are not removed.
            return results.Select(request.SelectProperty).AsEnumerable().Select(n => n.ToString()).ToArray();
        }

        public async Task<IAssetViewModel[]> GetViewModelsAsync()
        {
            // Lateral tenant ids limit both the forms looked at and the assets joined to them.
            var tenantIds = await GetLateralTenantIdsAsync();
            var assetIds = context.Assets.Where(n => tenantIds.Contains(n.TenantId)).Select(n => n.Id).ToArray();
            // For every asset with non-deleted forms, the last form by SubmissionDate is picked
            // and joined back to its asset projection. This yields one asset per asset that has
            // forms, in the order the forms were grouped.
            var assets = context.Forms.Where(n => n.Deleted == false && assetIds.Contains(n.AssetId)).AsEnumerable().GroupBy(n => n.AssetId).Select(g => g.OrderBy(n => n.SubmissionDate).Last()).Join(context.Assets.Where(n => tenantIds.Contains(n.TenantId)).Select(AssetProjection.Parse), n => n.AssetId, n => n.Id, (n, a) => a).ToArray();

            // When no lateral asset has a form, this falls back to the newest asset of each
            // related tenant.
            if (assets.Length == 0)
                return await GetLatestAssetPhotoByTenant();

            var viewModels = new List<IAssetViewModel>();
            var relationship = new PribeVio.TESSALink.DataAccess.DomainObjects.Relationship(context, Ecosystem);

            // The Relationship result is cast to IAssetViewModel, so GetTenantViewModel must
            // return that type for these arguments.
            foreach (var asset in assets)
                viewModels.Add((IAssetViewModel)relationship.GetTenantViewModel(asset.TenantId, asset, nameof(LogViewModel.AssetId), false));

            return viewModels.ToArray();
        }

        private async Task<IAssetViewModel[]> GetLatestAssetPhotoByTenant()
        {
            // Reads all active sales relationships in the user's eco system, without paging and
            // without requiring an eco circle.
            var sales = await relationshipService.GetSalesAsync(new SearchRequest { EcoCircleRequired = false, PageSize = 0, PageSkip = 0 }, this.authorizationContext.User.EcoSystemId, RelationshipState.Active);

            // Both buyers and sellers are collected. A tenant that appears on both sides is listed
            // twice, which does not change the Contains lookup below.
            var traces = new List<string>(sales.Select(n => n.BuyerTenantId).Distinct());
            traces.AddRange(sales.Select(n => n.SellerTenantId).Distinct());

            // Only tenants named in those relationships are loaded.
            var tenants = await context.Tenants.Where(n => traces.Contains(n.Id)).Select(Tenant.Project).ToArrayAsync();
            var assets = new List<AssetProjection>();

            foreach (var tenant in tenants)
            {
                // The newest non-deleted asset of each tenant is found in memory after loading all
                // of that tenant's assets. Tenants without assets are skipped.
                var latestAsset = context.Assets.Where(n => n.TenantId == tenant.Id && n.Deleted == false).AsEnumerable().OrderBy(n => n.CreationDate).LastOrDefault();
                if (latestAsset != null)
                    assets.Add(AssetProjection.Parse(latestAsset));
            }

            // View models are built the same way as in GetViewModelsAsync, with one for each asset
            // found.
            var viewModels = new List<IAssetViewModel>();
            var relationship = new PribeVio.TESSALink.DataAccess.DomainObjects.Relationship(context, Ecosystem);

            foreach (var asset in assets)
                viewModels.Add((IAssetViewModel)relationship.GetTenantViewModel(asset.TenantId, asset, nameof(LogViewModel.AssetId), false));

            return viewModels.ToArray();
        }

        /// <summary>
        /// Downloads the asset data report.
        /// </summary>
        public virtual async Task<ReportItem> DownloadAsync(string tenantId, NameValuePair[] requestParams = default, string[] tenantIds = default, string[] ecoCircleIds = default)
        {
            //Reinitialize pagination request settings for download.
            var request = requestParams.ToPaginationRequestFromNameValue();
            // PageSize 0 makes PageSearchAsync take its unpaged branch, so every matching asset
            // goes into the report.
            request.PageSkip = 0;
            request.PageSize = 0;
            // With FormIncluded set, the forms report definition is always the one chosen below.
            request.FormIncluded = true;
            // Drops any filter on EcoCircle.Parent.Parent.Parent.Id. When there is none,
            // RemoveFilter receives null.
            request.RemoveFilter(request.Filters.Where(n => n.Property == "EcoCircle.Parent.Parent.Parent.Id").FirstOrDefault()?.Id);

            // The search uses the same tenant, eco circle and branch rules as any other page
            // search.
            var data = await PageSearchAsync(tenantId, tenantIds, ecoCircleIds, request);

            // The main data set holds the serialised asset collection.
            var dataSet = new DataSet("Assets", "Asset");
            dataSet.Body.LoadJson(JsonConvert.SerializeObject(data.Collection));

            //Report Definition for Assets Report.
            if (request.FormIncluded)
                dataSet.AddReport<AssetFormsReport>("Assets With Form Responses", "Asset Reports");
            else
                dataSet.AddReport<AssetReport>("Assets", "Asset Reports");

            // Adds one nested data set per asset with that asset's hierarchy attributes, titled by
            // eco system and branch name, plus a report definition named after part number and
            // manufacturer.
            foreach (var asset in data.Collection)
            {
                var dynamicDs = new DataSet($"Asset Attributes for {asset.Hierarchy.EcoSystem.Name}/{asset.Hierarchy.Branch.Name}", "Attribute");
                var attributes = asset.Hierarchy.Attributes;

                dynamicDs.Body.LoadJson(JsonConvert.SerializeObject(attributes));

                var definition = dynamicDs.AddReport<DynamicAssetReport>($"{asset.PartNumber} {asset.Manufacturer.Name}", $"Asset Attributes/{asset.Hierarchy.EcoSystem.Name}/{asset.Hierarchy.Branch.Name}");

                // The whole asset is serialised into the definition body, while the nested data
                // set body holds only the attributes.
                var json = JsonConvert.SerializeObject(asset);

                definition.Body.LoadJson(json);

                dataSet.Add(dynamicDs);
            }

            // The report item is built from the main data set together with every nested asset
            // data set added above.
            var report = dataSet.ToReportItem();

            return report;
        }

        /// <summary>
        /// Resolves tenants through active relationships, with the final flag false. It is used
        /// when a search passes no explicit tenant ids.
        /// </summary>
        private Task<string[]> GetTenantIdsAsync(string tenantId, SearchRequest request) => GetRelatedTenantIdsAsync(tenantId, request, RelationshipState.Active, false).AsTask();

        /// <summary>
        /// Gets a collection of assets containing of a provided set of target tenants and eco circles assigned to each.
        /// </summary>
        public async Task<IPageResults<IAsset>> PageSearchAsync(string tenantId, string[]? tenantIds, string[]? ecoCircleIds, SearchRequest request)
        {
            // The access check applies to tenantId only. Any explicit tenantIds are used as given.
            if (!await authorizationContext.AllowAccessAsync(tenantId))
                throw new SecurityException();

            //In the case where tenant ids are not warranted (meaning, we have only been provided with eco circle ids) the query will be constrained to eco system ids alone.
            if (tenantIds == null)
                tenantIds = await GetTenantIdsAsync(tenantId, request);

            // With no explicit eco circles, the user's eco circles are used.
            if (ecoCircleIds == null)
                ecoCircleIds = await GetEcoCircleIdsAsync();

            // Single throws when the user does not hold exactly one tenant with this id.
            var tenant = authorizationContext.User.Tenants.Items.Single(n => n.Id == tenantId);
            var hierarchyBranchIds = await GetFieldUserHierarchyBranchIdsAsync();

            // The same visibility rule as the other queries: listed tenants, not deleted, in the
            // eco circles and in the field user's branches, with ids compared ignoring case.
            var query = context.Assets.Where(n => tenantIds.Contains(n.TenantId) && n.Deleted == false && ecoCircleIds.Contains(n.Hierarchy.Room.Id, StringComparer.OrdinalIgnoreCase) && hierarchyBranchIds.Contains(n.Hierarchy.Branch.Id, StringComparer.OrdinalIgnoreCase));

            //Apply filters.
            query = ApplyWhereClause(query, request);

            var items = new ObservableCollection<IAsset>();
            // The total is taken after filtering but before paging, so it counts every match.
            var total = query.Count();

            // Paging applies only for page sizes from 1 to 100. Zero, negative or larger sizes
            // return every match.
            if (request.PageSize > 0 && request.PageSize <= 100)
            {
                var queryApplied = query.AsEnumerable();

                if (request.SortBy != null && request.SortBy.Any())
                {
                    var list = queryApplied.ToList();
                    SortBy(list, request);

                    // Sorting runs on the whole list, and the page is cut afterwards.
                    foreach (var item in list.Skip(request.PageSkip).Take(request.PageSize).Select(n => n.CastTo(n.TenantId)))
                        items.Add(item);
                }
                else
                {
                    //When sortby is null, do the sort anyway, by creation date ascending.
                    var list = queryApplied.OrderBy(n => n.CreationDate).Skip(request.PageSkip).Take(request.PageSize).ToList();

                    // Paged results are cast to each asset's own tenant.
                    foreach (var item in list.Select(n => n.CastTo(n.TenantId)))
                        items.Add(item);
                }

                // Forms are loaded only for a non-empty page. The unpaged branch never loads them.
                if (request.FormIncluded && items.Any())
                    await LoadForms(request, items);
            }
            else
            {
                var list = query.AsEnumerable();

                if (request.SortBy != null && request.SortBy.Any())
                {
                    var sorted = list.ToList();
                    SortBy(sorted, request);
                    list = sorted;
                }

                // Unpaged results are parsed as AssetProjection and are not cast to their tenant.
                foreach (var item in list.Select(AssetProjection.Parse))
                    items.Add(item);
            }

            var collection = items;
            // For example, 45 matches with PageSize 20 and PageSkip 40 give TotalPages 3 and Page
            // 3. PageSize 0 gives one page whose Size equals the total.
            var results = new PageResults<IAsset>() { Collection = collection, Total = total, TotalPages = request.PageSize == 0 ? 1 : (int)Math.Ceiling(total / (decimal)request.PageSize), Search = string.Empty, Page = (request.PageSize == 0 ? 1 : request.PageSkip / request.PageSize) + 1, Size = request.PageSize == 0 ? total : request.PageSize };

            return results;
        }

        /// <summary>
        /// Searches by provided tenants and eco circles, the purpose of which is to query from
        /// assets provided <paramref name="tenantIds"/> which test to be true for <paramref name="ecoCircleIds"/> assigned to <paramref name="tenantId"/> current viewer perspective.
        /// </summary>
        public async Task<IAsset[]> SearchByTenantAndEcoCircleAsync(string tenantId, string[]? tenantIds, string[]? ecoCircleIds, SearchRequest request)
        {
            // The access check covers the viewing tenant. Explicit tenantIds are used as given.
            if (!await authorizationContext.AllowAccessAsync(tenantId))
                throw new SecurityException();

            //In the case where tenant ids are not warranted (meaning, we have only been provided with eco circle ids) the query will be constrained to eco system ids alone.
            if (tenantIds == null)
                tenantIds = await GetTenantIdsAsync(tenantId, request);

            //Eco circle ids may be null, when null, the tenant id proposed will determine the values assigned.
            if (ecoCircleIds == null)
                ecoCircleIds = await GetEcoCircleIdsAsync();

            //Set default sort order.
            if (request.SortBy == null || request.SortBy.Any() == false)
            {
                // This default is written into the caller's request, so the request keeps the
                // descending sort on its select property after the call.
                request.SortBy = new SearchSorting[]
                {
                    new SearchSorting()
                    {
                        Direction = SortDirection.Descending, Property = request.SelectProperty.ToString()
                    }
                };
            }


            // Branch ids for the field user narrow the result in the same way as in
            // PageSearchAsync.
            var hierarchyBranchIds = await GetFieldUserHierarchyBranchIdsAsync();
            var query = context.Assets.Where(n => tenantIds.Contains(n.TenantId) && n.Deleted == false && ecoCircleIds.Contains(n.Hierarchy.Room.Id, StringComparer.OrdinalIgnoreCase) && hierarchyBranchIds.Contains(n.Hierarchy.Branch.Id, StringComparer.OrdinalIgnoreCase));

            //Apply filters.
            query = ApplyWhereClause(query, request);

            var items = query.AsEnumerable();

            // After the default above, a sort is always present, so the results are always
            // materialised and sorted in memory.
            if (request.SortBy != null && request.SortBy.Any())
            {
                var list = items.ToList();
                SortBy(list, request);
                items = list.AsEnumerable();
            }

            // Every match is returned, unpaged, as an AssetProjection.
            var results = items.Select(AssetProjection.Parse);

            return results.ToArray();
        }

        /// <summary>
        /// Retrieves all the non-deleted assets of the provided <paramref name="tenantId"/> whose
        /// manufacturers include the given <paramref name="sellerTenantId"/>, newest first.
        /// </summary>
        public async Task<IPageResults<IAsset>> GetAssetTransfers(string tenantId, string sellerTenantId, SearchRequest request)
        {
            // Matches assets that list the seller tenant among their hierarchy manufacturers,
            // newest first. The request is not consulted and no paging is applied.
            var query = context.Assets.Where(n => n.TenantId == tenantId && n.Deleted == false && n.Hierarchy.Manufacturers.Any(m => m.Id == sellerTenantId)).OrderByDescending(n => n.CreationDate);

            var results = query.Select(AssetProjection.Parse);

            // Total is set to 0 rather than to the number of items.
            return new PageResults<IAsset>() { Collection = results.ToArray(), Total = 0 };
        }

        /// <summary>
        /// Creates a new instance of the proposed asset.
        /// </summary>
        public override async Task<PribeVio.Ignite.DomainTask<IAsset>> AddAsync(IAsset o)
        {
            //Replace any embellished assets with the current perspective.
            if (!(o.Tenant.Id == authorizationContext.User.TenantId))
                o = o.CastTo(authorizationContext.User.TenantId);

            //Before new assets are published, perform transform on attachments by encoding to base64 representation referenced by the respective attribute values.
            foreach (var attachment in o.Attachments.Where(n => n.IsBase64 == false))
            {
                // Attachments without data are skipped and keep IsBase64 false.
                if (attachment.Data == null)
                    continue;

                // A linked attribute receives the base64 form of the attachment as its value when
                // the asset has an attribute with that id.
                if (attachment.Attribute != null)
                {
                    var target = o.Attributes.FirstOrDefault(n => n.Id == attachment.Attribute.Id);
                    if (target != null)
                        target.Value = Convert.ToBase64String(attachment.Data);
                }

                // The same base64 text is also written as the answer of every linked form or
                // workflow field.
                if (attachment.FormTemplateFields.Any())
                {
                    foreach (var field in attachment.FormTemplateFields)
                    {
                        // A field tied to a form is looked up in that form's fields. A field tied
                        // to a workflow is looked up across all forms of all workflow assets.
                        if (field?.Form != null)
                        {
                            // Fields without an id cannot be matched and are skipped.
                            if (field.Id == null)
                                continue;

                            var formField = field.Form.Fields.FirstOrDefault(x => x.Id == field.Id);

                            if (formField == null)
                                continue;

                            formField.Answer = Convert.ToBase64String(attachment.Data);
                        }
                        else if (field?.Workflow != null)
                        {
                            if (field.Id == null)
                                continue;

                            // The first field with a matching id in any workflow asset form
                            // receives the answer.
                            var formField = field.Workflow.Assets.SelectMany(n => n.Forms).SelectMany(n => n.Fields).FirstOrDefault(x => x.Id == field.Id);

                            if (formField == null)
                                continue;

                            formField.Answer = Convert.ToBase64String(attachment.Data);
                        }

                    }

                }

                // Marking the attachment as encoded means a later pass will not encode it again.
                attachment.IsBase64 = true;
            }

            //Error on attempt to insert identifier with asset identifier.
            if (!string.IsNullOrEmpty(o.Id))
                throw new ArgumentException(nameof(o));

            // Three stages run in order. First, rules are checked and, on success, the projection
            // is archived and notified. Second, the result becomes a view model. Third, data is
            // uploaded to the remote database.
            return await CreateDomainTaskAsync(async () =>
                    {
                        (IAssetProjection Projection, PribeVio.Ignite.Messages.Message Message) tupple = (AssetProjection.Create(o).WithShallowAttachments(), null);

                        // Only a ValidationException becomes a failure message. Any other
                        // exception leaves this method.
                        try
                        {
                            //Execute any rules defined for validation of the proposed data.
                            var message = await ExecuteRulesAsync<IAssetProjection>(tupple.Projection);

                            //Halt article proposal execution if results are captured in the rules repetoire flagged as not passing validation.
                            if (message != null)
                                return new DomainTasker<IAssetProjection>(tupple.Projection, new PribeVio.Ignite.Messages.Message[] { message });

                            // The archived projection replaces the proposed one, so notification
                            // and the returned result use the stored state.
                            tupple.Projection = await ArchiveAsync(tupple.Projection, PribeVio.Ignite.Operations.Create);

                            tupple.Message = await NotifyAsync(tupple.Projection, PribeVio.Ignite.Operations.Create);

                            return new DomainTasker<IAssetProjection>(tupple.Projection, new PribeVio.Ignite.Messages.Message[] { tupple.Message });

                        }
                        catch (System.ComponentModel.DataAnnotations.ValidationException ex)
                        {
                            // The failure is returned as a message with the unarchived projection.
                            var failed = CreateMessage("Validation", "Create", ex);

                            return new DomainTasker<IAssetProjection>(tupple.Projection, new PribeVio.Ignite.Messages.Message[] { failed });
                        }

                    })
                .WithTask(async nested =>
                     {
                         // A new Relationship over the shared context and Ecosystem turns the
                         // stored asset into a view model.
                         var relationship = new PribeVio.TESSALink.DataAccess.DomainObjects.Relationship(context, Ecosystem);

                         nested.Result = await relationship.ConvertToAssetViewModelAsync(nested.Result);

                         return new DomainTasker<IAsset>(nested.Result);
                     })
                .WithTask(async nested =>
                     {
                         // The upload runs after conversion, and the earlier result passes through
                         // unchanged.
                         await Synchronize(DatabaseState.Remote, Data.SynchronizationDirection.Upload);

                         return nested;
                     })
                .ExecuteAsync();
        }

        public async Task<PribeVio.Ignite.DomainTask<IAsset>> AddAttachments(string tenantId, string assetId, params Attachment[] attachments)
        {
            // The tenant must be accessible before the asset is loaded.
            if (!await authorizationContext.AllowAccessAsync(tenantId))
                throw new SecurityException();

            return await CreateDomainTaskAsync(async () =>
                  {
                      // Looks up the asset by id within the given tenant only.
                      var collection = (await context.Assets.Where(n => n.Id == assetId && n.TenantId == tenantId).ToArrayAsync());

                      // Either no match or more than one match is reported as
                      // KeyNotFoundException.
                      if (collection.Length != 1)
                          throw new KeyNotFoundException(assetId);

                      // The new attachments go first. Existing ones are kept only when not
                      // deleted, not archived and already base64 encoded, so the others are
                      // dropped. Unlike AddAsync, this stage runs no rules, archive or notify.
                      var asset = collection.Select(AssetProjection.Parse).First();

                      //Create the list of attachments, adding the newly created attachments in the onset.
                      asset.Attachments = attachments.Concat(asset.Attachments.Where(n => n.Deleted == false && n.Archived == false && n.IsBase64 == true)).ToArray();

                      return asset;
                  })
                .WithTask(async nested =>
                     {
                         // The asset is converted to a view model in the same way as after
                         // AddAsync.
                         var relationship = new PribeVio.TESSALink.DataAccess.DomainObjects.Relationship(context, Ecosystem);

                         nested.Result = await relationship.ConvertToAssetViewModelAsync(nested.Result);

                         return new DomainTasker<IAsset>(nested.Result);
                     })
                .WithTask(async nested =>
                     {
                         // Uploads to the remote database after the conversion.
                         await Synchronize(DatabaseState.Remote, Data.SynchronizationDirection.Upload);

                         return nested;
                     })
                .ExecuteAsync();
        }

        public async Task<PribeVio.Ignite.DomainTask<IAsset>> AddTags(string tenantId, string assetId, PribeVio.TESSALink.Model.Tags.ITag[] tags, string label)
        {
            // Access to the tenant is checked before the asset is read.
            if (!await authorizationContext.AllowAccessAsync(tenantId))
                throw new SecurityException();

            return await CreateDomainTaskAsync(async () =>
                  {
                      var collection = (await context.Assets.Where(n => n.Id == assetId && n.TenantId == tenantId).ToArrayAsync());

                      // Any count other than one is treated as not found.
                      if (collection.Length != 1)
                          throw new KeyNotFoundException(assetId);

                      // New tags become TagAssociation entries carrying the label, the tag id and
                      // the value. Existing tags that are deleted, archived or share a Name with a
                      // new association are dropped.
                      var asset = collection.Select(AssetProjection.Parse).First();

                      //Create list of new tags.
                      var items = tags.Select(n => new PribeVio.TESSALink.Model.Tags.TagAssociation(label) { Tag = n.Id, Value = n.Value }).ToArray();

                      //Create the list of tags, adding the newly created attachments in the onset.
                      asset.Tags = items.Concat(asset.Tags.Where(n => n.Deleted == false && n.Archived == false && !items.Any(t => t.Name == n.Name))).ToArray();

                      return asset;
                  })
                .WithTask(async nested =>
                     {
                         var relationship = new PribeVio.TESSALink.DataAccess.DomainObjects.Relationship(context, Ecosystem);

                         // Builds the view model for the updated tags.
                         nested.Result = await relationship.ConvertToAssetViewModelAsync(nested.Result);

                         return new DomainTasker<IAsset>(nested.Result);
                     })
                .WithTask(async nested =>
                     {
                         // Uploads to the remote database once the view model is built.
                         await Synchronize(DatabaseState.Remote, Data.SynchronizationDirection.Upload);

                         return nested;
                     })
                .ExecuteAsync();
        }

        /// <summary>
        /// Updates the state of existing asset.
        /// </summary>
        public override async Task<PribeVio.Ignite.DomainTask<IAsset>> UpdateAsync(IAsset o)
        {
            // The asset must already be known to the context. An unknown id throws
            // ArgumentOutOfRangeException.
            var current = context.TryFind(typeof(IAsset), o.Id);
            if (current == null)
                throw new ArgumentOutOfRangeException();

            // TryFind's result is cast directly, so it must be an AssetProjection.
            var projection = (AssetProjection)current;
            var tenant = await GetLateralTenantAsync(projection.TenantId);

            return await CreateDomainTaskAsync(async () =>
                       {
                           (IAssetProjection Projection, PribeVio.Ignite.Messages.Message Message) tupple = (AssetProjection.Create(o), null);

                           // Rules, archive and notify run in the same order as in AddAsync, here
                           // with the Update operation.
                           try
                           {
                               //Execute any rules defined for validation of the proposed data.
                               var message = await ExecuteRulesAsync<IAssetProjection>(tupple.Projection);

                               //Halt asset proposal execution if results are captured in the rules repetoire flagged as not passing validation.
                               if (message != null)
                                   return new DomainTasker<IAssetProjection>(tupple.Projection, new PribeVio.Ignite.Messages.Message[] { message });

                               //Publish archive imprint for auditing purposes.
                               tupple.Projection = await ArchiveAsync(tupple.Projection, PribeVio.Ignite.Operations.Update);

                               //Publish message for the intent of fulfilling domain cycle related to republishing a page view nuzes entry for collection.
                               tupple.Message = await NotifyAsync(tupple.Projection, PribeVio.Ignite.Operations.Update);

                               return new DomainTasker<IAssetProjection>(tupple.Projection, new PribeVio.Ignite.Messages.Message[] { tupple.Message });

                           }
                           catch (System.ComponentModel.DataAnnotations.ValidationException ex)
                           {
                               // A ValidationException is turned into a returned message instead
                               // of propagating.
                               var failed = CreateMessage("Validation", "Create", ex);

                               return new DomainTasker<IAssetProjection>(tupple.Projection, new PribeVio.Ignite.Messages.Message[] { failed });
                           }

                       })
                .WithTask(async nested =>
                     {
                         var relationship = new PribeVio.TESSALink.DataAccess.DomainObjects.Relationship(context, Ecosystem);

                         nested.Result = await relationship.ConvertToAssetViewModelAsync(nested.Result);

                         return new DomainTasker<IAsset>(nested.Result);
                     })
                .WithTask(async nested =>
                         {
                             // Uploads to the remote database after the view model conversion.
                             await Synchronize(DatabaseState.Remote, Data.SynchronizationDirection.Upload);

                             return nested;
                         })
                .ExecuteAsync();
        }
    }
}
