/*
 * Abstract base with a form type's name, description and recommended action. StringLength lets
 * null pass, so only Name must be present. Name and RecommendedAction are capped at 50 characters
 * and Description at 250.
 */
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.FormTypes;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.FormTypes
{
    public abstract class FormTypeMessage<T> : Message<T>, IFormTypeMessage
    {
        [StringLength(250), JsonProperty("description")]
        public string Description { get; set; }
        [Required]
        [StringLength(50), JsonProperty("name")]
        public string Name { get; set; }
        [StringLength(50), JsonProperty("recommendedAction")]
        public string RecommendedAction { get; set; }
    }
}
