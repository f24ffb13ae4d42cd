/*
 * Input message contract that names the requested report's output format.
 */
using PribeVio.Ignite.Jobs.Reporting;

namespace PribeVio.Ignite.Messages.Reporting
{
  public interface IReportInputMessage : IInputMessage
  {
    ReportOutputFormat OutputFormat { get; set; }
  }
}
