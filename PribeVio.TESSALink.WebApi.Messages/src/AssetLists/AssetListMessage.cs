/*
 * Abstract base for asset list messages, holding a list name, an optional assignee and the ids of
 * the listed assets; only the name is marked required.
 */
using PribeVio.Ignite.Messages;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;


namespace PribeVio.TESSALink.WebApi.Messages.AssetLists
{
    public abstract class AssetListMessage<T> : Message<T>, IAssetListMessage
    {
        #region Properties

        [JsonProperty("assetIds")]
        public string[] AssetIds { get; set; }

        [JsonProperty("assignedTo")]
        public string AssignedTo { get; set; }

        [Required]
        [JsonProperty("name")]
        public string Name { get; set; }

        #endregion
    }
}
