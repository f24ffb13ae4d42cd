namespace PribeVio.Ignite
{
    /// <summary>
    /// Durations are nullable, and a null one makes a cache write throw while IsEnabled is true.
    /// </summary>
    public class MemoryCacheOptions
    {
        /// <summary>
        /// Minutes used for large objects that are static during the session
        /// </summary>
        public uint? CachingTimeinMinutesLarge { get; set; }

        /// <summary>
        /// Minutes used for objects of medium size that are static during the session
        /// </summary>
        public uint? CachingTimeinMinutesMedium { get; set; }

        /// <summary>
        /// Minutes used for smaller objects that are not static during the session, but can be cached for less chattiness
        /// </summary>
        public uint? CachingTimeinMinutesSmall { get; set; }

        /// <summary>
        /// When set, the cache is enabled for requests that use caching
        /// </summary>
        public bool IsEnabled { get; set; }
    }
}
