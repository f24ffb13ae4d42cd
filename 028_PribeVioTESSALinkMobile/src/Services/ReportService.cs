using System.Threading.Tasks;
using PribeVio.Ignite.Jobs.Reporting;

namespace PribeVio.TESSALink.Mobile.Services
{
    public class ReportService : IReport
    {
        public ReportService()
        {

        }

        /// <summary>
        /// Stub implementation: returns a null Task, so awaiting it throws NullReferenceException.
        /// </summary>
        public Task<byte[]> Generate(string tenantId, string templateFileName, ReportOutputFormat reportType, params IReportDataSource[] dataSources)
        {
            return null;
        }

        /// <summary>
        /// Stub implementation: also returns a null Task instead of a completed one.
        /// </summary>
        public Task<byte[]> GetReportTemplateBytes(string tenantId, string templateFileName)
        {
            return null;
        }
    }
}
