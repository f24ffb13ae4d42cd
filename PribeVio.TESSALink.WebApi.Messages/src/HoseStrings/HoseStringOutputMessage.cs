/*
 * Output form of a hose string that adds an id and tenant name, and turns itself into a HoseString
 * model.
 */
using PribeVio.TESSALink.Model.HoseStrings;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.HoseStrings
{
    public class HoseStringOutputMessage : HoseStringMessage<HoseStringOutputMessage>, IHoseStringOutputMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("tenantName")]
        public string TenantName { get; set; }

        /// <summary>
        /// Builds the model with CreateNew from the tenant id and this message, then sets id,
        /// tenant name and location. Assets are passed to SetAssets only when present, so a null
        /// array is never handed to it.
        /// </summary>
        public HoseString ToHoseString()
        {
            HoseString hoseString = HoseString.CreateNew(TenantId, this);
            hoseString.Id = this.Id;
            hoseString.SetTenantName(this.TenantName);

            hoseString.SetLocation(Location);

            if(this.Assets != null)
                hoseString.SetAssets(this.Assets);

            return hoseString;
        }
    }
}
