/*
 * Output form of a manufacturer that adds id and tenant id and turns itself into a Manufacturer
 * model.
 */
using PribeVio.TESSALink.Model.Manufacturers;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Manufacturers
{
    public class ManufacturerOutputMessage : ManufacturerMessage<ManufacturerOutputMessage>, IManufacturerOutputMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// Unlike the other converters, CreateNew takes only this message, with no tenant argument.
        /// TenantId is not set on the result here.
        /// </summary>
        public Manufacturer ToManufacturer()
        {
            Manufacturer manufacturer = Manufacturer.CreateNew(this);
            manufacturer.Id = this.Id;
            return manufacturer;
        }
    }
}
