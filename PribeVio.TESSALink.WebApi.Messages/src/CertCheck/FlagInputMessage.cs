/*
 * Flag request that inherits the optional latitude and longitude; only assetId is required.
 */
using System.ComponentModel.DataAnnotations;
using PribeVio.TESSALink.Model.CertCheck;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.CertCheck
{
    public class FlagInputMessage : CertCheckInputMessage
    {
        [Required]
        [JsonProperty("assetId")]
        public string AssetId { get; set; }
        [JsonProperty("comments")]
        public string Comments { get; set; }
        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }
        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }
        /// <summary>
        /// An omitted urgency deserializes to the enum's zero value.
        /// </summary>
        [JsonProperty("urgency")]
        public UrgencyTypes Urgency { get; set; }
    }
}
