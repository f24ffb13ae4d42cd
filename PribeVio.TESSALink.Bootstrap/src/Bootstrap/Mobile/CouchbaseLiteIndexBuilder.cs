/*
 * Defines the Couchbase Lite value indexes that Initialize hands to CouchbaseLiteIndexManager
 * before any service is registered. The first three are composite indexes that share the same keys
 * except the third (eco circle, owner or tenant). The last two are shorter ones on type and
 * isDeleted, one of them extended with tenantId.
 */
using Couchbase.Lite.Query;
using PribeVio.Ignite.Repositories.CouchbaseLite;

namespace PribeVio.TESSALink.Bootstrap.Mobile
{
    public static class CouchbaseLiteIndexBuilder
    {
        public static void Build()
        {
            // A value index works best for queries that use its keys from the left, here type and
            // isDeleted first, then ecoCircleId and currentStatus, and then creationDate last,
            // which can serve range conditions or ordering.
            CouchbaseLiteIndexManager.AddIndex("index_not_deleted_assets_by_eco_circle_id_status_and_creation_date",
                IndexBuilder.ValueIndex(
                        ValueIndexItem.Property("type"),
                        ValueIndexItem.Property("isDeleted"),
                        ValueIndexItem.Property("ecoCircleId"),
                        ValueIndexItem.Property("currentStatus"),
                        ValueIndexItem.Property("creationDate")
                    )
                );

            CouchbaseLiteIndexManager.AddIndex("index_not_deleted_assets_by_owner_id_status_and_creation_date",
                IndexBuilder.ValueIndex(
                        ValueIndexItem.Property("type"),
                        ValueIndexItem.Property("isDeleted"),
                        ValueIndexItem.Property("ownerId"),
                        ValueIndexItem.Property("currentStatus"),
                        ValueIndexItem.Property("creationDate")
                    )
                );

            CouchbaseLiteIndexManager.AddIndex("index_not_deleted_assets_by_tenant_id_status_and_creation_date",
                IndexBuilder.ValueIndex(
                        ValueIndexItem.Property("type"),
                        ValueIndexItem.Property("isDeleted"),
                        ValueIndexItem.Property("tenantId"),
                        ValueIndexItem.Property("currentStatus"),
                        ValueIndexItem.Property("creationDate")
                    )
                );

            // Serves queries that filter only by document type and deletion flag, which the longer
            // indexes also lead with.
            CouchbaseLiteIndexManager.AddIndex("index_type_isDeleted",
                    IndexBuilder.ValueIndex(
                        ValueIndexItem.Property("type"),
                        ValueIndexItem.Property("isDeleted")
                    )
                );

            // Serves type, isDeleted and tenantId queries that do not involve currentStatus or
            // creationDate.
            CouchbaseLiteIndexManager.AddIndex("index_type_isDeleted_tenant_id",
                    IndexBuilder.ValueIndex(
                        ValueIndexItem.Property("type"),
                        ValueIndexItem.Property("isDeleted"),
                        ValueIndexItem.Property("tenantId")
                    )
                );
        }
    }
}
