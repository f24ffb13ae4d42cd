/*
 * Shared custom report fields. Every property is required, so a null in any of them fails
 * validation.
 */
using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.CustomReports;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Categories
{
    public abstract class CustomReportMessage<T> : Message<T>, ICustomReportMessage
    {
        [Required]
        [JsonProperty("code")]
        public string Code { get; set; }
        [Required]
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Typed as object, so Newtonsoft fills it with a JToken of whatever JSON shape arrives.
        /// </summary>
        [Required]
        [JsonProperty("options")]
        public object Options { get; set; }
        [Required]
        [JsonProperty("permission")]
        public string Permission { get; set; }
    }
}
