using PribeVio.TESSALink.Model.AssetCheckInOuts;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.AssetCheckInOuts
{
    /// <summary>
    /// Response shape of a check-in/out record, with its id and tenant name.
    /// </summary>
    public class AssetCheckInOutOutputMessage : AssetCheckInOutMessage<AssetCheckInOutOutputMessage>, IAssetCheckInOutOutputMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("tenantName")]
        public string TenantName { get; set; }

        /// <summary>
        /// CreateNew generates an id of its own, so the stored id is set afterwards and wins.
        /// </summary>
        public AssetCheckInOut ToAssetCheckInOut()
        {
            AssetCheckInOut assetCheckInOut = AssetCheckInOut.CreateNew(TenantId, this);
            assetCheckInOut.Id = Id;
            assetCheckInOut.SetTenantName(TenantName);
            return assetCheckInOut;
        }
    }
}
