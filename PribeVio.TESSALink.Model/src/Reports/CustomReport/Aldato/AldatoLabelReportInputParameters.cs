using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.UserPreferences;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.Aldato;

/// <summary>
/// Report Input Parameters.
/// </summary>
public class AldatoLabelReportInputParameters : ReportInputParameter, IAldatoLabelReportInputParameters
{
    /// <summary>
    /// Gets or sets the asset projections to include in the report.
    /// </summary>
    public IAssetProjection[] Assets { get; set; } = default!;

    /// <summary>
    /// Gets or sets the date format preference to apply in the generated report.
    /// </summary>
    public DateFormatPreference DateFormatPreference { get; set; }

    /// <summary>
    /// Gets or sets the name of the telerik report definition that is used to generate the report.
    /// </summary>
    public new string TemplateName { get; set; } = "AldatoLabel.trdp";
}
