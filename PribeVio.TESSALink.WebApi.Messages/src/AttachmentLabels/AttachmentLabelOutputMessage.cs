/*
 * Label as returned to clients, adding id, tenant and global fields; ToAttachmentLabel turns the
 * message back into an AttachmentLabel model.
 */
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AttachmentLabels;

namespace PribeVio.TESSALink.WebApi.Messages.AttachmentLabels
{
    public class AttachmentLabelOutputMessage : AttachmentLabelMessage<AttachmentLabelOutputMessage>, IAttachmentLabelOutputMessage
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string Id { get; set; }
        [Newtonsoft.Json.JsonProperty("isGlobal")]
        public bool IsGlobal { get; set; }
        [Newtonsoft.Json.JsonProperty("tenantId")]
        public string TenantId { get; set; }
        [Newtonsoft.Json.JsonProperty("tenantName")]
        public string TenantName { get; set; }

        public AttachmentLabel ToAttachmentLabel()
        {
            var label = AttachmentLabel.CreateNew(this.TenantId, this);
            // Replaces whatever Id CreateNew left with this message's Id, null included, so the
            // model keeps the identity the client sent.
            label.Id = Id;
            return label;
        }
    }
}
