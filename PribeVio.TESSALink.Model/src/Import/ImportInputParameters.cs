/*
 * Carries an import's file name, bound to the JSON key "fileName".
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Import
{
    public class ImportInputParameters : IImportInputParameters
    {
        [JsonProperty("fileName")]
        public string FileName { get; set; }
    }
}
