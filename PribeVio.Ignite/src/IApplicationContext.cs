/*
 * Bundles options, current user, instrumentation, memory cache and unit of work into one set of
 * read-only properties.
 */
namespace PribeVio.Ignite
{
	using Microsoft.Extensions.Caching.Memory;
	using Microsoft.Extensions.Options;

	public interface IApplicationContext
	{
		IOptions<ApplicationOptions> ApplicationOptions { get; }

		ICurrentUser CurrentUser { get; }

		IInstrumentation Instrumentation { get; }

		IMemoryCache MemoryCache { get; }

		IUnitOfWork UnitOfWork { get; }
	}
}
