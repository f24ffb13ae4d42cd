/*
 * Criterion that a certificate map search uses, written in camel case, so CertCheckStatus appears
 * as certCheckStatus; AssetStatus is the zero default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.CertMap
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CertMapSearchType
    {
        [EnumMember(Value = "assetStatus")]
        AssetStatus,

        [EnumMember(Value = "dueStatus")]
        DueStatus,

        [EnumMember(Value = "certCheckStatus")]
        CertCheckStatus,
    }
}
