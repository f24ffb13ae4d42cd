namespace PribeVio.Ignite
{
	using System.Security.Principal;

	/// <summary>
	/// Identity of the signed-in user; the access token is the only member that can be written.
	/// </summary>
	public interface ICurrentUser
	{
		/// <summary>
		/// Gets the authentication provider identifier.
		/// </summary>
		string AuthenticationProviderId { get; }

		string AccessToken { get; set; }

		string Email { get; }

		bool IsGovUser { get; }

		bool IsAdmin { get; }

		string Name { get; }

		string[] Scopes { get; }

		/// <summary>
		/// Gets the tenant identifier.
		/// </summary>
		string TenantId { get; }

		/// <summary>
		/// Checks whether the user holds a given scope string, such as a GlobalPermission value.
		/// </summary>
		bool HasScope(string scope);
	}
}
