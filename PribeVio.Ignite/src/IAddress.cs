/*
 * Read-only postal address contract with two street lines and region fields.
 */
namespace PribeVio.Ignite
{
	public interface IAddress
	{
		string City { get; }

		string Country { get; }

		string PostalZip { get; }

		string StateProvince { get; }

		string Street1 { get; }

		string Street2 { get; }
	}
}
