/*
 * Describes one named data object passed to IReport.Generate, with optional item name and
 * selector.
 */
namespace PribeVio.Ignite.Jobs.Reporting;

public interface IReportDataSource
{
    #region Properties 
    object Data { get; }
    string DataSelector { get; }
    string Name { get; }
    string ReportItemName { get; } 
    #endregion
}
