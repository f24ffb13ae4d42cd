using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.ListStates
{
    /// <summary>
    /// Request body of the list state.
    /// </summary>
    public interface IListStateInputMessage : IListStateMessage, IInputMessage
    {
    }
}
