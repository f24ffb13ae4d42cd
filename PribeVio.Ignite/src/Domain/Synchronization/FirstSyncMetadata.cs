using Newtonsoft.Json;
using System.Collections.Generic;

namespace PribeVio.Ignite.Domain.Synchronization
{
    /// <summary>
    /// a projection aggregated information on the familiy of domain entities
    /// </summary>
    public class FirstSyncMetadata
    {
        /// <summary>
        /// Plain data with no checks; any member may be null.
        /// </summary>
        public string DatabaseFileName { get; set; }
        public List<FileVersion> Files { get; set; }
        public string GlobalServerChangeId { get; set; }
        public string ServerChangeId { get; set; }
    }
}
