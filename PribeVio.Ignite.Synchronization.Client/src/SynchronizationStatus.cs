/*
 * States reported through SynchronizationStatusReported and kept in SynchronizationResult.
 */
namespace PribeVio.Ignite.Synchronization.Client;

public enum SynchronizationStatus
{
    Stopped,
    Uploading,
    Downloading,
    Metrics,
    Completed,
    Initializing,
    Exporting,
    Retrying
}
