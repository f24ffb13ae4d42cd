/*
 * Extends a branch with identifiers of a server branch and a server change.
 */
namespace PribeVio.Ignite.Domain.Synchronization
{
    public interface IClientBranch : IBranch
    {
        string ServerBranchId { get; }

        string ServerChangeId { get; }
    }
}
