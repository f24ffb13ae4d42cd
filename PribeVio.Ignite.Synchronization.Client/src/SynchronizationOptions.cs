/*
 * Settings for the synchronization client, bound from the SynchronizationOptions configuration
 * section by AddSynchronization. SynchronizationHubClient reads the two remote URLs, chosen by
 * whether the user is a government user, and the two timeouts, which are zero when unset. The
 * other settings keep the defaults set here when not configured.
 */
using Newtonsoft.Json;

namespace PribeVio.Ignite.Synchronization.Client;

public class SynchronizationOptions
{
    [JsonProperty("certSyncCheckResultIntervalInSeconds")]
    public int CertSyncCheckResultIntervalInSeconds { get; set; } = 5;

    [JsonProperty("certSyncURL")]
    public string? CertSyncURL { get; set; }

    [JsonProperty("handshakeTimeoutInSeconds")]
    public int HandshakeTimeoutInSeconds { get; set; }

    [JsonProperty("parallelFilesDownloadSize")]
    public int ParallelFilesDownloadSize { get; set; } = 80;

    [JsonProperty("remoteGovSynchronizationURL")]
    public string? RemoteGovSynchronizationURL { get; set; }

    [JsonProperty("remoteSynchronizationURL")]
    public string? RemoteSynchronizationURL { get; set; }

    [JsonProperty("serverTimeoutInMinutes")]
    public int ServerTimeoutInMinutes { get; set; }

    [JsonProperty("syncResultsContainer")]
    public string SyncResultsContainer { get; set; } = "sync-results";

    [JsonProperty("useParallelFilesDownload")]
    public bool UseParallelFilesDownload { get; set; } = true;
}
