/*
 * Contract for deleting a database identified by a tenant id and an authentication provider id.
 */
namespace PribeVio.Ignite
{
	public interface IDeletableDatabase
	{
		void DeleteDatabase(string tenantId, string authenticationProviderId);
	}
}
