using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.ListStates
{
    /// <summary>
    /// Response shape of the list state.
    /// </summary>
    public interface IListStateOutputMessage : IListStateMessage, IOutputMessage
    {
    }
}
