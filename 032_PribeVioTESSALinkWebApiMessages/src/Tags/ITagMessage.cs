using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Tags;

namespace PribeVio.TESSALink.WebApi.Messages.Tags
{
    /// <summary>
    /// Fields of the tag message, shared by its input and output forms.
    /// </summary>
    public interface ITagMessage : IMessage
    {
        string Name { get; set; }
    }
}
