/*
 * Two-value mode switch; Offline is the default value, zero.
 */
namespace PribeVio.Ignite
{
	public enum ApplicationMode
	{
		Offline,
		Online
	}
}
