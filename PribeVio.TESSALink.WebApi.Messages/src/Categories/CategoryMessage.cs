/*
 * Shared category fields and validation, inherited by the category input and output messages.
 */
using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Categories;
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Categories
{
    public abstract class CategoryMessage<T> : Message<T>, ICategoryMessage
    {
        /// <summary>
        /// Optional, but at most 250 characters when present; StringLength lets null through.
        /// </summary>
        [JsonProperty("description")]
        [StringLength(250)]
        public string Description { get; set; }
        [Required]
        [StringLength(100)]
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Parent Category.
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject ParentCategory { get; set; }
        [JsonProperty("parentCategoryId")]
        public string ParentCategoryId { get; set; }
        /// <summary>
        /// Required rejects only a null array, so an empty tagIds array still validates.
        /// </summary>
        [Required]
        [JsonProperty("tagIds")]
        public string[] TagIds { get; set; }
        /// <summary>
        /// TagNames and Tags are kept out of JSON here; the output message redeclares both with
        /// JSON names.
        /// </summary>
        [JsonIgnore]
        public string TagNames { get; set; }
        [JsonIgnore]
        public IdNameValueObject[] Tags { get; set; }
    }
}
