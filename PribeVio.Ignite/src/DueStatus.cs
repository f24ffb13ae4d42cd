/*
 * Due-state values that Newtonsoft serializes as their EnumMember strings, e.g. Overdue as
 * "Overdue" rather than 0.
 */
namespace PribeVio.Ignite
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using System.Runtime.Serialization;

	[JsonConverter(typeof(StringEnumConverter))]
	public enum DueStatus
	{
		[EnumMember(Value = "Overdue")]
		Overdue,
		[EnumMember(Value = "Due")]
		Due,
		[EnumMember(Value = "Current")]
		Current
	}
}
