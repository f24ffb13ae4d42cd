using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Attributes
{
    /// <summary>
    /// Fields of the attribute message, shared by its input and output forms.
    /// </summary>
    public interface IAttributeMessage : IMessage
    {
    }
}
