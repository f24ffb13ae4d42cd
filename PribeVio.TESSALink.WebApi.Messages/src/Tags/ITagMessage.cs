using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Tags
{
    /// <summary>
    /// Fields of the tag message, shared by its input and output forms.
    /// </summary>
    public interface ITagMessage : IMessage
    {
    }
}
