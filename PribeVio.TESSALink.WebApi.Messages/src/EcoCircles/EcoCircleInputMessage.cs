/*
 * Input body for an eco circle. It keeps the base fields and hides the JSON-ignored tenant
 * associations with an array read from the "tenantAssociation" key.
 */
using PribeVio.TESSALink.Model.EcoCircles;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.EcoCircles
{
    public class EcoCircleInputMessage : EcoCircleMessage<EcoCircleInputMessage>, IEcoCircleInputMessage
    {
        [Required]
        [JsonProperty("tenantAssociation")]
        public new EcoCircleTenantIdAssociation[] TenantAssociations { get; set; }
    }
}
