/*
 * Category as sent to clients. It redeclares ParentCategory, TagNames and Tags with JSON names in
 * place of the base's ignored ones, and ToCategory rebuilds a Category model from the message.
 */
using System.Linq;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Categories;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.WebApi.Messages.Categories
{
    public class CategoryOutputMessage : CategoryMessage<CategoryOutputMessage>, ICategoryOutputMessage
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string Id { get; set; }
        [Newtonsoft.Json.JsonProperty("isGlobal")]
        public bool IsGlobal { get; set; }
        [Newtonsoft.Json.JsonProperty("parentCategory")]
        public IdNameValueObject ParentCategory { get; set; }
        [Newtonsoft.Json.JsonProperty("tagNames")]
        public string TagNames {
            // Joins the tag names with a comma and a space, so tags named Pump and Valve give
            // "Pump, Valve". Null or empty Tags give an empty string, and the null check keeps
            // Select from throwing.
            get => Tags == null || !Tags.Any() ? string.Empty : string.Join(", ", Tags.Select(n => n.Name));
        }
        [Newtonsoft.Json.JsonProperty("tags")]
        public IdNameValueObject[] Tags { get; set; }
        [Newtonsoft.Json.JsonProperty("tenantId")]
        public string TenantId { get; set; }
        [Newtonsoft.Json.JsonProperty("tenantName")]
        public string TenantName { get; set; }

        public Category ToCategory()
        {
            var category = Category.CreateNew(this.TenantId, this);
            category.Id = Id;
            // Copies this class's Tags, which hide the base's Tags, onto the model after it is
            // created.
            category.Tags = Tags;
            return category;
        }
    }
}
