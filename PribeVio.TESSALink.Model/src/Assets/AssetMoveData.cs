/*
 * Carries a request to move assets, listed by id, to a target tenant, owner and location, along
 * with the outcome fields Success and ResultMessages. Property names are mapped explicitly for
 * JSON.
 */
namespace PribeVio.TESSALink.Model.Assets
{
    using Ignite;
    using Newtonsoft.Json;

    public class AssetMoveData : ValueObject
    {
        [JsonProperty("assetIds")]
        public string[] AssetIds
        {
            get;
            set;
        }

        /// <summary>
        /// The three option flags default to true. An explicit JSON null still overrides that
        /// default and sets the flag to null.
        /// </summary>
        [JsonProperty("createAssetSchedulesOnTarget")]
        public bool? CreateAssetSchedulesOnTarget
        {
            get;
            set;
        } = true;

        [JsonProperty("createDependenciesOnTarget")]
        public bool? CreateDependenciesOnTarget
        {
            get;
            set;
        } = true;

        [JsonProperty("removeFromSource")]
        public bool? RemoveFromSource
        {
            get;
            set;
        } = true;

        /// <summary>
        /// Starts as an empty array so readers can enumerate it without a null check, unless a
        /// payload sets it to null.
        /// </summary>
        [JsonProperty("resultMessages")]
        public string[] ResultMessages
        {
            get;
            set;
        } = System.Array.Empty<string>();

        [JsonProperty("success")]
        public bool? Success
        {
            get;
            set;
        }

        [JsonProperty("targetLocationId")]
        public string TargetLocationId
        {
            get;
            set;
        }

        [JsonProperty("targetOwnerId")]
        public string TargetOwnerId
        {
            get;
            set;
        }

        [JsonProperty("targetTenantId")]
        public string TargetTenantId
        {
            get;
            set;
        }
    }
}
