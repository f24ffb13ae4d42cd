/*
 * Strategies flag IsDefault; handlers return the default strategy or one selected by a predicate.
 */
namespace PribeVio.Ignite
{
	public interface IStrategy
	{
		bool IsDefault { get; }
	}

	public interface IStrategyHandler<T> where T : IStrategy
	{
		T GetDefaultStrategy();

		T GetStrategy(System.Func<T, bool> predicate);
	}
}
