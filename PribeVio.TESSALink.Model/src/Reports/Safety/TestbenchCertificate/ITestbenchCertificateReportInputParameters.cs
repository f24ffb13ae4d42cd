using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.UserPreferences;

namespace PribeVio.TESSALink.Model.Reports.Safety.TestbenchCertificate
{
    /// <summary>
    /// The input of the test bench certificate: the tested asset and its test form, the report
    /// template and the date format.
    /// </summary>
    public interface ITestbenchCertificateReportInputParameters : IReportInputParameter
    {
        string ApplicationBaseDirectory { get; set; }
        IAsset Asset { get; set; }
        DateFormatPreference DateFormatPreference { get; set; }
        IForm Form { get; set; }
        bool IsConnected { get; set; }
        string ReportTemplateId { get; set; }
    }
}
