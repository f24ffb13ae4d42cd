/*
 * Lists the entity type names that synchronization options mark as excluded.
 */
namespace PribeVio.Ignite.Domain.Synchronization
{
    public interface ISyncOptions
    {
        string[] ExcludedEntityTypes { get; }
    }
}
