/*
 * Gives a report's output format and a settable integer time zone offset.
 */
namespace PribeVio.Ignite.Jobs.Reporting
{
    public interface IReportInputParameter
    {
        ReportOutputFormat OutputFormat { get; }

        int TimeZoneOffset { get; set; }
    }
}
