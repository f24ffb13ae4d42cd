/*
 * Phone number categories that Newtonsoft serializes as EnumMember strings matching the member
 * names, e.g. TollFree as "TollFree".
 */
namespace PribeVio.Ignite
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using System.Runtime.Serialization;

	[JsonConverter(typeof(StringEnumConverter))]
	public enum PhoneNumberType
	{
		[EnumMember(Value = "Home")]
		Home,
		[EnumMember(Value = "Work")]
		Work,
		[EnumMember(Value = "Mobile")]
		Mobile,
		[EnumMember(Value = "TollFree")]
		TollFree,
		[EnumMember(Value = "Fax")]
		Fax,
		[EnumMember(Value = "Other")]
		Other
	}
}
