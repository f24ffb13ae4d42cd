using Couchbase.Lite;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Document = Couchbase.Lite.Document;

namespace PribeVio.Ignite.Repositories.CouchbaseLite
{
    public partial class CouchbaseLiteRepository<T, TProjection>
    {
        private static readonly object _incrementLock = new object();

        /// <summary>
        /// Counts the entities Find returns for the predicate (not deleted, of this type and tenant).
        /// </summary>
        public override async Task<int> Count(string tenantId, Expression<Func<T, bool>> predicate)
        {
            var result = await Find(tenantId, predicate, callerMethodName: nameof(Count));
            return result.Length;
        }

        /// <summary>
        /// Removes the document itself from the local database (Remove only marks it deleted).
        /// An id with no document does nothing.
        /// </summary>
        public override async Task Delete(string tenantId, string entityId)
        {
            if (_databaseService.Database == null)
            {
                CreateDatabase(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            }

            Document document = await GetDocument(tenantId, entityId);

            if (document != null)
            {
                _databaseService.Database.Delete(document);
            }
        }

        public override async Task Delete<TKey>(string tenantId, string[] entityId)
        {
            foreach (string id in entityId ?? new string[0])
            {
                await Delete(tenantId, id);
            }
        }

        /// <summary>
        /// Keeps each named counter in its own document ("increment::name"); the first call
        /// returns initalValue, each later call one more.
        /// </summary>
        public override async Task<ulong> GetNextIncrement(string incrementName, ulong initalValue = 1)
        {
            if (_databaseService.Database == null)
            {
                CreateDatabase(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            }

            string documentId = "increment::" + incrementName;

            lock (_incrementLock)
            {
                Document document = _databaseService.Database.GetDocument(documentId);
                ulong next = document != null && document.ToDictionary().TryGetValue("value", out object current) && current != null
                    ? Convert.ToUInt64(current) + 1
                    : initalValue;

                _databaseService.Database.Save(new MutableDocument(documentId, new Dictionary<string, object> { ["type"] = "increment", ["value"] = (long)next }));

                return next;
            }
        }

        /// <summary>
        /// Couchbase Lite takes queries only through its query builder; use Find with a predicate.
        /// </summary>
        public override Task<T[]> Query(string query, params object[] parameters)
        {
            throw new NotSupportedException("The local Couchbase Lite database does not run text queries; use Find with a predicate.");
        }
    }
}
