using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Locations
{
    /// <summary>
    /// Request body of the location.
    /// </summary>
    public interface ILocationInputMessage : ILocationMessage, IInputMessage
    {
    }
}
