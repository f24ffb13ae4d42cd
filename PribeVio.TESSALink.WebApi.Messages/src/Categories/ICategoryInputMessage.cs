using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Categories
{
    /// <summary>
    /// Request body of the category.
    /// </summary>
    public interface ICategoryInputMessage : ICategoryMessage, IInputMessage
    {
    }
}
