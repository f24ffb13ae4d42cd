/*
 * Result of a cert check as returned to callers, with asset details, dates, images and a
 * ResultType outcome.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.CertCheck;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.CertCheck
{
    public class ResultOutputMessage : Message<ResultOutputMessage>, IResultOutputMessage
    {
        /// <summary>
        /// Byte arrays go out as base64 strings in the JSON.
        /// </summary>
        [JsonProperty("assetCreatorLogo")]
        public byte[] AssetCreatorLogo { get; set; }
        [JsonProperty("assetDescription")]
        public string AssetDescription { get; set; }
        /// <summary>
        /// Nullable, so an unknown date is written as null rather than as DateTime.MinValue.
        /// </summary>
        [JsonProperty("assetExpirationDate")]
        public DateTime? AssetExpirationDate { get; set; }
        [JsonProperty("assetId")]
        public string AssetId { get; set; }
        [JsonProperty("assetImage")]
        public byte[] AssetImage { get; set; }
        [JsonProperty("assetLocation")]
        public string AssetLocation { get; set; }
        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }
        /// <summary>
        /// Non-nullable, so it is sent as false when never set.
        /// </summary>
        [JsonProperty("canDownloadCertificate")]
        public bool CanDownloadCertificate { get; set; }
        [JsonProperty("certificationDate")]
        public DateTime? CertificationDate { get; set; }
        /// <summary>
        /// Left out of the JSON, so only server-side code holding the object can see it.
        /// </summary>
        [JsonIgnore]
        public string Id { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("resultType")]
        public ResultType ResultType { get; set; }
    }
}
