/*
 * Describes a synchronization branch by the identifiers of its head and tail changes.
 */
namespace PribeVio.Ignite.Domain.Synchronization
{
    public interface IBranch
    {
        string HeadChangeId { get; }

        string TailChangeId { get; }
    }
}
