namespace PribeVio.Ignite
{
    /// <summary>
    /// An entity that is stored and loaded on its own through a repository, identified by Id
    /// within its tenant.
    /// </summary>
    public interface IAggregateRoot
    {
        string Id { get; }

        string TenantId { get; }
    }
}
