using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Categories;

namespace PribeVio.TESSALink.WebApi.Messages.Categories
{
    /// <summary>
    /// Request body of the category.
    /// </summary>
    public interface ICategoryInputMessage : ICategoryMessage, IInputMessage
    {
    }
}
