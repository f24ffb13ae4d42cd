using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.ReorderContacts;

namespace PribeVio.TESSALink.WebApi.Messages.ReorderContacts
{
    /// <summary>
    /// Request body of the reorder contact.
    /// </summary>
    public interface IReorderContactInputMessage : IReorderContactMessage, IInputMessage
    {
    }
}
