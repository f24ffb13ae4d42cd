/*
 * Permission strings held as const fields, which C# inlines into the code that uses them.
 */
namespace PribeVio.Ignite
{
	public static class GlobalPermission
	{
		public const string Administrator = "admin:pribevio";
		public const string DeleteJob = "delete:job";
		public const string ExecuteImpersonate = "execute:impersonate";
	}
}
