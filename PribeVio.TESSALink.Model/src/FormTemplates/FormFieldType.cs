/*
 * Kind of a form template field, with eight members serialized by their EnumMember text.
 * AttributeReference is written with a space, as Attribute Reference, while the others match their
 * names, and AttributeReference, as the zero member, is the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Model.FormTemplates
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FormFieldType
    {
        [EnumMember(Value = "Attribute Reference")]
        AttributeReference,

        [EnumMember(Value = "Date")]
        Date,

        [EnumMember(Value = "DateTime")]
        DateTime,

        [EnumMember(Value = "DropDown")]
        DropDown,

        [EnumMember(Value = "Number")]
        Number,

        [EnumMember(Value = "Signature")]
        Signature,

        [EnumMember(Value = "Text")]
        Text,

        [EnumMember(Value = "Geolocation")]
        Geolocation,
    }
}
