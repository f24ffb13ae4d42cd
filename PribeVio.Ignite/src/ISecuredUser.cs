/*
 * Combines IUser and IAggregateRoot and declares a read-only Password.
 */
namespace PribeVio.Ignite
{
	public interface ISecuredUser : IUser, IAggregateRoot
	{
		string Password { get; }
	}
}
