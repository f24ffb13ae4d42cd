using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Reorder
{
    /// <summary>
    /// Fields of the reorder message, shared by its input and output forms.
    /// </summary>
    public interface IReorderMessage : IMessage
    {
    }
}
