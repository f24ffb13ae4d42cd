/*
 * Label report input holding read-only asset projections, a date format preference and a template
 * name.
 */
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.UserPreferences;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.Aldato
{
    public interface IAldatoLabelReportInputParameters : IReportInputParameter
    {
        IAssetProjection[] Assets { get; }
        DateFormatPreference DateFormatPreference { get; }
        string TemplateName { get; }
    }
}
