using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.ReorderContacts
{
    /// <summary>
    /// Fields of the reorder contact message, shared by its input and output forms.
    /// </summary>
    public interface IReorderContactMessage : IMessage
    {
        string[] AssignedTo { get; set; }
        string Description { get; set; }
        string Email { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string TenantId { get; set; }
    }
}
