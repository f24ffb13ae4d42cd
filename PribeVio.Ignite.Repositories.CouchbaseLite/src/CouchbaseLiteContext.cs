/*
 * Implements both context interfaces without holding any state; the constructor and SaveChanges do
 * no work.
 */
using System.Collections.Concurrent;
using Couchbase.Lite;

namespace PribeVio.Ignite.Repositories.CouchbaseLite
{
    public class CouchbaseLiteContext : ICouchbaseLiteContext, IRepositoryContext
    {
        public CouchbaseLiteContext()
        {
        }

        public void SaveChanges()
        {
        }
    }
}
