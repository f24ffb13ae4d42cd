/*
 * Asset filter choices that Json.NET writes as strings instead of numbers. StringEnumConverter
 * uses each EnumMember value, so CheckedOut becomes "Checked Out" and UnableToInspect becomes
 * "Unable to Inspect", and it reads those texts back. Renaming a member therefore keeps its JSON
 * text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Mobile.Views
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AssetFilterOption
    {
        [EnumMember(Value = "Any")]
        Any,
        [EnumMember(Value = "Active")]
        Active,
        [EnumMember(Value = "Checked Out")]
        CheckedOut,
        [EnumMember(Value = "Deactivated")]
        Deactivated,
        [EnumMember(Value = "Out of Service")]
        OutOfService,
        [EnumMember(Value = "Scrapped")]
        Scrapped,
        [EnumMember(Value = "Current")]
        Current,
        [EnumMember(Value = "Due")]
        Due,
        [EnumMember(Value = "Overdue")]
        Overdue,
        [EnumMember(Value = "Unable to Inspect")]
        UnableToInspect
    }
}
