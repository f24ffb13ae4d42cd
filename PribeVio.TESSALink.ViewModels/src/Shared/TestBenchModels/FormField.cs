/*
 * Mirrors one form field for JSON exchange. Notes and Value are typed as object, so they hold
 * whatever the domain field or the deserializer supplies. DesktopModel turns Notes back into a
 * string when mapping to the domain form.
 */
using PribeVio.TESSALink.Model.FormTemplates;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.ViewModels.Shared.TestBenchModels
{
    public class FormField
    {
        [JsonProperty("defaultValues")]
        public string[] DefaultValues { get; set; }
        [JsonProperty("displayText")]
        public string DisplayText { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("isPassFail")]
        public bool IsPassFail { get; set; }
        [JsonProperty("isRequired")]
        public bool IsRequired { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("notes")]
        public object Notes { get; set; }
        [JsonProperty("tags")]
        public string[] Tags { get; set; }
        [JsonProperty("type")]
        public FormFieldType Type { get; set; }
        [JsonProperty("value")]
        public object Value { get; set; }
    }
}
