/*
 * Read-only contact contract that pairs concrete Address and PhoneNumber types with name, email
 * and a primary flag.
 */
namespace PribeVio.Ignite
{
	using System.Collections.Generic;

	public interface IContact
	{
		Address Address { get; }

		string Description { get; }

		string Email { get; }

		bool IsPrimary { get; }

		string Name { get; }

		List<PhoneNumber> PhoneNumbers { get; }
	}
}
