/*
 * Stage a synchronization reports through SynchronizationCurrentOperationReported.
 */
namespace PribeVio.Ignite.Synchronization.Client;

public enum SynchronizationCurrentOperation
{
    PullGlobal,
    PullSpecific,
    PushGlobal,
    PushSpecific,
    Completed
}
