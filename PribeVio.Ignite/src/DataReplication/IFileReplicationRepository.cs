namespace PribeVio.Ignite.DataReplication
{
    /// <summary>
    /// A file repository that file replication copies files to and from.
    /// </summary>
    public interface IFileReplicationRepository<T> : IFileRepository<T> where T : DomainEntityFile, IAggregateRoot
    {
    }
}
