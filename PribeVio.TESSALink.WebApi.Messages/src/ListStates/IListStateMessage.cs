using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.ListStates
{
    /// <summary>
    /// Fields of the list state message, shared by its input and output forms.
    /// </summary>
    public interface IListStateMessage : IMessage
    {
    }
}
