/*
 * Records check-out and check-in events for assets and works out each asset's current state from
 * them. Both CreateNew overloads first call GetLatestByAsset, which reduces all stored events to
 * the most recent one per asset and tenant. They use that state to reject invalid transitions,
 * then add new records through the inherited Repository. A check-in copies CheckedBy from the
 * latest event, so the holder recorded at check-out carries over to the check-in.
 * GetLatestByUserId reuses the same latest-state reduction to find what a user currently holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Tenants;

namespace PribeVio.TESSALink.Domain
{
    public class AssetCheckInOutDomainService : Ignite.DomainService<AssetCheckInOut>, IAssetCheckInOutDomainService
    {
        #region Constructors

        public AssetCheckInOutDomainService(Ignite.IApplicationContext applicationContext) : base(applicationContext)
        {
        }

        #endregion Constructors

        #region Public Methods

        public async Task<IAssetCheckInOut> CreateNew(string tenantId, IAssetCheckInOut assetCheckInOut)
        {
            // latest is null when the asset has no events yet; a check-out is then allowed and a
            // check-in is rejected below.
            var latest = (await GetLatestByAsset(tenantId, new string[] { assetCheckInOut.AssetId })).FirstOrDefault();
            if (assetCheckInOut.OperationType == AssetCheckOperationType.CheckOut)
            {
                if (latest != null && latest.OperationType == AssetCheckOperationType.CheckOut)
                {
                    throw new TESSALinkException("This Asset is already Checked-Out.");
                }
            }
            else
            {
                if (latest == null)
                {
                    throw new TESSALinkException("This Asset must to be Check-Out first.");
                }
                else if (latest.OperationType == AssetCheckOperationType.CheckIn)
                {
                    throw new TESSALinkException("This Asset is already Checked-In.");
                }
            }

            // The operation date is set to the current UTC time when the record is created.
            var newAssetCheckInOut = AssetCheckInOut.CreateNew(tenantId, assetCheckInOut).SetOperationDate(DateTime.UtcNow);
            if (newAssetCheckInOut.OperationType == AssetCheckOperationType.CheckIn)
            {
                // latest cannot be null here, because a check-in with no prior event threw above;
                // the holder from the last check-out is carried onto the check-in.
                newAssetCheckInOut.SetCheckedBy(latest.CheckedBy);
            }

            await Repository.Add(tenantId, newAssetCheckInOut, "CreateNew");

            return newAssetCheckInOut;
        }

        /// <summary>
        /// Validation covers the whole batch, so one asset that is already checked out blocks every
        /// asset in it. For a check-in, assets with no history are not rejected, and a batch with
        /// no history at all passes.
        /// </summary>
        public async Task<IAssetCheckInOut[]> CreateNew(string tenantId, string[] assetIds, IAssetCheckInOut assetCheckInOut)
        {
            var groupedData = await GetLatestByAsset(tenantId, assetIds);
            if (assetCheckInOut.OperationType == AssetCheckOperationType.CheckOut)
            {
                if (groupedData.Any(n => n.OperationType == AssetCheckOperationType.CheckOut))
                {
                    throw new TESSALinkException("There are Assets is already Checked-Out.");
                }
            }
            else if(groupedData.Length != 0)
            {
                if (groupedData.Any(x => x.OperationType == AssetCheckOperationType.CheckIn))
                {
                    throw new TESSALinkException("All Assets must to be Check-Out to perform this operation.");
                }
            }

            var result = new List<AssetCheckInOut>();

            // A record is built only for ids that FindByIds returns, and ids it does not return
            // produce nothing. Each record is added under that asset's own TenantId.
            var assetFound = await UnitOfWork.GetRepository<Asset>().FindByIds<Asset>(Tenant.Any, assetIds, "CreateNew");
            foreach (var asset in assetFound)
            {
                var newAssetCheckInOut = AssetCheckInOut.CreateNew(tenantId, assetCheckInOut);
                newAssetCheckInOut.SetAssetId(asset.Id);
                if (newAssetCheckInOut.OperationType == AssetCheckOperationType.CheckIn)
                {
                    // An asset with no prior event keeps whatever CheckedBy was copied from the
                    // input.
                    var latest = groupedData.FirstOrDefault(x => x.AssetId == asset.Id);
                    if (latest != null)
                    {
                        newAssetCheckInOut.SetCheckedBy(latest.CheckedBy);
                    }
                }

                await Repository.Add(asset.TenantId, newAssetCheckInOut, "CreateNew");
                result.Add(newAssetCheckInOut);
            }

            // The returned array holds only the newly created records, not the earlier latest
            // states.
            groupedData = result.ToArray();
            return groupedData;
        }

        public async Task<IAssetCheckInOut[]> GetByAssetId(string tenantId, string assetId)
        {
            // The results are ordered oldest first by OperationDate.
            var assetCheckInOuts = await Repository.Find(tenantId, x => x.AssetId == assetId, GetSortCriteria(), null, null, "GetByAssetId");

            return assetCheckInOuts;
        }

        public async Task<IAssetCheckInOut[]> GetByAssetIds(string tenantId, string[] assetIds)
        {
            // The query spans all tenants through Tenant.Any.
            var assetCheckInOuts = await Repository.Find(Tenant.Any, x => assetIds.Contains(x.AssetId), null, null, "GetByAssetIds");

            return assetCheckInOuts;
        }

        public async Task<IAssetCheckInOut> GetById(string tenantId, string id)
        {
            return await Repository.FindById(tenantId, id, "GetById");
        }

        public async Task<IAssetCheckInOut[]> GetLatestByAsset(string tenantId, string[] assetIds, bool addDefaultForNeverChecked = false)
        {
            var rawData = await Repository.Find(Tenant.Any, x => assetIds.Contains(x.AssetId), null, null, "GetLatestByAsset");
            // Events are grouped by AssetId and TenantId, and the event with the greatest
            // OperationDate supplies the type, PerformedBy and CheckedBy. For example, asset A
            // with a CheckOut at 09:00 and a CheckIn at 11:00 yields one CheckIn dated 11:00. When
            // two events share the maximum date, the first one found wins.
            var assetCheckInOuts = rawData.GroupBy(n => new { n.AssetId, n.TenantId }).Select(n => AssetCheckInOut.CreateNew(n.Key.TenantId, n.Key.AssetId, opertaionDate: n.Max(x => x.OperationDate), operationType: n.FirstOrDefault(x => x.AssetId == n.Key.AssetId && x.OperationDate == n.Max(a => a.OperationDate)).OperationType, performedBy: n.FirstOrDefault(x => x.AssetId == n.Key.AssetId && x.OperationDate == n.Max(a => a.OperationDate)).PerformedBy, checkedBy: n.FirstOrDefault(x => x.AssetId == n.Key.AssetId && x.OperationDate == n.Max(a => a.OperationDate)).CheckedBy)).ToList();

            if (addDefaultForNeverChecked)
            {
                // These are requested ids that have no events at all.
                var assets = assetIds.Where(x => !assetCheckInOuts.Any(n => n.AssetId == x)).ToArray();

                foreach (var item in assets)
                {
                    // Never-checked assets get a synthetic CheckIn dated now, with empty id/name
                    // values, so they read as available.
                    assetCheckInOuts.Add(AssetCheckInOut.CreateNew(tenantId, item, Ignite.IdNameValueObject.CreateNew("", ""), DateTime.UtcNow, AssetCheckOperationType.CheckIn, Ignite.IdNameValueObject.CreateNew("", "")));
                }
            }

            return assetCheckInOuts.ToArray();
        }

        public async Task<IAssetCheckInOut[]> GetLatestByUserId(string tenantId, string userId)
        {
            // This gathers every asset the user has ever held. The filter below keeps only assets
            // whose latest event still names this user, meaning assets the user currently holds.
            var data = await Repository.Find(Tenant.Any, x => x.CheckedBy != null && x.CheckedBy.Id == userId, null, null, "GetLatestByUserId");

            var result = await GetLatestByAsset(tenantId, data.Select(x => x.AssetId).ToArray());

            return result.Where(x => x.CheckedBy?.Id == userId).ToArray();
        }

        public async Task RemoveById(string tenantId, string id)
        {
            await Repository.Remove(tenantId, id, "RemoveById");
        }

        public async Task<IAssetCheckInOut> Update(string tenantId, string id, IAssetCheckInOut assetCheckInOut)
        {
            var found = await GetById(tenantId, id);
            var existingAssetCheckInOut = found as AssetCheckInOut;
            // Update returns the modified entity, and that entity is what gets persisted and
            // returned.
            existingAssetCheckInOut = existingAssetCheckInOut.Update(assetCheckInOut);

            await Repository.Update(tenantId, id, existingAssetCheckInOut, "Update");
            return existingAssetCheckInOut;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// This sorts ascending by OperationDate, and GetByAssetId uses it for a chronological
        /// history.
        /// </summary>
        private Ignite.Sorting.ISortingCriteria<AssetCheckInOut> GetSortCriteria()
        {
            var result = Ignite.Sorting.SortingCriteria<AssetCheckInOut>.CreateNew();
            result.AddSortingCriteriaItem(Ignite.Sorting.SortingType.OrderByAscending, n => n.OperationDate);

            return result;
        }

        #endregion Private Methods
    }
}
