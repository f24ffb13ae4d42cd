/*
 * Certificate check verdict, written to JSON in camel case, so NotCertified appears as
 * notCertified; Unknown is the zero member and so the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.CertCheck
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ResultType
    {
        [EnumMember(Value = "unknown")]
        Unknown,

        [EnumMember(Value = "certified")]
        Certified,

        [EnumMember(Value = "notCertified")]
        NotCertified
    }
}
