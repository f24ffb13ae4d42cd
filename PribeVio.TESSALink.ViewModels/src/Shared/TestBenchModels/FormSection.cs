/*
 * Groups form fields under a section name in the JSON form shape.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.ViewModels.Shared.TestBenchModels
{
    public class FormSection
    {
        [JsonProperty("formFields")]
        public FormField[] FormFields { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
