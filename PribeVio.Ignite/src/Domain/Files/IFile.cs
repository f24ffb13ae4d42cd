namespace PribeVio.Ignite.Domain.Files
{
    /// <summary>
    /// A stored file of a tenant.
    /// </summary>
    public interface IFile : IAggregateRoot
    {
    }
}
