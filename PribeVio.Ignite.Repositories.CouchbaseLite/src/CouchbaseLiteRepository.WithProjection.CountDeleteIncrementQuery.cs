using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using PribeVio.Ignite.Repositories.CouchbaseLite.ContractResolvers;
using System;
using System.Collections.Generic;
using System.Linq;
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
        /// Runs a SQL++ text query on the local database. `[bucketName]` in the text names that
        /// database, $type is this repository's document type and $1, $2, ... are the parameters
        /// in order. Each row is a document's id and its fields under "contents" (a row without
        /// "contents" is the entity itself).
        /// </summary>
        public override Task<T[]> Query(string query, params object[] parameters)
        {
            if (_databaseService.Database == null)
            {
                CreateDatabase(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            }

            var textQuery = _databaseService.Database.CreateQuery(query.Replace("[bucketName]", _databaseService.Database.Name));
            var queryParameters = new Parameters().SetString("type", GetDomainEntityName());
            for (int i = 0; i < (parameters?.Length ?? 0); i++)
            {
                queryParameters.SetValue((i + 1).ToString(), parameters[i]);
            }

            textQuery.Parameters = queryParameters;

            var rows = textQuery.Execute().Select(row => row.TryGetValue("contents", out object contents) && contents is IDictionary<string, object> fields
                ? new Dictionary<string, object>(fields) { ["id"] = row.TryGetValue("id", out object id) ? id : null }
                : row.ToDictionary(column => column.Key, column => column.Value));

            return Task.FromResult(JsonConvert.DeserializeObject<T[]>(JsonConvert.SerializeObject(rows), new JsonSerializerSettings { ContractResolver = new IdContractResolver() }));
        }
    }
}
