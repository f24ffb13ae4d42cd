/*
 * JSON input carrying an order value, a customer PO value and a list of form ids. No field is
 * validated, so any of them may be null.
 */
using PribeVio.Ignite.Messages;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    public class ChangeOrderAndCustPOInputMessage : IInputMessage
    {
        [JsonProperty("custPO")]
        public string CustPO { get; set; }
        [JsonProperty("formIds")]
        public string[] FormIds { get; set; }
        [JsonProperty("order")]
        public string Order { get; set; }        
    }
}
