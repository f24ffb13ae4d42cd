using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Tags
{
    /// <summary>
    /// Represents an input message used for creating and updating tag.
    /// </summary>
    public class TagInputMessage : TagMessage<TagInputMessage>, ITagInputMessage
    {
    }
}
