namespace PribeVio.Ignite.Repositories.CouchbaseLite
{
    /// <summary>
    /// Reads and writes raw synchronized documents in the local Couchbase Lite database.
    /// </summary>
    public interface ICouchbaseLiteSynchronizationRepository : ISynchronizationRepository
    {
    }
}
