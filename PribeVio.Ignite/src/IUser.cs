/*
 * User aggregate contract covering identity, names, login statistics, blocked flag, permissions,
 * preferences and settings. Only Description and Email are settable, and LastLogin and LoginCount
 * are nullable.
 */
namespace PribeVio.Ignite
{
	using System;
	using System.Collections.Generic;

	public interface IUser : IAggregateRoot
	{
		string[] AddOnPermissions { get; }

		/// <summary>
		/// Maps string keys to permission arrays, kept separately from the flat Permissions and
		/// AddOnPermissions arrays.
		/// </summary>
		Dictionary<string, string[]> AllPermissions { get; }

		string AuthenticationProviderUserId { get; }

		string Description { get; set; }

		string Email { get; set; }

		string EmployeeId { get; }

		string FirstName { get; }

		bool IsBlocked { get; }

		DateTime? LastLogin { get; }

		string LastName { get; }

		int? LoginCount { get; }

		string Password { get; }

		string[] Permissions { get; }

		IdNameValueObject[] Preferences { get; }

		Attachment SignatureImage { get; }

		/// <summary>
		/// Gets the tenant identifier.
		/// </summary>
		string TenantId { get; }

		UserSettings UserSettings { get; }
	}
}
