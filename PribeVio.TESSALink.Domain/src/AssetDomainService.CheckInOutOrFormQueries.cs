/*
 * Builds asset searches that depend on check-in/out records or on forms, and handles asset
 * cloning, moving related assets and deleting attachment files. The check-in/out path turns search
 * criteria into raw query text with BuildStringSearchCriteria and BuildStringSelectStatement, runs
 * it through Repository.Query and pages the rows. The form path checks branch access, works out
 * the tenant and eco circle ids, and returns up to three form-to-asset join queries for the caller
 * to run. The query path does not compute tenant or circle ids; it takes them as arguments.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.WebApi.Messages.Assets;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public partial class AssetDomainService : DomainService<Asset, AssetProjection>, IAssetDomainService
    {

        /// <summary>
        /// Returns assets whose latest check-in/out record matches the check-in/out criteria. The
        /// text is built in order: the tenant query, an optional eco circle UNION, an optional
        /// UNION for never-checked assets, then paging.
        /// </summary>
        private async Task<IAssetProjection[]> InternalBuildProjectQueriesWithCheckInOutFilters(ISearchCriteria<AssetProjection> searchCriteria, 
                string[] tenantIds, string[] ecoCircleIds)
        {
            // Items are split by property prefix. "assetCheckInOut…" items get no alias because
            // their names already name the join alias. All other items, except those starting with
            // "form", are written against alias "a".
            var checkInOutSearchCriteria = BuildStringSearchCriteria(searchCriteria.Items.Where(x => x.PropertyName.StartsWith("assetCheckInOut")).ToArray(), null);
            var assetSearchCriteria = BuildStringSearchCriteria(
                searchCriteria.Items.Where(x => !x.PropertyName.StartsWith("assetCheckInOut") && !x.PropertyName.StartsWith("form")).ToArray(), "a");
            var assetProjection = BuildStringSelectStatement("a", typeof(AssetProjection));

            // The inner select takes, for each asset, the latest operationDate among non-deleted
            // records in the tenant set. Joining back on that date keeps only the latest record,
            // so check-in/out criteria test the current state and not past operations. Ids are
            // embedded as quoted literals, so ["t1","t2"] gives IN ['t1','t2'].
            var query = $@"SELECT META(a).id,
                        {{
                            {assetProjection}
                        }} contents
                        FROM
                            (SELECT c.assetId, MAX(c.operationDate) lastCheckOperationDate
                            FROM `[bucketName]` c
                            WHERE c.type = 'assetCheckInOut'
                                AND NOT c.isDeleted
                                AND c.tenantId IN [{string.Join(",", tenantIds.Select(x => "'" + x + "'"))}] 
{Environment.NewLine}
GROUP BY c.assetId) lastOperation
                        INNER JOIN `[bucketName]` a ON meta(a).id = lastOperation.assetId
                        INNER JOIN `[bucketName]` assetCheckInOut ON assetCheckInOut.assetId = META(a).id
                        WHERE a.type = 'asset'
                            AND NOT a.isDeleted
                            AND assetCheckInOut.type = 'assetCheckInOut'
                            AND NOT assetCheckInOut.isDeleted
                            AND assetCheckInOut.operationDate = lastOperation.lastCheckOperationDate
                            AND a.tenantId in [{string.Join(",", tenantIds.Select(x => "'" + x + "'"))}] 
{Environment.NewLine}
{(!string.IsNullOrEmpty(assetSearchCriteria) ? $" AND {assetSearchCriteria} " : "")}
{Environment.NewLine}
{(!string.IsNullOrEmpty(checkInOutSearchCriteria) ? $" AND {checkInOutSearchCriteria} " : "")}
";

            // Adds assets placed in a linked eco circle, whatever tenant holds them. The
            // latest-record subquery is still limited to records in the tenant set. Both sides are
            // parenthesized so that the LIMIT and OFFSET appended later follow the whole UNION.
            if (ecoCircleIds != null && ecoCircleIds.Any())
            {
                query = $@"({query})
{Environment.NewLine}
UNION
                (SELECT META(a).id,
                {{
                    {assetProjection}
                }} contents
                    FROM
                    (SELECT c.assetId, MAX(c.operationDate) lastCheckOperationDate
                    FROM `[bucketName]` c
                    WHERE c.type = 'assetCheckInOut'
                        AND NOT c.isDeleted
                        AND c.tenantId IN [{string.Join(",", tenantIds.Select(x => "'" + x + "'"))}] 
{Environment.NewLine}
GROUP BY c.assetId) lastOperation
                INNER JOIN `[bucketName]` a ON meta(a).id = lastOperation.assetId
                INNER JOIN `[bucketName]` assetCheckInOut ON assetCheckInOut.assetId = META(a).id
                WHERE a.type = 'asset'
                    AND NOT a.isDeleted
                    AND NOT assetCheckInOut.isDeleted
                    AND assetCheckInOut.type = 'assetCheckInOut'
                    AND assetCheckInOut.operationDate = lastOperation.lastCheckOperationDate
                    AND a.ecoCircleId in [{string.Join(",", ecoCircleIds.Select(x => "'" + x + "'"))}] 
{Environment.NewLine}
{(!string.IsNullOrEmpty(assetSearchCriteria) ? $" AND {assetSearchCriteria} " : "")}
{Environment.NewLine}
{(!string.IsNullOrEmpty(checkInOutSearchCriteria) ? $" AND {checkInOutSearchCriteria} " : "")}
)
{Environment.NewLine}";
            }

            // A check-in search also returns assets that have no check-in/out records at all. This
            // happens only when the operation type is the sole check-in/out criterion, because
            // other check-in/out fields would have no record to test on those assets.
            if (searchCriteria.Items.Any(x => x.PropertyName == "assetCheckInOut.operationType"
                    && x.Value1.ToString() == "check-in"))
            {
                if (!searchCriteria.Items.Any(x => x.PropertyName.StartsWith("assetCheckInOut") && x.PropertyName != "assetCheckInOut.operationType"))
                {
                    // Parenthesizes the query unless the eco circle UNION already did, so that it
                    // can be one side of another UNION.
                    if (!query.StartsWith("("))
                        query = $"({query}){Environment.NewLine}";
                    // The NOT IN subquery keeps assets that have no non-deleted record in the
                    // tenant set. Replace strips the operation type clause because these assets
                    // have nothing to compare. An Equal check-in item is built as
                    // LOWER(`assetCheckInOut`.`operationType`) = 'check-in', and the wrapper adds
                    // " AND " in front of it, so the Replace leaves only spaces. The eco circle
                    // variant is appended only when circle ids exist.
                    query = $@"{query}
UNION
                        (SELECT META(a).id,
                        {{
                            {assetProjection}
                        }} contents
                        FROM `[bucketName]` a
                        WHERE META(a).id NOT IN (
                            SELECT DISTINCT RAW c.assetId
                            FROM `[bucketName]` c
                            WHERE c.type = 'assetCheckInOut'
                                AND NOT c.isDeleted
                                AND c.tenantId IN [{string.Join(",", tenantIds.Select(x => "'" + x + "'"))}]) 
{Environment.NewLine}
                        AND a.type = 'asset'
                        AND NOT a.isDeleted
                        AND a.tenantId in [{string.Join(",", tenantIds.Select(x => "'" + x + "'"))}] 
{Environment.NewLine}
{(!string.IsNullOrEmpty(assetSearchCriteria) ? $" AND {assetSearchCriteria} " : "")}
{Environment.NewLine}
{((!string.IsNullOrEmpty(checkInOutSearchCriteria) ? $" AND {checkInOutSearchCriteria} " : "")).Replace("AND LOWER(`assetCheckInOut`.`operationType`) = 'check-in'", "")}
)
{Environment.NewLine}
{(ecoCircleIds == null || !ecoCircleIds.Any() 
                    ? "" : 
                    $@"UNION
                            (SELECT META(a).id,
                            {{
                                {assetProjection}
                            }} contents
                            FROM `[bucketName]` a
                            WHERE META(a).id NOT IN (
                                SELECT DISTINCT RAW c.assetId
                                FROM `[bucketName]` c
                                WHERE c.type = 'assetCheckInOut'
                                    AND NOT c.isDeleted
                                    AND c.tenantId IN [{string.Join(",", tenantIds.Select(x => "'" + x + "'"))}]) 
{Environment.NewLine}
                            AND a.type = 'asset'
                            AND NOT a.isDeleted
                            AND a.ecoCircleId in [{string.Join(",", ecoCircleIds.Select(x => "'" + x + "'"))}] 
{Environment.NewLine}
{(!string.IsNullOrEmpty(assetSearchCriteria) ? $" AND {assetSearchCriteria} " : "")}
{Environment.NewLine}
{((!string.IsNullOrEmpty(checkInOutSearchCriteria) ? $" AND {checkInOutSearchCriteria} " : "")).Replace("AND LOWER(`assetCheckInOut`.`operationType`) = 'check-in'", "")}
)")}";
                }
            }

            // Page numbers start at 1. PageSize 20 with PageNumber 3 gives LIMIT 20 OFFSET 40.
            // Without a PageSize the offset uses a size of 1, so page 3 skips 2 rows.
            query += $@"
{(searchCriteria.PageSize.HasValue ? $"LIMIT {searchCriteria.PageSize.Value}" : "")}
{Environment.NewLine}
{(searchCriteria.PageNumber.HasValue ? $"OFFSET {(searchCriteria.PageNumber.Value - 1) * (searchCriteria.PageSize ?? 1)}" : "")}";
            var assets = await Repository.Query(query);
            // The rows are cut to PageSize again in memory, as a second bound on the result size.
            if (searchCriteria.PageSize.HasValue && assets.Count() > searchCriteria.PageSize)
                assets = assets.Take(searchCriteria.PageSize.Value).ToArray();
            return assets;
        }

        /// <summary>
        /// Builds queries without running them. Each query starts from forms matching
        /// formSearchCriteria, joins each form to the asset whose id equals form.Asset.Id, and then
        /// applies the asset criteria. The three queries differ in what ties the asset to the
        /// branch set: an eco circle, the owner or the holding tenant.
        /// </summary>
        private async Task<DomainEntityQuery<AssetProjection>[]> InternalBuildProjectQueriesWithFormFilters(string tenantId,
                ISearchCriteria<AssetProjection> searchCriteria, ISearchCriteria<FormProjection> formSearchCriteria,
                bool recursive, bool orderBy)
        {
            // recursive goes to both the access check and GetBranches, so it decides whether
            // sub-branches count for access and for scoping.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            var branches = await _tenantDomainService.GetBranches(tenantId, recursive);
            string[] tenantIds = branches.Select(x => x.Id).ToArray();

            // TENANT or ADDITIONAL TENAT searches.
            var ecoCircles = await UnitOfWork.GetRepository<EcoCircle>().GetAll("InternalBuildProjectQueriesWithFormFilters");
            // Every eco circle is loaded and then filtered in memory. A circle is kept when a
            // branch tenant owns it or appears among its tenant associations.
            ecoCircles = ecoCircles.Where(x => tenantIds.Contains(x.TenantId)
                    || x.TenantAssociations.Any(y => tenantIds.Contains(y.TenantId))).ToArray();
            var ecoCircleIds = ecoCircles.Select(x => x.Id).ToArray();

            // These In items require the form property asset.owner.id, or the form's tenantId, to
            // be in the branch set.
            var byOwnerSearchCriteria = SearchCriteriaItem<FormProjection>.CreateNew(
                        "asset.owner.id",
                        SearchCriteriaOperation.In, tenantIds);
            var byTenantSearchCriteria = SearchCriteriaItem<FormProjection>.CreateNew(
                        "tenantId",
                        SearchCriteriaOperation.In, tenantIds);

            // BuildAdvancedFilters takes searchCriteria by ref and may change it, so it must run
            // before exp is built from that criteria.
            var advanceFilters = BuildAdvancedFilters(ref searchCriteria);

            Expression<Func<AssetProjection, bool>> exp = new SearchCriteriaExpressionBuilder<AssetProjection>()
                        .AddSearchCriteria(searchCriteria)
                        .AddAdvanceFilters(advanceFilters)
                        .Build();

            var assetRepo = Repository.GetQueryableObject(Tenant.Any);
            var formRepo = UnitOfWork.GetRepository<Form, FormProjection>();

            var ecoCircleExp = new SearchCriteriaExpressionBuilder<FormProjection>()
                    .AddSearchCriteria(formSearchCriteria)
                    .Build();
            // Forms are filtered only by formSearchCriteria here. The scope comes from the joined
            // asset's EcoCircleId, which must be one of the linked circles.
            var assetsWithEcoCircleFilter = formRepo.GetQueryableObject(Tenant.Any).Where(ecoCircleExp)
                                                .Join(assetRepo,
                                                    form => form.Asset.Id,
                                                    Repository.GetQueryableId<AssetProjection, string>(),
                                                    formRepo.BuildJoinExpression<AssetProjection, AssetProjection>())
                                                .Where(exp)
                                                .Where(x => ecoCircleIds.Contains(x.EcoCircleId));

            var ownerExp = new SearchCriteriaExpressionBuilder<FormProjection>()
                        .AddSearchCriteria(formSearchCriteria)
                        .AddSearchCriteriaItem(byOwnerSearchCriteria)
                        .Build();
            // Both sides must point into the branch set: the form's asset.owner.id and the joined
            // asset's OwnerId.
            var assetsWithOwnerFilter = formRepo.GetQueryableObject(Tenant.Any).Where(ownerExp)
                                                .Join(assetRepo,
                                                    form => form.Asset.Id,
                                                    Repository.GetQueryableId<AssetProjection, string>(),
                                                    formRepo.BuildJoinExpression<AssetProjection, AssetProjection>())
                                                .Where(exp)
                                                .Where(x => tenantIds.Contains(x.OwnerId));

            var tenantExp = new SearchCriteriaExpressionBuilder<FormProjection>()
                        .AddSearchCriteriaItem(byTenantSearchCriteria)
                        .AddSearchCriteria(formSearchCriteria)
                        .Build();

            // Both the form's tenantId and the joined asset's TenantId must be in the branch set.
            var assetsWithTenantFilter = formRepo.GetQueryableObject(Tenant.Any).Where(tenantExp)
                                                .Join(assetRepo,
                                                    form => form.Asset.Id,
                                                    Repository.GetQueryableId<AssetProjection, string>(),
                                                    formRepo.BuildJoinExpression<AssetProjection, AssetProjection>())
                                                .Where(exp)
                                                .Where(x => tenantIds.Contains(x.TenantId));

            // The order is eco circle (only when a circle exists), then owner, then tenant. One
            // asset can satisfy more than one of these queries.
            var result = new List<DomainEntityQuery<AssetProjection>>
            {
                DomainEntityQuery<AssetProjection>.CreateNew(assetsWithOwnerFilter),
                DomainEntityQuery<AssetProjection>.CreateNew(assetsWithTenantFilter)
            };

            // If there's an ecoCircle, put it as the first search query.
            if (ecoCircleIds.Any())
            {
                result.Insert(0, DomainEntityQuery<AssetProjection>.CreateNew(assetsWithEcoCircleFilter));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Attachment files are copied before the add, so the stored clone holds the copied
        /// references. The asset returned by CopyAttachments replaces newAsset and may have fewer
        /// attachments, because those with missing source files are dropped.
        /// </summary>
        private async Task<Asset> InternalCreateMultiple(string tenantId, Asset newAsset, bool copyAttachments)
        {
            // Copy attachments on each new generated asset. 
            // Each asset should have their own attachments. Their attachment internal name must be different from their clone source.
            if (copyAttachments)
                newAsset = await CopyAttachments(tenantId, newAsset);

            // Add is awaited first, so if it throws, the eco circle update below never runs.
            await Repository.Add(tenantId, newAsset, "InternalCreateMultiple");

            // Just to make sure the counter is updated.
            if (!string.IsNullOrEmpty(newAsset.EcoCircleId))
                await UpdateEcoCircle(newAsset.Id, newAsset.EcoCircleId, false);

            return newAsset;
        }


        /// <summary>
        /// Gives every asset returned by GetRelationship the new owner and location. The asset with
        /// this id is skipped, and so are related assets held by other tenants. Each change is
        /// saved by its own Update call, so a failure partway through leaves the earlier assets
        /// already changed.
        /// </summary>
        private async Task MoveParentAndChildren(string tenantId, string id, string ownerId, string locationId)
        {
            var items = await GetRelationship(tenantId, id, true, true);
            foreach (var item in items.Where(x => x.Id != id && x.TenantId == tenantId))
            {
                item.OwnerId = ownerId;
                item.LocationId = locationId;
                await Update(item.TenantId, item.Id, item, false, true, true);
            }
        }

        /// <summary>
        /// Deletes the stored file named by InternalName in the tenant's storage. A null attachment
        /// or a missing InternalName does nothing, and the Attachment object itself is left
        /// unchanged.
        /// </summary>
        private async Task RemoveAttachment(string tenantId, Attachment attachment)
        {
            if (attachment != null && attachment.InternalName != null)
            {
                await _fileDomainService.Remove(tenantId, attachment.InternalName);
            }
        }
    }
}
