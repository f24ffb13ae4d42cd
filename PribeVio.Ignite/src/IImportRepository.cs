/*
 * Adds a settable file full name and Stream to the generic repository contract.
 */
namespace PribeVio.Ignite
{
	using System.IO;

	public interface IImportRepository<T> : IRepository<T> where T : DomainEntity, IAggregateRoot
	{
		string FileFullName { get; set; }

		Stream FileStream { get; set; }
	}
}
