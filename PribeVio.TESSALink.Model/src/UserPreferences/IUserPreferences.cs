using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.TESSALink.Model.TenantPreferences;

namespace PribeVio.TESSALink.Model.UserPreferences
{
    /// <summary>
    /// Preferences of one user within one tenant. DueDateCalculationType and MaximumFetchedRecords
    /// are copied from the tenant preferences when the preferences are read.
    /// </summary>
    public interface IUserPreferences : IAggregateRoot
    {
        bool AutoCopyLastOrderNumberAndPONumber { get; }
        string Culture { get; }
        DateFormatPreference DateFormatPreference { get; }
        DueDateCalculationType DueDateCalculationType { get; }
        IgniteGeolocationAccuracy? GeolocationAccuracy { get; }
        string Language { get; }
        int MaximumFetchedRecords { get; }
        MeasurementPreference[] MeasurementPreferences { get; }
        PhotoResolution PhotoResolution { get; }
        bool PreviewCertAsDefault { get; }
        bool RememberLastOwnerAndLocation { get; }
        ApplicationSpecificSelectiveSynchronizationOptions SynchronizationOptions { get; }
        string UserId { get; }
    }
}
