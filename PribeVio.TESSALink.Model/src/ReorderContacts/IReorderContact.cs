/*
 * Describes a reorder contact with first and last name, email, description and an AssignedTo
 * string array.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.ReorderContacts
{
    public interface IReorderContact : IAggregateRoot
    {
        string[] AssignedTo { get; }
        string Description { get; }
        string Email { get; }
        string FirstName { get; }
        string LastName { get; }

    }
}
