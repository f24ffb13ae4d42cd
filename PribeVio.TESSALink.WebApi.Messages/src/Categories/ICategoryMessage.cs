using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Categories
{
    /// <summary>
    /// Fields of the category message, shared by its input and output forms.
    /// </summary>
    public interface ICategoryMessage : IMessage
    {
    }
}
