/*
 * Custom status as sent to clients; ToCustomStatus rebuilds the model from this message.
 */
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.CustomStatuses;

namespace PribeVio.TESSALink.WebApi.Messages.CustomStatuses
{
    public class CustomStatusOutputMessage : CustomStatusMessage<CustomStatusOutputMessage>, ICustomStatusOutputMessage
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string Id { get; set; }
        [Newtonsoft.Json.JsonProperty("tenantId")]
        public string TenantId { get; set; }

        public CustomStatus ToCustomStatus()
        {
            // Only this message is passed in. TenantId is not handed over separately, and Id is
            // copied on the next line.
            var customStatus = CustomStatus.CreateNew(this);
            customStatus.Id = Id;
            return customStatus;
        }
    }
}
