using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.CustomReport.Aldato;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.Aldato
{
    /// <summary>
    /// Contract of the aldato label report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IAldatoLabelReportDomainService : IReportDomainService<IAldatoLabelReportInputParameters>
    {
    }
}
