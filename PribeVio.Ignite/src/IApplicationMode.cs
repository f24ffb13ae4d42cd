/*
 * Mode contract that exposes the current mode and three ways to change it.
 */
namespace PribeVio.Ignite
{
	public interface IApplicationMode
	{
		ApplicationMode Mode { get; }

		void ChangeMode(ApplicationMode newMode);

		void SetOfflineMode();

		void SetOnlineMode();
	}
}
