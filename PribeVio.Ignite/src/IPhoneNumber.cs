/*
 * Read-only phone contract: number text, primary flag and PhoneNumberType category.
 */
namespace PribeVio.Ignite
{
	using System;

	public interface IPhoneNumber
	{
		bool IsPrimary { get; }

		string Number { get; }

		PhoneNumberType Type { get; }
	}
}
