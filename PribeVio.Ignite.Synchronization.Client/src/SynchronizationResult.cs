/*
 * Outcome and figures of one synchronization run: counts and durations for documents and files,
 * total file size, the operation, and a status that starts as Stopped.
 */
namespace PribeVio.Ignite.Synchronization.Client;

public class SynchronizationResult
{
    public SynchronizationResult()
    {
        Status = SynchronizationStatus.Stopped;
    }

    public int DocumentCount { get; set; }

    public double DocumentsDurationInSeconds { get; set; }

    public int FileCount { get; set; }

    public double FilesDurationInSeconds { get; set; }

    public SynchronizationOperation Operation { get; set; }

    public bool Result { get; set; }

    public SynchronizationStatus Status { get; set; }

    public double TotalFilesSizeInMB { get; set; }
}
