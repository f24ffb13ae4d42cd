/*
 * Manages a tenant's asset lists through the repository inherited from DomainService. Creating or
 * updating a list is rejected when its name matches another list's name after trimming and
 * lower-casing. Reads return only the lists that the current user can see. Removing an asset
 * strips its id from every list that holds it. Creating a list also sends a tracking event with
 * the number of assets in the new list, and every repository call is scoped by the tenant id
 * passed in.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Messaging;
using PribeVio.TESSALink.Model.AssetLists;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public class AssetListDomainService : DomainService<AssetList>, IAssetListDomainService
    {
        #region Variable declarations
        private readonly IApplicationContext _applicationContext;
        #endregion

        #region IAssetListDomainService members
        public AssetListDomainService(IApplicationContext applicationContext) : base(applicationContext) 
        {
            // The context is required because GetAll reads the current user's name from it. A null
            // context throws TESSALinkException instead of ArgumentNullException.
            this._applicationContext = applicationContext ?? throw new TESSALinkException("applicationContext");
        }

        public async Task<IAssetList> CreateNew(string tenantId, IAssetList assetList)
        {
            // Both names are trimmed and lower-cased before comparison, so " Pumps" and "pumps "
            // count as the same name and the create is refused.
            if (await this.Repository.Exists(tenantId, x => x.Name.ToLower().Trim() == assetList.Name.ToLower().Trim()))
            {
                throw new TESSALinkException($"Asset List {assetList.Name} already exists.");
            }
            AssetList newAssetList = AssetList.CreateNew(tenantId, assetList);
            await this.Repository.Add(tenantId, newAssetList);
            // The asset count comes from the incoming list and is recorded only after the
            // repository add has finished.
            this.InstrumentAssetListCreation("Asset List - Create", tenantId, assetList.AssetIds.Length);
            return newAssetList;
        }

        public async Task<IAssetList[]> GetAll(string tenantId)
        {
            string userName = _applicationContext.CurrentUser.Name;
            // A user sees the lists they created, the lists assigned to them, and lists with no
            // assignee. Results are ordered by lower-cased name.
            return await this.Repository.Find<string>(tenantId, x => x.CreatedBy == userName || x.AssignedTo == userName || x.AssignedTo == null, x => x.Name.ToLower());
        }

        public async Task<IAssetList> GetById(string tenantId, string id)
        {
            return await this.Repository.FindById(tenantId, id);
        }

        public async Task RemoveAssetFromLists(string tenantId, string assetId)
        {
            foreach (var item in await this.Repository.Find(tenantId, 
                n => n.AssetIds.Contains<string>(assetId)))
            {
                // Rebuilding the array drops every copy of the id, not only the first. Each list
                // that held the id gets its own repository update.
                item.AssetIds = item.AssetIds.Where(n => n != assetId).ToArray();
                await this.Repository.Update(tenantId, item.Id, item);
            }
        }

        public async Task RemoveById(string tenantId, string id)
        {
            await this.Repository.Remove(tenantId, id);
        }

        public async Task<IAssetList> Update(string tenantId, string id, IAssetList assetList)
        {
            // The list's own id is passed along with the name predicate, so the duplicate check
            // knows which list is being updated.
            if (await this.Repository.CheckForDuplicates(tenantId, id, x => x.Name.ToLower().Trim() == assetList.Name.ToLower().Trim()))
            {
                throw new TESSALinkException($"Asset List {assetList.Name} already exists.");
            }

            IAssetList existingValue = await this.GetById(tenantId, id);
            var existingAssetList = existingValue as AssetList;
            // The entity's Update returns the updated entity, which is then stored under the same
            // id and returned to the caller.
            existingAssetList = existingAssetList.Update(assetList);
            await this.Repository.Update(tenantId, id, existingAssetList);
            return existingAssetList;
        }
        #endregion

        #region Utils
        private void InstrumentAssetListCreation(string eventName, string tenantId, int assetListCount)
        {
            var properties = new Dictionary<string, string> { { "Tenant Id", tenantId } };
            // The metric key is built from the event name, so a create is tracked as "Asset List -
            // Create - Asset Count".
            var metrics = new Dictionary<string, double> { { $"{eventName} - Asset Count", assetListCount } };
            this.Instrumentation.TrackEvent(eventName, properties, metrics);
        }
        #endregion
    }
}
