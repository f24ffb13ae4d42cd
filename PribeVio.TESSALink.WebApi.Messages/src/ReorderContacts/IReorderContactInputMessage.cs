using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.ReorderContacts
{
    /// <summary>
    /// Request body of the reorder contact.
    /// </summary>
    public interface IReorderContactInputMessage : IReorderContactMessage, IInputMessage
    {
    }
}
