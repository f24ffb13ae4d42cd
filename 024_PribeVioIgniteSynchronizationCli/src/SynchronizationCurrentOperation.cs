namespace PribeVio.Ignite.Synchronization.Client;

/// <summary>
/// Which phase a running synchronisation is in.
/// </summary>
public enum SynchronizationCurrentOperation
{
    PullGlobal,
    PullSpecific,
    PushGlobal,
    PushSpecific,
    Completed,
    /// <summary>
    /// Nothing left to resume: the state a run leaves behind once it has reported Completed.
    /// </summary>
    Idle = Completed,
    /// <summary>
    /// The first synchronisation (metadata included) has been completed.
    /// </summary>
    Metadata = Completed,
    Full,
    InitializingPull,
    InitializingPush,
    DemandForInitialDownload,
    TenantSpecificDownload,
    UploadChanges,
    UploadAndDemandForInitialDownload
}
