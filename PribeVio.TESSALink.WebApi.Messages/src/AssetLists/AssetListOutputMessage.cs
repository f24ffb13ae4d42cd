/*
 * Output form of an asset list that adds the stored id and tenant id and can turn itself back into
 * a model AssetList.
 */
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AssetLists;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.AssetLists
{
    public class AssetListOutputMessage : AssetListMessage<AssetListOutputMessage>, IAssetListOutputMessage
    {
        #region Properties

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        #endregion

        #region Methods

        public AssetList ToAssetList()
        {
            // The message itself is handed to the factory along with the tenant id.
            var assetList = AssetList.CreateNew(TenantId, this);

            // Id is assigned after creation, so it replaces any id the factory may have set.
            assetList.Id = Id;
            
            return assetList;
        }

        #endregion
    }
}
