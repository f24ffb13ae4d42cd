namespace PribeVio.Ignite.Domain.Synchronization
{
    /// <summary>
    /// The server's branch of a tenant; client branches are created from its current head.
    /// </summary>
    public interface IServerBranch : IBranch
    {
        ClientBranch CreateClientBranch();
    }
}
