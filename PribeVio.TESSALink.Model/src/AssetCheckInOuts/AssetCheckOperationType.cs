/*
 * Names the two asset check operations, check-in and check-out.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PribeVio.TESSALink.Model.AssetCheckInOuts
{
    /// <summary>
    /// StringEnumConverter makes Newtonsoft write and read the EnumMember text below instead of the
    /// numbers 0 and 1.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AssetCheckOperationType
    {
        [EnumMember(Value = "Check-In")]
        CheckIn = 0,

        [EnumMember(Value = "Check-Out")]
        CheckOut = 1
    }
}
