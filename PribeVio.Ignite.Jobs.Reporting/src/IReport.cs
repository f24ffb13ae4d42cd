/*
 * Contract for rendering a tenant's template file into report bytes in a chosen format, and for
 * fetching the template's raw bytes.
 */
using System.Threading.Tasks;

namespace PribeVio.Ignite.Jobs.Reporting;

public interface IReport
{
    Task<byte[]> Generate(string tenantId, string templateFileName, ReportOutputFormat reportType, params IReportDataSource[] dataSources);
    Task<byte[]> GetReportTemplateBytes(string tenantId, string templateFileName);
}
