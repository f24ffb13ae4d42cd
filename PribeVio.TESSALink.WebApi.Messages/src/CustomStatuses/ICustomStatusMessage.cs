using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.CustomStatuses
{
    /// <summary>
    /// Fields of the custom status message, shared by its input and output forms.
    /// </summary>
    public interface ICustomStatusMessage : IMessage
    {
    }
}
