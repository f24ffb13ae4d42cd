/*
 * Output form of a pallet that adds assets, code, id and tenant name, and turns itself into a
 * Pallet model.
 */
using System;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Pallets;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Pallets
{
    public class PalletOutputMessage : PalletMessage<PalletOutputMessage>, IPalletOutputMessage
    {
        [JsonProperty("assets")]
        public Asset[] Assets { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("tenantName")]
        public String TenantName { get; set; }

        /// <summary>
        /// Only Id is set after CreateNew. Assets, Code and TenantName reach the model only if
        /// CreateNew reads them from this message.
        /// </summary>
        public Pallet ToPallet()
        {
            Pallet pallet = Pallet.CreateNew(TenantId, this);
            pallet.Id = this.Id;
            return pallet;
        }
    }
}
