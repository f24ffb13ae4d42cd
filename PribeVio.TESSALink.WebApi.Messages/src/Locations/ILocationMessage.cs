using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Locations
{
    /// <summary>
    /// Fields of the location message, shared by its input and output forms.
    /// </summary>
    public interface ILocationMessage : IMessage
    {
    }
}
