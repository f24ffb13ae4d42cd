/*
 * Checks the latest-certificate PDFs the server builds, through two routes: the URL named in the
 * app's settings and the connected certificate service. It also checks the tenant theme's report
 * template. Completed signs in and marks a fresh visual-inspection form as completed for the given
 * assets, which is what gives them a certificate. Pages counts a PDF's pages so the two routes can
 * be compared. The server and its data are shared, so forms completed here stay for later tests.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using Xunit;

namespace TESSALink.Server.Tests
{
    /// <summary>
    /// Latest certificate: the classic My List posts the asset ids to the configured
    /// getLatestCertApiURL, the default layout's asset list asks the connected certificate service;
    /// both get one PDF holding the latest certificate of each asset that has one.
    /// </summary>
    [Collection(BackendCollection.Name)]
    public class LatestCertificateTests
    {
        private readonly Backend _backend;

        public LatestCertificateTests(Backend backend)
        {
            _backend = backend;
        }

        private async Task Completed(params string[] assetIds)
        {
            SignInTests.Copy(await SignInTests.SignIn(_backend, "tech@tessalink.test", "Tech!2024"), _backend.User);
            var forms = _backend.Connected<IFormDomainService>();
            // CreateFromTemplate returns the filled form, and FillForms applies it to each asset
            // id with status Completed.
            await forms.FillForms(Backend.Tenant, FormStatus.Completed, assetIds, await forms.CreateFromTemplate(Backend.Tenant, "formTemplate::visual-0001"));
        }

        private static int Pages(byte[] pdf)
        {
            // Import mode is enough to read the page count from the bytes.
            using var document = PdfSharpCore.Pdf.IO.PdfReader.Open(new MemoryStream(pdf), PdfSharpCore.Pdf.IO.PdfDocumentOpenMode.Import);
            return document.PageCount;
        }

        /// <summary>The classic view model's request: the app's own URL, with the server's address.</summary>
        private async Task<byte[]> ClassicLatestCertificate(params string[] assetIds)
        {
            // Starts two levels above the test assembly's file and climbs until the solution file
            // is found.
            string root = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Backend).Assembly.Location));
            while (!File.Exists(Path.Combine(root, "TESSALink.sln")))
            {
                root = Path.GetDirectoryName(root);
            }

            var settings = JObject.Parse(File.ReadAllText(Path.Combine(root, "PribeVio.TESSALink.Mobile.Droid", "Assets", "appsettings.json")));
            // The settings URL carries the fixed local address the app ships with, which is
            // swapped for this run's server. string.Format below fills its placeholder with the
            // tenant id.
            string url = ((string)settings["ClientAppOptions"]["getLatestCertApiURL"]).Replace("https://127.0.0.1:5443", _backend.Settings.BaseUrl);
            var http = (IHttpRepository)_backend.Device.GetService(typeof(IHttpRepository));
            // The asset ids form the request body, and the bearer header carries the signed-in
            // user's access token.
            return await http.Post<object>(string.Format(url, _backend.User.TenantId), $"Bearer {_backend.User.AccessToken}", assetIds);
        }

        [Fact]
        public async Task The_latest_certificates_of_two_assets_come_back_as_one_pdf()
        {
            await Completed("asset::hose-0004", "asset::hose-0005");
            var certificates = _backend.Connected<ICertificateDomainService>();

            byte[] classic = await ClassicLatestCertificate("asset::hose-0004", "asset::hose-0005");
            // The single-asset calls and the two-asset call differ only in their ids, so their
            // page counts add up. Example: if each single certificate has 2 pages, the combined
            // PDF must have 4, and so must the classic one.
            byte[] first = await certificates.GetLastCertByAssets(Backend.Tenant, true, 0, "asset::hose-0004");
            byte[] second = await certificates.GetLastCertByAssets(Backend.Tenant, true, 0, "asset::hose-0005");
            byte[] both = await certificates.GetLastCertByAssets(Backend.Tenant, true, 0, "asset::hose-0004", "asset::hose-0005");

            // A PDF file starts with the four ASCII bytes %PDF.
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(classic, 0, 4));
            Assert.True(Pages(first) > 0);
            Assert.Equal(Pages(first) + Pages(second), Pages(both));
            Assert.Equal(Pages(both), Pages(classic));
        }

        [Fact]
        public async Task An_asset_without_a_completed_form_or_certificate_attachment_gives_no_certificate()
        {
            await Completed("asset::hose-0004");
            // A random six-character suffix keeps the asset number unique on the shared data. The
            // asset has no forms, so there is nothing to put in a certificate.
            var draft = Asset.CreateNew(Backend.Tenant).SetNumber("LC-" + System.Guid.NewGuid().ToString("N").Substring(0, 6)).SetSerialNumber("SN-LC").SetOwnerId(Backend.Tenant).SetLocationId("location::yard-0001");
            var asset = (Asset)await _backend.Connected<IAssetDomainService>().CreateNew(Backend.Tenant, draft);

            byte[] none = await _backend.Connected<ICertificateDomainService>().GetLastCertByAssets(Backend.Tenant, true, 0, asset.Id);

            // An asset with no certificate comes back as an empty array, not as null or an empty
            // PDF.
            Assert.Empty(none);
        }

        [Fact]
        public async Task The_tenant_theme_read_over_the_api_keeps_its_default_report_template()
        {
            SignInTests.Copy(await SignInTests.SignIn(_backend, "tech@tessalink.test", "Tech!2024"), _backend.User);

            var theme = await _backend.Connected<IThemeDomainService>().GetCurrent(Backend.Tenant);

            // Assert.Single fails unless the theme has exactly one report template.
            var template = Assert.Single(theme.ReportTemplate);
            Assert.True(template.DefaultTemplate);
            Assert.Equal("reportTemplate::acme-0001", template.Id);
        }
    }
}
