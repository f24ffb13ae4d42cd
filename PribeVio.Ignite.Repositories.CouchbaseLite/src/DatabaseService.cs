/*
 * Holds a settable Couchbase Lite Database reference that starts out null.
 */
using Couchbase.Lite;

namespace PribeVio.Ignite.Repositories.CouchbaseLite
{
    public class DatabaseService
    {
        public DatabaseService()
        {
        }

        public Database Database { get; set; }
    }
}
