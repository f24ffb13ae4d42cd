/*
 * Unit-of-work contract that hands out typed repositories, a file repository and an HTTP
 * AuthenticationRepository, plus a parameterless Complete; the two-type GetRepository returns the
 * contract with projection members for TProjection.
 */
namespace PribeVio.Ignite
{
	public interface IUnitOfWork
	{
		IHttpRepository AuthenticationRepository { get; }

		void Complete();

		IFileRepository<T> GetFileRepository<T>() where T : DomainEntityFile, IAggregateRoot;

		IRepository<T> GetRepository<T>() where T : DomainEntity, IAggregateRoot;

		IRepository<T, TProjection> GetRepository<T, TProjection>() where T : DomainEntity, IAggregateRoot
																								where TProjection : DomainEntity, IAggregateRoot;
	}
}
