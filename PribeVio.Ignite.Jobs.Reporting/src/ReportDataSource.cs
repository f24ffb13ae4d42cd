/*
 * Builds report data sources whose Data wraps the caller's payload together with the report input
 * parameters. With Newtonsoft.Json, this serializes as an object with "data" and "parameters"
 * keys. Instances come only from the two CreateNew factories. The shorter factory leaves
 * ReportItemName and DataSelector null.
 */
using Newtonsoft.Json;

namespace PribeVio.Ignite.Jobs.Reporting;

public sealed class ReportDataSource : IReportDataSource
{
    #region Constructors
    /// <summary>
    /// The private constructor forces callers through CreateNew, and the private setters keep each
    /// value fixed after creation.
    /// </summary>
    private ReportDataSource() { }
    #endregion

    #region Properties 
    public object Data { get; private set; }
    public string DataSelector { get; private set; }
    public string Name { get; private set; }
    public string ReportItemName { get; private set; }
    #endregion

    #region Methods 
    public static ReportDataSource CreateNew(string name, IReportInputParameter reportInputParameter, object data)
    {
        ReportDataSource reportDataSource = new ReportDataSource
        {
            Data = new ReportData
            {
                Data = data,
                Parameters = reportInputParameter
            },
            Name = name
        };

        return reportDataSource;
    }

    public static ReportDataSource CreateNew(string name, string reportItemName, string dataSelector, IReportInputParameter reportInputParameter, object data)
    {
        ReportDataSource reportDataSource = new ReportDataSource
        {
            Data = new ReportData
            {
                Data = data,
                Parameters = reportInputParameter
            },
            Name = name,
            ReportItemName = reportItemName,
            DataSelector = dataSelector
        };

        return reportDataSource;
    }
    #endregion

    /// <summary>
    /// This envelope is private, so consumers see it only through the object-typed Data property.
    /// </summary>
    private class ReportData
    {
        #region Properties
        [JsonProperty("data")]
        public object Data { get; set; }

        [JsonProperty("parameters")]
        public IReportInputParameter Parameters { get; set; } 
        #endregion
    }
}
