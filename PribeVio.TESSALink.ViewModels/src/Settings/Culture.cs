/*
 * Pairs a culture code with a language name for JSON settings, with a flag marking whether the
 * culture is supported.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.ViewModels.Settings
{
    public class Culture
    {
        public Culture(string code, string name)
        {
            CultureCode = code;
            Language = name;
        }

        [JsonProperty("cultureCode")]
        public string CultureCode { get; set; }
        [JsonProperty("language")]
        public string Language { get; set; }
        [JsonProperty("supported")]
        public bool Supported { get; set; }

        /// <summary>
        /// Returns Language alone, so formatting a Culture as text gives its language name;
        /// Supported is not set by the constructor and stays false until assigned.
        /// </summary>
        public override string ToString()
        {
            return this.Language;
        }
    }
}
