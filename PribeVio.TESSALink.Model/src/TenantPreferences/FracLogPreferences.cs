/*
 * Holds the kits, seals and rings dropdown value lists, mapped to JSON; each list stays null until
 * assigned.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.TenantPreferences
{
    public class FracLogPreferences
    {

        public FracLogPreferences()
        {
        }

        [JsonProperty("kitsDropdownValues")]
        public string[] KitsDropdownValues { get; set; }

        [JsonProperty("sealsDropdownValues")]
        public string[] SealsDropdownValues { get; set; }

        [JsonProperty("ringsDropdownValues")]
        public string[] RingsDropdownValues { get; set; }
    }
}
