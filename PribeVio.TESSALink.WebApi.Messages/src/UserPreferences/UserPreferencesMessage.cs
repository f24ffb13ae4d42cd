/*
 * Defines the JSON shape of a user's preferences as a base for concrete messages, with T handed on
 * to the Message base. Each property carries an explicit JsonProperty name, so the wire names stay
 * fixed whatever naming settings the serializer uses. The Required attributes only take effect
 * where DataAnnotations validation is actually run on the message.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.UserPreferences;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.UserPreferences
{
    /// <summary>
    /// The preferences a user edits, shared by input and output. Tenant, user and measurement
    /// preferences are required, as on the domain preferences.
    /// </summary>
    public abstract class UserPreferencesMessage<T> : Message<T>, IUserPreferencesMessage
    {
        [JsonProperty("autoCopyLastOrderNumberAndPONumber")]
        public bool AutoCopyLastOrderNumberAndPONumber { get; set; }

        [JsonProperty("culture")]
        public string Culture { get; set; }

        [JsonProperty("dateFormatPreference")]
        public DateFormatPreference DateFormatPreference { get; set; }

        /// <summary>
        /// Nullable, so a message that omits the field carries null rather than the enum's first
        /// value.
        /// </summary>
        [JsonProperty("geolocationAccuracy")]
        public IgniteGeolocationAccuracy? GeolocationAccuracy { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        /// <summary>
        /// For an array, Required only rejects null, so an empty array passes validation.
        /// </summary>
        [Required]
        [JsonProperty("measurementPreferences")]
        public MeasurementPreference[] MeasurementPreferences { get; set; }

        [JsonProperty("photoResolution")]
        public PhotoResolution PhotoResolution { get; set; }

        [JsonProperty("previewCertAsDefault")]
        public bool PreviewCertAsDefault { get; set; }

        [JsonProperty("rememberLastOwnerAndLocation")]
        public bool RememberLastOwnerAndLocation { get; set; }

        [JsonProperty("synchronizationOptions")]
        public ApplicationSpecificSelectiveSynchronizationOptions SynchronizationOptions { get; set; }

        /// <summary>
        /// For strings, Required rejects null, empty and whitespace-only values, because
        /// AllowEmptyStrings is left false.
        /// </summary>
        [Required]
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [Required]
        [JsonProperty("userId")]
        public string UserId { get; set; }
    }
}
