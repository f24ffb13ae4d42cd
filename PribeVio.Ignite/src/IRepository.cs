/*
 * Non-generic repository base with a settable unit of work, plus a context contract with
 * SaveChanges.
 */
namespace PribeVio.Ignite
{
	using PribeVio.Ignite.Sorting;
	using System.Linq.Expressions;
	using System.Runtime.CompilerServices;

	public interface IRepository
	{
		IUnitOfWork UnitOfWork { get; set; }
	}

	public interface IRepositoryContext
	{
		void SaveChanges();
	}
}
