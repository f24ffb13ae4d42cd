using Newtonsoft.Json;

namespace PribeVio.Ignite.Domain.Synchronization
{
    /// <summary>
    /// Configuration of synchronization options based on entity type.  
    /// Excluded entity types will not be synchronized with the Offline Data Store
    /// </summary>
    [NotSynchronizable()]
    public class SyncOptions : DomainEntity, ISyncOptions
    {
        /// <summary>
        /// A new instance starts with an empty array, so nothing is excluded by default.
        /// </summary>
        internal SyncOptions()
        {
            this.ExcludedEntityTypes = new string[0];
        }

        /// <summary>
        /// An array of domain entity types to exclude from synchronization
        /// </summary>
        [JsonProperty("excludedEntityTypes")]
        public string[] ExcludedEntityTypes { get; set; }

        /// <summary>
        /// Creates a new instance of SyncOptions with a given list of Excluded Entity Types
        /// </summary>
        /// <param name="excludedEntityTypes"></param>
        /// <returns></returns>
        public static SyncOptions CreateNew(string[] excludedEntityTypes)
        {
            // The array is assigned as given, so a null argument leaves ExcludedEntityTypes null.
            SyncOptions syncOptions = new SyncOptions()
                .SetEntityTypeToFilter(excludedEntityTypes);

            return syncOptions;
        }

        /// <summary>
        /// Creates a new instance of SyncOptions from an existing instance
        /// </summary>
        /// <param name="syncOptions"></param>
        /// <returns></returns>
        public static SyncOptions CreateNew(ISyncOptions syncOptions)
        {
            // The source's array is kept as the same reference, so both instances share it; a null
            // source throws.
            return CreateNew(syncOptions.ExcludedEntityTypes);
        }

        /// <summary>
        /// Sets the list of Excluded Entity Types
        /// </summary>
        /// <param name="excludedEntityTypes"></param>
        /// <returns></returns>
        public SyncOptions SetEntityTypeToFilter(string[] excludedEntityTypes)
        {
            // The array reference is stored as it is, without copying or checking.
            this.ExcludedEntityTypes = excludedEntityTypes;
            return this;
        }

        /// <summary>
        /// Updates the values of the instance from values of a second instance
        /// </summary>
        /// <param name="SyncOptions"></param>
        /// <returns></returns>
        public SyncOptions Update(ISyncOptions SyncOptions)
        {
            // Only the excluded types are copied; a null argument throws.
            return SetEntityTypeToFilter(SyncOptions.ExcludedEntityTypes);
        }
    }
}
