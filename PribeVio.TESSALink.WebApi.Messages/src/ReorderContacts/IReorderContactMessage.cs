using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.ReorderContacts
{
    /// <summary>
    /// Fields of the reorder contact message, shared by its input and output forms.
    /// </summary>
    public interface IReorderContactMessage : IMessage
    {
    }
}
