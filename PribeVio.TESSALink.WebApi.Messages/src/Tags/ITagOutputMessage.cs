using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Tags;

namespace PribeVio.TESSALink.WebApi.Messages.Tags
{
    /// <summary>
    /// Response shape of the tag. It reads as ITag, so the domain factory can copy from it.
    /// </summary>
    public interface ITagOutputMessage : ITagMessage, IOutputMessage, ITag
    {
    }
}
