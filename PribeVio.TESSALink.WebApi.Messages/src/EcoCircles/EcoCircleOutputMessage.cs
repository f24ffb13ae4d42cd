/*
 * Eco circle as sent to clients, with an asset count, tenant details and tenant associations.
 * ToEcoCircle rebuilds an EcoCircle model, passing this object in as the circle data.
 */
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.EcoCircles;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.EcoCircles
{
    public class EcoCircleOutputMessage : EcoCircleMessage<EcoCircleOutputMessage>, IEcoCircle, IEcoCircleOutputMessage, IOutputMessage
    {
        [JsonProperty("assetCount")]
        public int AssetCount { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }
        [JsonProperty("tenantName")]
        public string TenantName { get; set; }
        [JsonProperty("tenantAssociation")]
        public EcoCircleTenantAssociation[] TenantNameAssociations { get; set; }

        public EcoCircle ToEcoCircle()
        {
            var ecoCircle = EcoCircle.CreateNew(TenantId, this);
            ecoCircle.Id = Id;
            // Copies the inherited TenantAssociations onto the model. TenantNameAssociations, the
            // array serialized as tenantAssociation, is not copied.
            ecoCircle.TenantAssociations = TenantAssociations;
            return ecoCircle;
        }
    }
}
