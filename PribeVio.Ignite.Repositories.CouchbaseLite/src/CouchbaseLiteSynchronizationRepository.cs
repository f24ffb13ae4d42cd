/*
 * Stores and reads synchronized entity documents in a local Couchbase Lite database held on a
 * DatabaseService. Before touching data, the methods open the database through CreateDatabase if
 * the service has none yet. The database's name, encryption and indexes therefore come from the
 * current user and options at that moment. Reads and deletes address documents only by id, and
 * tenantId plays no part in those lookups. The batch Publish saves or removes each entry inside
 * one InBatch, while the single-entity Publish converts an entity to a Couchbase Lite dictionary
 * before saving it.
 */
using Couchbase.Lite;
using Couchbase.Lite.Query;
using PribeVio.Ignite.Domain;
using PribeVio.Ignite.Domain.Metrics;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Repositories.CouchbaseLite.Extensions;
using PribeVio.Ignite.Security;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Repositories.CouchbaseLite
{
        public class CouchbaseLiteSynchronizationRepository : ICouchbaseLiteSynchronizationRepository
    {
        private readonly CouchbaseLiteOptions _couchbaseLiteOptions;
        private readonly ICurrentUser _currentUser;
        /// <summary>
        /// Every method reads the Database property of this service, and CreateDatabase assigns it
        /// when it is null.
        /// </summary>
        private DatabaseService _databaseService;

        public CouchbaseLiteSynchronizationRepository(IOptions<CouchbaseLiteOptions> options, ICurrentUser currentUser, DatabaseService databaseService)
        {
            // Both the options wrapper and its Value must be non-null; a null currentUser is
            // reported with IgniteException rather than ArgumentNullException.
            _couchbaseLiteOptions = (options ?? throw new ArgumentNullException(nameof(options))).Value ?? throw new ArgumentNullException("Value");
            _databaseService = databaseService;
            _currentUser = currentUser ?? throw new IgniteException(nameof(currentUser));
        }

        /// <summary>
        /// Returns true when Couchbase Lite finds a document with this id; GetDocument yields null
        /// for a missing id.
        /// </summary>
        public async Task<bool> Exists(string tenantId, string entityId)
        {
            if(_databaseService.Database == null)
            {
                CreateDatabase();
            }

            var document = _databaseService.Database.GetDocument(entityId);

            return document != null;
        }

        public async Task<ExpandoObject> Get(string tenantId, string entityId)
        {
            if (_databaseService.Database == null)
            {
                CreateDatabase();
            }

            var document = _databaseService.Database.GetDocument(entityId);

            // A missing id gives null instead of an exception; otherwise the document's properties
            // are copied into an ExpandoObject.
            return document?.ToDictionary().ToExpandoObject();
        }

        /// <summary>
        /// Ids with no document are skipped, so the result can be shorter than entityIds and
        /// indexes do not line up; order follows entityIds, and a repeated id yields repeated
        /// entries.
        /// </summary>
        public async Task<IdContentsEntry[]> Get(string tenantId, params string[] entityIds)
        {
            if (_databaseService.Database == null)
            {
                CreateDatabase();
            }

            List<IdContentsEntry> result = new List<IdContentsEntry>();

            foreach(var entityId in entityIds)
            {
                var document = _databaseService.Database.GetDocument(entityId);

                if (document == null)
                {
                    continue;
                }

                result.Add(new IdContentsEntry(entityId, (document.ToDictionary()).ToExpandoObject()));
            }

            return result.ToArray();
        }

        public IgniteDocument[] GetBranchDocuments(string tenantId)
        {
            throw new NotImplementedException();
        }

        public async Task<IMetric[]> GetMetricsDocuments(string tenantId)
        {
            if (_databaseService.Database == null)
            {
                CreateDatabase();
            }

            // Matches only documents whose type is the string "metric" and whose isDeleted equals
            // false.
            IExpression expression
                = Couchbase.Lite.Query.Expression.Property("type").EqualTo(Couchbase.Lite.Query.Expression.String("metric"))
                    .And(Couchbase.Lite.Query.Expression.Property("isDeleted").EqualTo(Couchbase.Lite.Query.Expression.Boolean(false)));

            IQuery query =
                QueryBuilder
                    .Select(GetDomainEntityProperties())
                    .From(DataSource.Database(_databaseService.Database))
                    .Where(expression);

            var result = query.Execute().ToDomainEntity<Metric>();

            return result.ToArray();
        }

        /// <summary>
        /// A null or empty array returns true without opening the database.
        /// </summary>
        public async Task<bool> Publish(string tenantId, IdContentsEntry[] expandoObjectDocuments, bool convert = false)
        {
            //Exit if there is no documents to publish
            if (expandoObjectDocuments == null || !expandoObjectDocuments.Any())
            {
                return true;
            }

            if (_databaseService.Database == null)
            {
                CreateDatabase();
            }

            // InBatch groups all saves and deletes in this loop into one batch on the database.
            _databaseService.Database.InBatch(() =>
            {
                foreach (var expandoObjectDocument in expandoObjectDocuments)
                {
                    // Contents is read dynamically, so every entry needs an isDeleted member; an
                    // ExpandoObject without it makes the runtime binder throw, which ends the
                    // batch.
                    if (((dynamic)expandoObjectDocument.Contents).isDeleted)
                    {
                        // Exists and Remove contain no await, so their tasks finish synchronously
                        // and blocking on them inside the synchronous batch callback returns at
                        // once.
                        bool exists = Exists(tenantId, expandoObjectDocument.Id).GetAwaiter().GetResult();
                        
                        if(exists)
                        {
                            Remove(tenantId, expandoObjectDocument.Id).GetAwaiter().GetResult();
                        }
                    }
                    else
                    {
                        // The ExpandoObject is used through its IDictionary interface, and a
                        // document with this id is overwritten by the save.
                        var document = new MutableDocument(expandoObjectDocument.Id, (IDictionary<string, object>)expandoObjectDocument.Contents);

                        _databaseService.Database.Save(document);
                    }
                }
            });



            return true;
        }

        public async Task<bool> Publish(string tenantId, string entityId, object entity)
        {
            if (_databaseService.Database == null)
            {
                CreateDatabase();
            }

            // Only an ExpandoObject or a DomainEntity is accepted here; any other type fails the
            // cast.
            dynamic dictionary = entity is ExpandoObject expandoObject ? expandoObject.ToCouchbaseLiteDictionary() : ((DomainEntity)entity).ToCouchbaseLiteDictionary();

            // An empty conversion is rejected, and the entity's JSON is put into the message to
            // identify it.
            if (dictionary == null || dictionary.Count == 0)
            {
                throw new IgniteException($"Empty dictionary on Couchbase Lite. {JsonConvert.SerializeObject(entity)}");
            }

            var mutableDocument = new MutableDocument(entityId, dictionary);

            try
            {
                _databaseService.Database.Save(mutableDocument);
            }
            catch (Exception ex)
            {
                // Save failures are rethrown as IgniteException, keeping the serialized entity and
                // the original exception.
                throw new IgniteException(JsonConvert.SerializeObject(entity), ex);
            }

            return true;
        }

        public async Task Remove(string tenantId, string entityId)
        {
            if (_databaseService.Database == null)
            {
                CreateDatabase();
            }

            var document = _databaseService.Database.GetDocument(entityId);

            if (document != null)
            {
                _databaseService.Database.Delete(document);
            }
        }

        public async Task<bool> RunCommand(string tenantId, string command, string documentId)
        {
            return true;
        }

        /// <summary>
        /// Opens or creates the per-user database in the base work directory and makes sure the
        /// configured indexes exist. Example: TenantId "tenant::t1" and AuthenticationProviderId
        /// "auth0|u9" give the name "t1_u9".
        /// </summary>
        private void CreateDatabase()
        {
            DatabaseConfiguration databaseConfiguration = new DatabaseConfiguration()
            {
                Directory = ApplicationOptions.BaseWorkDirectory
            };

            var databaseName = _currentUser.TenantId.Replace("tenant::", "") + "_" + _currentUser.AuthenticationProviderId.Replace("auth0|", "");

            // The key is decrypted on every call, including when encryption is disabled.
            var encryptionKey = EncryptionHelper.DecryptString(_couchbaseLiteOptions.EncryptionKey);

            bool create = false;

            // Any exception from the existence check, from opening, or from rekeying sends control
            // to the create branch, which opens the database again.
            try
            {
                if (!Database.Exists(databaseName, databaseConfiguration.Directory))
                {
                    create = true;
                }
                else
                {
                    _databaseService.Database = new Database(databaseName, databaseConfiguration);
                    // An existing database is opened without a key in its configuration, and the
                    // configured key is then applied to it with ChangeEncryptionKey when encryption is enabled.
                    if (_couchbaseLiteOptions.IsEncryptionEnabled)
                    {
                        _databaseService.Database.ChangeEncryptionKey(new Couchbase.Lite.EncryptionKey(encryptionKey));
                    }
                }
            }
           catch
            {
                create = true;
            }

            // On this path the key goes into the configuration, so the database is opened with
            // encryption from the start.
            if (create)
            {
                if (_couchbaseLiteOptions.IsEncryptionEnabled)
                {
                    databaseConfiguration.EncryptionKey = new Couchbase.Lite.EncryptionKey(encryptionKey);
                }

                _databaseService.Database = new Database(databaseName, databaseConfiguration);
            }


           // Only indexes from CouchbaseLiteIndexManager.Indexes whose names are not already
           // present are created; if GetIndexes returns null, none are created.
           IList<string> indexes = _databaseService.Database.GetIndexes();

           if(indexes != null)
            {
                foreach (var index in CouchbaseLiteIndexManager.Indexes)
                {
                    if(!indexes.Contains(index.Name))
                    {
                        _databaseService.Database.CreateIndex(index.Name, index.IndexMetadata);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the select list from Metric properties that have a JsonProperty name and no
        /// JsonIgnore, sorted by that name, with the document id appended last.
        /// </summary>
        private ISelectResult[] GetDomainEntityProperties()
        {
            var properties = typeof(Metric).GetProperties()
               .Where(x => x.GetCustomAttribute<JsonIgnoreAttribute>() == null
                           && x.GetCustomAttribute<JsonPropertyAttribute>() != null)
               .OrderBy(x => x.GetCustomAttribute<JsonPropertyAttribute>().PropertyName)
               .Select(x => SelectResult.Property(x.GetCustomAttribute<JsonPropertyAttribute>().PropertyName))
               .ToList();

            properties.Add(SelectResult.Expression(Meta.ID));

            return properties.ToArray();
        }
    }
}
