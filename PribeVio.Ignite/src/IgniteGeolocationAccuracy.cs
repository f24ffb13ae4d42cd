/*
 * Accuracy levels from Default through Lowest to Best, which Newtonsoft serializes as strings
 * equal to each member name, e.g. High as "High".
 */
namespace PribeVio.Ignite
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using System.Runtime.Serialization;

	[JsonConverter(typeof(StringEnumConverter))]
	public enum IgniteGeolocationAccuracy
	{
		[EnumMember(Value = "Default")]
		Default,
		[EnumMember(Value = "Lowest")]
		Lowest,
		[EnumMember(Value = "Low")]
		Low,
		[EnumMember(Value = "Medium")]
		Medium,
		[EnumMember(Value = "High")]
		High,
		[EnumMember(Value = "Best")]
		Best
	}
}
