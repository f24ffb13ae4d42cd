/*
 * Well trace reading message that can be used both as an input message and as IWellTraceData.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Custom.WelvoLix;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Custom.WelvoLix
{
    public class WellTraceInputMessage : Message<WellTraceInputMessage>, IWellTraceInputMessage, IWellTraceData
    {
        [Required]
        [JsonProperty("chipId")]
        public string ChipId { get; set; }
        /// <summary>
        /// Read from the JSON key filename, not fileInternalName.
        /// </summary>
        [Required]
        [JsonProperty("filename")]
        public string FileInternalName { get; set; }
        [Required]
        [JsonProperty("readerId")]
        public string ReaderId { get; set; }
        /// <summary>
        /// Nullable so that Required can catch a missing timestamp; a non-nullable DateTime would
        /// default to DateTime.MinValue and pass.
        /// </summary>
        [Required]
        [JsonProperty("timestamp")]
        public System.DateTime? Timestamp { get; set; }
    }
}
