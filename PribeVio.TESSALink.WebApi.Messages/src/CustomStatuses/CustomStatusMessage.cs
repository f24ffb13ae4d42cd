/*
 * Shared custom status fields: a base asset status type and a name of at most 100 characters.
 */
using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CustomStatuses;

namespace PribeVio.TESSALink.WebApi.Messages.CustomStatuses
{
    public abstract class CustomStatusMessage<T> : Message<T>, ICustomStatusMessage
    {
        /// <summary>
        /// No JSON name is set, and Required cannot fail on this non-nullable enum.
        /// </summary>
        [Required]
        public AssetStatusType BasedOn { get; set; }
        [Required]
        [StringLength(100)]
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }
    }
}
