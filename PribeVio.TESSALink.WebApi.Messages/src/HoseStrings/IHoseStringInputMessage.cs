using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.HoseStrings
{
    /// <summary>
    /// Request body of the hose string.
    /// </summary>
    public interface IHoseStringInputMessage : IHoseStringMessage, IInputMessage
    {
    }
}
