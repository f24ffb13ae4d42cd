/*
 * Records and reads location history entries for assets within a tenant. New entries are built by
 * the entity factory and added through the repository. Reads filter by asset id and sort by date,
 * newest first.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Sorting;
using PribeVio.TESSALink.Model.AssetLocationHistories;
using System;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public class AssetLocationHistoryDomainService : DomainService<AssetLocationHistory>, IAssetLocationHistoryDomainService
    {
        #region IAssetLocationHistoryDomainService members
        public AssetLocationHistoryDomainService(IApplicationContext applicationContext) : base(applicationContext) { }

        public async Task<IAssetLocationHistory> CreateNew(string tenantId, IAssetLocationHistory assetLocationHistory)
        {
            AssetLocationHistory newAssetLocationHistory = AssetLocationHistory.CreateNew(tenantId, assetLocationHistory);
            return await this.Repository.Add(tenantId, newAssetLocationHistory);
        }

        public async Task<IAssetLocationHistory[]> GetByAssetId(string tenantId, string assetId)
        {
            // A null or empty tenant id or asset id returns null rather than an empty array, so
            // callers must handle a null result.
            if (string.IsNullOrEmpty(tenantId) || string.IsNullOrEmpty(assetId))
                return null;
            return await this.Repository.Find(tenantId, n => n.AssetId == assetId, this.GetSortCriteria());
        }
        #endregion

        #region Utils
        /// <summary>
        /// A new sorting criteria object is built on each call, with Date descending as its only
        /// key.
        /// </summary>
        private ISortingCriteria<AssetLocationHistory> GetSortCriteria()
        {
            var sortingCriteria = SortingCriteria<AssetLocationHistory>.CreateNew();
            sortingCriteria.AddSortingCriteriaItem<DateTime?>(SortingType.OrderByDescending, x => x.Date);
            return sortingCriteria;
        }
        #endregion
    }
}
