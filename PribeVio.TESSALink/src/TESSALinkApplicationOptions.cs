/*
 * Extends the inherited application options with string settings and a report-options array, which
 * Newtonsoft.Json reads under camelCase keys.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink
{
  public class TESSALinkApplicationOptions : ApplicationOptions
  {
    /// <summary>
    /// Each JsonProperty attribute fixes the JSON key, so renaming the C# property leaves the
    /// binding unchanged.
    /// </summary>
    [JsonProperty("defaultNewAssetTagId")]
    public string DefaultNewAssetTagId { get; set; }
    [JsonProperty("fracLogWorkflowLevel1")]
    public string FracLogWorkflowLevel1 { get; set; }
    [JsonProperty("fracLogWorkflowLevel2")]
    public string FracLogWorkflowLevel2 { get; set; }
    [JsonProperty("fracLogWorkflowLevel3")]
    public string FracLogWorkflowLevel3 { get; set; }
    [JsonProperty("reportOptions")]
    public ReportOptions[] ReportOptions { get; set; }
    [JsonProperty("webAppBaseURL")]
    public string WebAppBaseURL { get; set; }
  }
  
}
