using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Categories;

namespace PribeVio.TESSALink.WebApi.Messages.Categories
{
    /// <summary>
    /// Fields of the category message, shared by its input and output forms.
    /// </summary>
    public interface ICategoryMessage : IMessage
    {
        string Description { get; set; }
        string Name { get; set; }
        IdNameValueObject ParentCategory { get; set; }
        string ParentCategoryId { get; set; }
        string[] TagIds { get; set; }
        string TagNames { get; set; }
        IdNameValueObject[] Tags { get; set; }
    }
}
