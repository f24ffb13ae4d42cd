/*
 * Holds one report option entry as a JSON value object: its option name and description, a section
 * name, model and image given as strings, and an array of tenant ids.
 */
namespace PribeVio.TESSALink.Model.ReportOptions;

using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using Newtonsoft.Json;

public class Options : ValueObject
{
    [JsonProperty("description")]
    public string Description { get; set; }

    [JsonProperty("optionName")]
    public string OptionName { get; set; }

    [JsonProperty("sectionImage")]
    public string SectionImage { get; set; }

    [JsonProperty("sectionModel")]
    public string SectionModel { get; set; }

    [JsonProperty("sectionName")]
    public string SectionName { get; set; }

    /// <summary>
    /// When the JSON has no tenantIds key, Newtonsoft leaves this null rather than an empty array.
    /// </summary>
    [JsonProperty("tenantIds")]
    public string[] TenantIds { get; set; }
}
