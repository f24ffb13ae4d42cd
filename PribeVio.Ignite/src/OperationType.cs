/*
 * CRUD operation kinds that Newtonsoft serializes as lowercase EnumMember strings, e.g. Update
 * becomes "update".
 */
namespace PribeVio.Ignite
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using System.Runtime.Serialization;

	[JsonConverter(typeof(StringEnumConverter))]
	public enum OperationType
	{
		[EnumMember(Value = "read")]
		Read,
		[EnumMember(Value = "create")]
		Create,
		[EnumMember(Value = "update")]
		Update,
		[EnumMember(Value = "delete")]
		Delete
	}
}
