using PribeVio.Ignite.Domain.Synchronization;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.Ignite
{
    /// <summary>
    /// An empty implementation used as a placeholder by submodules. This will not sync any data.
    /// </summary>
    public class EmptySynchronizationRepository : ILocalDatabaseSynchronizationRepository, ISynchronizationRepository
    {
        /// <summary>
        /// Closes the database if it is locked.
        /// </summary>
        /// <param name="tenantId"></param>
        public void CloseDatabase(string tenantId)
        {
        }

        /// <summary>
        /// Tears down the local database entirely if it exists.
        /// </summary>
        public void DeleteDatabase(string tenantId)
        {
        }

        /// <summary>
        /// Returns true if the passed Id exists in data
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public async Task<bool> Exists(string tenantId, string entityId)
        {
            // Reports every id as absent, so callers never find existing data through this store.
            return false;
        }

        /// <summary>
        /// Returns an expando object types that are decoded that represent the raw JSON data in storage
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="entityIds"></param>
        /// <returns></returns>
        public async Task<IdContentsEntry[]> Get(string tenantId, params string[] entityIds)
        {
            // Returns null rather than an empty array, so callers must check for null before
            // looping.
            return null;
        }

        /// <summary>
        /// Returns an ExpandoObject if the type exists, otherwise null.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public async Task<ExpandoObject> Get(string tenantId, string entityId)
        {
            return null;
        }

        /// <summary>
        /// Returns all documents of the type Branch
        /// </summary>
        /// <returns></returns>
        public IgniteDocument[] GetBranchDocuments(string tenantId)
        {
            return null;
        }

        /// <summary>
        /// Returns the current directory in which this database is managed.
        /// </summary>
        /// <returns></returns>
        public string GetCurrentDirectory(string tenantId)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns all documents that have a TypeName of Metrics.Document
        /// </summary>
        /// <returns></returns>
        public async Task<Domain.Metrics.IMetric[]> GetMetricsDocuments(string tenantId)
        {
            return null;
        }

        /// <summary>
        /// Publishes a document into memory and also into storage
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        public async Task<bool> Publish(string tenantId, string entityId, object document)
        {
            // Reports success even though nothing is stored.
            return true;
        }

        /// <summary>
        /// Publishes JSON data into memory and into storage
        /// </summary>
        /// <param name="expandoObjectDocuments"></param>
        /// <returns></returns>
        public async Task<bool> Publish(string tenantId, IdContentsEntry[] expandoObjectDocuments, bool convert = false)
        {
            return true;
        }

        /// <summary>
        /// Removes a document from memory and storage
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="entityId"></param>
        public Task Remove(string tenantId, string entityId)
        {
            // This method is not async and returns a completed task; the others are async and
            // contain no awaits.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs a command on a document with the specified Id
        /// </summary>
        /// <param name="documentId"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public async Task<bool> RunCommand(string tenantId, string command, string documentId)
        {
            return true;
        }
    }
}
