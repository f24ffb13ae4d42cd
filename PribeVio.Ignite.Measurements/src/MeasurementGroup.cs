/*
 * Lists the families of physical quantity a unit can belong to, serialized by Newtonsoft.Json as
 * text rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace PribeVio.Ignite.Measurements
{
    /// <summary>
    /// StringEnumConverter writes the EnumMember value, which here matches each name, so JSON
    /// carries "Length" rather than 1.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MeasurementGroup
	{
		[EnumMember(Value = "Angle")]
		Angle = 0,
		[EnumMember(Value = "Length")]
		Length = 1,
		[EnumMember(Value = "Mass")]
		Mass = 2,
		[EnumMember(Value = "Pressure")]
		Pressure = 3,
		[EnumMember(Value = "Quantity")]
		Quantity = 4,
		[EnumMember(Value = "Volume")]
		Volume = 5,
		[EnumMember(Value = "Temperature")]
		Temperature = 6,
		[EnumMember(Value = "Resolution")]
		Resolution = 7,
		[EnumMember(Value = "Power")]
		Power = 8,
		[EnumMember(Value = "Time")]
		Time = 9,
		[EnumMember(Value = "Speed")]
		Speed = 10,
		[EnumMember(Value = "FlowRate")]
		FlowRate = 11,
		[EnumMember(Value = "LightIntensity")]
		LightIntensity = 12,
    }
}
