using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.HoseStrings
{
    /// <summary>
    /// Fields of the hose string message, shared by its input and output forms.
    /// </summary>
    public interface IHoseStringMessage : IMessage
    {
    }
}
