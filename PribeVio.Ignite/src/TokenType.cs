/*
 * Token kind enum; Newtonsoft writes its single member, Bearer, as "bearer".
 */
namespace PribeVio.Ignite
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using System.Runtime.Serialization;

	[JsonConverter(typeof(StringEnumConverter))]
	public enum TokenType
	{
		[EnumMember(Value = "bearer")]
		Bearer
	}
}
