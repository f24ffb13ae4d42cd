using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Attributes
{
    /// <summary>
    /// Request body of the attribute.
    /// </summary>
    public interface IAttributeInputMessage : IAttributeMessage, IInputMessage
    {
    }
}
