/*
 * Defines a report option entity that ties a name and a report id to an array of Options entries.
 * Every setter stores its value through the base SetProperty together with the property's name.
 */
namespace PribeVio.TESSALink.Model.ReportOptions;

using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

[NotSynchronizable]
public class ReportOption : DomainEntity, IReportOption
{
    private string _name;

    private Options[] _options;

    private string _reportId;

    /// <summary>
    /// Get or Set Name
    /// </summary>
    [Required]
    [JsonProperty("name")]
    public string Name 
    { 
        get => _name; 
        // nameof keeps the string passed to SetProperty in step with the property if it is
        // renamed.
        set => SetProperty(ref _name, value, nameof(Name)); 
    }

    /// <summary>
    /// Required only fails when the array is null, so an empty array passes validation and its
    /// entries are not checked.
    /// </summary>
    [Required]
    [JsonProperty("options")]
    public Options[] Options 
    { 
        get => _options; 
        set => SetProperty(ref _options, value, nameof(Options)); 
    }

    [Required]
    [JsonProperty("reportId")]
    public string ReportId 
    { 
        get => _reportId; 
        set => SetProperty(ref _reportId, value, nameof(ReportId)); 
    }
}
