/*
 * Wraps the array of map items returned for a map request.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.CertMap
{
	public class CertMapResult : ValueObject
	{
		public CertMapItem[] CertMapItems { get; set; }
	}
}
