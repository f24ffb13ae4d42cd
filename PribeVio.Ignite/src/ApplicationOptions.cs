/*
 * Settings object for the application, filled by configuration binding or by Newtonsoft JSON. The
 * JsonProperty names apply only to JSON; configuration binding matches the property names
 * themselves, case-insensitively.
 */
namespace PribeVio.Ignite
{
    using System;
    using Newtonsoft.Json;

    public class ApplicationOptions
    {
        /// <summary>
        /// String arrays stay null when their key is absent, so callers must handle null as well as
        /// empty.
        /// </summary>
        [JsonProperty("allowedEndpoints")]
        public string[] AllowedEndpoints { get; set; }

        [JsonProperty("allowedOrigins")]
        public string[] AllowedOrigins { get; set; }

        [JsonProperty("apiBaseUrl")]
        public string ApiBaseUrl { get; set; }

        [JsonProperty("APIPermission")]
        public string APIPermission { get; set; }

        /// <summary>
        /// Unset booleans default to false, so every feature flag here is off unless it is
        /// configured.
        /// </summary>
        [JsonProperty("autoStartSynchronization")]
        public bool AutoStartSynchronization { get; set; }

        [JsonProperty("defaultAttachmentLabelNames")]
        public string[] DefaultAttachmentLabelNames { get; set; }

        [JsonProperty("defaultCategories")]
        public string[] DefaultCategories { get; set; }

        [JsonProperty("defaultFormTypes")]
        public string[] DefaultFormTypes { get; set; }

        [JsonProperty("enableSyncService")]
        public bool EnableSyncService { get; set; }

        [JsonProperty("fileRepositoryBaseUrl")]
        public string FileRepositoryBaseUrl { get; set; }

        [JsonProperty("govApiBaseUrl")]
        public string GovApiBaseUrl { get; set; }

        [JsonProperty("groupChanges")]
        public bool GroupChanges { get; set; }

        [JsonProperty("isMetricEnabled")]
        public bool IsMetricEnabled { get; set; }

        [JsonProperty("isRunningOnGovCloud")]
        public bool IsRunningOnGovCloud { get; set; }

        [JsonProperty("isSynchronizationEnabled")]
        public bool IsSynchronizationEnabled { get; set; }

        [JsonProperty("localizationOptions")]
        public LocalizationOptions LocalizationOptions { get; set; }

        [JsonProperty("memoryCacheOptions")]
        public MemoryCacheOptions MemoryCacheOptions { get; set; }

        [JsonProperty("rootLocationName")]
        public string RootLocationName { get; set; }

        /// <summary>
        /// Defaults to 0 when not configured; nothing in this class enforces a positive size.
        /// </summary>
        [JsonProperty("synchronizationBatchSize")]
        public int SynchronizationBatchSize { get; set; }

        [JsonProperty("termsAndConditionsURI")]
        public string TermsAndConditionsURI { get; set; }

        [JsonProperty("testbenchPermission")]
        public string TestbenchPermission { get; set; }

        [JsonProperty("useMessagingService")]
        public bool UseMessagingService { get; set; }

        [JsonProperty("useMessagingServiceForCustomMessages")]
        public bool UseMessagingServiceForCustomMessages { get; set; }

        /// <summary>
        /// Static, so neither configuration binding nor JSON touches it; it is initialized once
        /// from the application domain's base directory and can be reassigned by any caller.
        /// </summary>
        [JsonIgnore]
        public static string BaseWorkDirectory { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
    }
}
