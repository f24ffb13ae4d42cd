/*
 * Carries a JSON-mapped summary of a task over a set of assets: the asset ids and list, counts of
 * current, due and overdue items, location, owner, the myselfOnly flag, and the next and oldest
 * due dates.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Tasks
{
    public class AssetTask : ValueObject
    {
        [JsonProperty("assetIds")]
        public string[] AssetIds { get; set; }

        [JsonProperty("assetList")]
        public IdNameValueObject AssetList { get; set; }

        [JsonProperty("assetsCurrentCount")]
        public int AssetsCurrentCount { get; set; }

        [JsonProperty("assetsDueCount")]
        public int AssetsDueCount { get; set; }
        [JsonProperty("assetsOverDueCount")]
        public int AssetsOverDueCount { get; set; }

        [JsonProperty("location")]
        public IdNameValueObject Location { get; set; }

        [JsonProperty("myselfOnly")]
        public bool MyselfOnly { get; set; }

        /// <summary>
        /// Both due dates are nullable, so a task without such a date serializes them as null
        /// instead of a default DateTime.
        /// </summary>
        [JsonProperty("nextDueDate")]
        public DateTime? NextDueDate { get; set; }

        [JsonProperty("oldestDueDate")]
        public DateTime? OldestDueDate { get; set; }

        [JsonProperty("owner")]
        public IdNameValueObject Owner { get; set; }
    }
}
