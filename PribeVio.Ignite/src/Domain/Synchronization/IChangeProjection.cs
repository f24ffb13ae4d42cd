/*
 * Exposes a settable identifier of the next change for a change projection.
 */
namespace PribeVio.Ignite.Domain.Synchronization
{
    public interface IChangeProjection
    {
        string NextChangeId { get; set; }
    }
}
