/*
 * Inputs for a test bench certificate report: one asset and one form, a date format preference, a
 * base directory, a connection flag and a template id. The properties carry no JsonProperty names,
 * so Json.NET uses them exactly as spelled.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.UserPreferences;

namespace PribeVio.TESSALink.Model.Reports.Safety.TestbenchCertificate
{
    public class TestbenchCertificateReportParameters : ReportInputParameter, ITestbenchCertificateReportInputParameters
    {
        public string ApplicationBaseDirectory { get; set; }

        public IAsset Asset { get; set; }

        public DateFormatPreference DateFormatPreference { get; set; }

        public IForm Form { get; set; }

        public bool IsConnected { get; set; }

        public string ReportTemplateId { get; set; }
    }
}
