namespace PribeVio.Ignite.Domain.Synchronization
{
    /// <summary>
    /// The server's branch of a tenant.
    /// </summary>
    public interface IServerBranch : IBranch
    {
    }
}
