using System.Threading.Tasks;
using PribeVio.Ignite.Jobs.Reporting;
using Telerik.Reporting.Processing;

namespace PribeVio.TESSALink.Mobile.Services
{
    public class ReportService : IReport
    {
        private readonly ReportProcessor _reportProcessor = new ReportProcessor();

        public ReportService()
        {

        }

        /// <summary>
        /// Rendered on the device by the report engine.
        /// </summary>
        public Task<byte[]> Generate(string tenantId, string templateFileName, ReportOutputFormat reportType, params IReportDataSource[] dataSources)
        {
            return _reportProcessor.Generate(tenantId, templateFileName, reportType, dataSources);
        }

        /// <summary>
        /// The device holds no report templates: the engine answers that it does not hold the one asked for.
        /// </summary>
        public Task<byte[]> GetReportTemplateBytes(string tenantId, string templateFileName)
        {
            return _reportProcessor.GetReportTemplateBytes(tenantId, templateFileName);
        }
    }
}
