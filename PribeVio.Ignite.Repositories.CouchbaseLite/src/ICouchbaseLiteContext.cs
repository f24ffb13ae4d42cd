namespace PribeVio.Ignite.Repositories.CouchbaseLite
{
    /// <summary>
    /// The repository context of the local Couchbase Lite database.
    /// </summary>
    public interface ICouchbaseLiteContext : IRepositoryContext
    {
    }
}
