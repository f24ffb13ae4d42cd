/*
 * Asset search fields that Json.NET serializes as their EnumMember strings rather than numbers,
 * for example CustomerPo as "Customer PO" and WorkOrderNumber as "Work Order Number". Renaming a
 * member leaves its JSON text unchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Mobile.Views
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AssetSearchOption
    {
        [EnumMember(Value = "Any")]
        Any,
        [EnumMember(Value = "Asset Number")]
        AssetNumber,
        [EnumMember(Value = "Customer")]
        Customer,
        [EnumMember(Value = "Customer PO")]
        CustomerPo,
        [EnumMember(Value = "Description")]
        Description,
        [EnumMember(Value = "Location")]
        Location,
        [EnumMember(Value = "Serial Number")]
        SerialNumber,
        [EnumMember(Value = "Work Order Number")]
        WorkOrderNumber,
    }
}
