using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.ReorderContacts;

namespace PribeVio.TESSALink.WebApi.Messages.ReorderContacts
{
    /// <summary>
    /// Response shape of the reorder contact. It reads as IReorderContact, so the domain factory
    /// can copy from it.
    /// </summary>
    public interface IReorderContactOutputMessage : IReorderContactMessage, IOutputMessage, IReorderContact
    {
    }
}
