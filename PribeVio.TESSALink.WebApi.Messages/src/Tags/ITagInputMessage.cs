using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Tags
{
    /// <summary>
    /// Request body of the tag.
    /// </summary>
    public interface ITagInputMessage : ITagMessage, IInputMessage
    {
    }
}
