using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.UserPreferences;

namespace PribeVio.TESSALink.WebApi.Messages.UserPreferences
{
    /// <summary>
    /// Fields of the user preferences message, shared by its input and output forms.
    /// </summary>
    public interface IUserPreferencesMessage : IMessage
    {
        bool AutoCopyLastOrderNumberAndPONumber { get; set; }
        string Culture { get; set; }
        DateFormatPreference DateFormatPreference { get; set; }
        IgniteGeolocationAccuracy? GeolocationAccuracy { get; set; }
        string Language { get; set; }
        MeasurementPreference[] MeasurementPreferences { get; set; }
        PhotoResolution PhotoResolution { get; set; }
        bool PreviewCertAsDefault { get; set; }
        bool RememberLastOwnerAndLocation { get; set; }
        ApplicationSpecificSelectiveSynchronizationOptions SynchronizationOptions { get; set; }
        string TenantId { get; set; }
        string UserId { get; set; }
    }
}
