/*
 * Carries one check-in/out record together with the ids of the assets it applies to, so a single
 * request covers many assets.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.AssetCheckInOuts
{
    public class AssetCheckInOutMassActionInputMessage : ValueObject
    {
        [Required]
        [JsonProperty("assetCheckInOut")]
        public AssetCheckInOut AssetCheckInOut { get; set; }

        /// <summary>
        /// Required rejects a null array but lets an empty array through.
        /// </summary>
        [Required]
        [JsonProperty("assetIds")]
        public string[] AssetIds { get; set; }


    }
}
