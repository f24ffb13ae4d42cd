/*
 * Abstract base for eco circle messages. Asset ids and a name come from JSON and are validated.
 * Both tenant association arrays are skipped by the serializer, so they can only be set in code.
 */
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.EcoCircles;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.EcoCircles
{
    public abstract class EcoCircleMessage<T> : Message<T>, IEcoCircleMessage
    {
        [Required]
        [JsonProperty("assetIds")]
        public string[] AssetIds { get; set; }
        [Required]
        [StringLength(50)]
        [JsonProperty("name")]
        public string Name { get; set; }        
        [JsonIgnore]
        public EcoCircleTenantIdAssociation[] TenantAssociations { get; set; }
        [JsonIgnore]
        public EcoCircleTenantAssociation[] TenantNameAssociations { get; set; }
    }
}
