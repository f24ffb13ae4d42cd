namespace PribeVio.Ignite.Domain.Files
{
    /// <summary>
    /// A stored file: its name and contents within a tenant.
    /// </summary>
    public interface IFile : IAggregateRoot
    {
        byte[] Contents { get; }

        System.IO.Stream ContentStream { get; }

        string Name { get; }
    }
}
