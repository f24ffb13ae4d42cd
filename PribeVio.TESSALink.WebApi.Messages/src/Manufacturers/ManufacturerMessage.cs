/*
 * Holds the manufacturer name, which is Required and limited to 100 characters.
 */
using PribeVio.Ignite.Messages;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.Manufacturers
{
    public abstract class ManufacturerMessage<T> : Message<T>, IManufacturerMessage
    {
        [Required]
        [JsonProperty("name")]
        [StringLength(100)]
        public string Name { get; set; }
    }
}
