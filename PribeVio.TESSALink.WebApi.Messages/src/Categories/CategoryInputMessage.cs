/*
 * ParentCategoryId here hides the base's property of the same name and JSON key, so code holding a
 * CategoryMessage reference reads the base's separate value.
 */
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Categories;

namespace PribeVio.TESSALink.WebApi.Messages.Categories
{
    public class CategoryInputMessage : CategoryMessage<CategoryInputMessage>, ICategoryInputMessage
    {
        [Newtonsoft.Json.JsonProperty("parentCategoryId")]
        public string ParentCategoryId { get; set; }
    }
}
