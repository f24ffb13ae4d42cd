/*
 * Input form of a license that adds a requested quantity to the shared license fields.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.Licenses
{
    public class LicenseInputMessage : LicenseMessage<LicenseInputMessage>, ILicenseInputMessage
    {
        /// <summary>
        /// Range is inclusive, so 1 and 100 pass while 0 or 101 fail validation.
        /// </summary>
        [Required]
        [Range(1, 100)]
        [JsonProperty("quantity")]
        public int Quantity { get; set; }
    }
}
