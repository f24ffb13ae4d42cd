/*
 * Holds Couchbase Lite settings for database encryption and Sync Gateway replication, and maps
 * each property to a camelCase JSON name through Newtonsoft.Json attributes. The class only
 * carries values and does not check them or check that the flags agree with one another.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Repositories.CouchbaseLite
{
    public class CouchbaseLiteOptions
    {
        [JsonProperty("continuousReplication")]
        public bool ContinuousReplication { get; set; }

        /// <summary>
        /// Stays null when the JSON has no encryptionKey entry.
        /// </summary>
        [JsonProperty("encryptionKey")]
        public string? EncryptionKey { get; set; }

        [JsonProperty("isEncryptionEnabled")]
        public bool IsEncryptionEnabled { get; set; }

        [JsonProperty("pullReplication")]
        public bool PullReplication { get; set; }

        [JsonProperty("pushReplication")]
        public bool PushReplication { get; set; }

        [JsonProperty("syncGatewayPassword")]
        public string? SyncGatewayPassword { get; set; }

        [JsonProperty("syncGatewayUrl")]
        public string? SyncGatewayUrl { get; set; }

        [JsonProperty("syncGatewayUsername")]
        public string? SyncGatewayUsername { get; set; }
    }
}
