/*
 * Tests for certificates built from completed inspection forms and asset attachments, each run
 * against its own offline DomainHost. The first test stores a ReportOption and asks the report
 * options service whether an option is visible. The second test seeds forms and captures the
 * certificate's report data through a RecordingReport instead of rendering a PDF. The third test
 * publishes a small PDF as each asset's certificate attachment and reads back the zip that the
 * certificate service returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.TESSALink.Domain.Reports.CompletedOpsFormsDetails;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.ReportOptions;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Themes;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    public class CertificateReportOptionTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets a fresh host with
        /// its own database folder, which Dispose deletes.
        /// </summary>
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// The certificate (completed ops form details) shows a form's photo only where its report
        /// option names that option for the tenant: one element of the options must match both.
        /// </summary>
        [Fact]
        public async Task A_report_option_is_visible_only_for_its_option_and_the_tenants_it_lists()
        {
            // Each Options element pairs one option name with its own tenant list, so visibility
            // depends on the pairing and not on the two lists taken separately.
            await _host.Repository<ReportOption>().Add(_host.TenantId, new ReportOption
            {
                Name = "Completed ops forms details",
                ReportId = "completedOpsFormsDetails",
                Options = new[]
                {
                    new Options { OptionName = "ShowFormAttchmentImage", TenantIds = new[] { "tenant::t1" } },
                    new Options { OptionName = "ShowSignature", TenantIds = new[] { "tenant::t2" } }
                }
            });
            var options = _host.Service<IReportOptionsDomainService>();

            // Report id, option name and tenant all match the first element, so the option is
            // visible.
            Assert.True(await options.CheckReportOptionVisible("completedOpsFormsDetails", "ShowFormAttchmentImage", "tenant::t1"));
            // tenant::t2 is listed only under ShowSignature, so it does not make
            // ShowFormAttchmentImage visible.
            Assert.False(await options.CheckReportOptionVisible("completedOpsFormsDetails", "ShowFormAttchmentImage", "tenant::t2"));
            // ShowSignature exists, but its element lists only tenant::t2, so the answer is false
            // for tenant::t1.
            Assert.False(await options.CheckReportOptionVisible("completedOpsFormsDetails", "ShowSignature", "tenant::t1"));
            // Option and tenant match, but no option is stored under this report id.
            Assert.False(await options.CheckReportOptionVisible("ironCertification", "ShowFormAttchmentImage", "tenant::t1"));
        }

        /// <summary>
        /// Certificates asked for by form ids, one of them a form without an asset, are made for
        /// the assets of the other forms.
        /// </summary>
        [Fact]
        public async Task Certificates_by_form_ids_pass_over_a_form_without_an_asset()
        {
            await Seed.Basics(_host);
            var template = await Seed.InspectionTemplate(_host);
            var asset = await Seed.Asset(_host, "C-1");
            await _host.Repository<Theme>().Add(_host.TenantId, Theme.CreateDefault(_host.TenantId));
            await _host.Repository<AttachmentLabel>().Add(_host.TenantId, AttachmentLabel.CreateNew(_host.TenantId, "Certificate"));
            var forms = _host.Service<IFormDomainService>();
            // The form is built straight from the template and is given no asset, so it is the
            // form the certificate run must pass over.
            var loose = await forms.CreateNew(_host.TenantId, await forms.CreateFromTemplate(_host.TenantId, template.Id));
            var form = await Seed.FinishedForm(_host, asset.Id, template.Id, FormStatus.Completed);
            var provider = _host.Get<IServiceProvider>();
            var report = new RecordingReport();
            // ActivatorUtilities hands the RecordingReport to the report service's IReport
            // parameter, replacing the host's NoReportEngine. It also hands that report service to
            // the certificate service, and every other constructor argument comes from the host's
            // provider.
            var certificates = ActivatorUtilities.CreateInstance<CertificateDomainService>(provider,
                ActivatorUtilities.CreateInstance<CompleteOpsFormsDetailsReportDomainService>(provider, report));

            // The loose form is passed first, so it must not stop the asset-bearing form after it
            // from being handled.
            await certificates.GetLastCertByForms(_host.TenantId, true, 0, loose.Id, form.Id);

            // Single requires exactly one asset in the captured data, so the loose form added no
            // entry.
            Assert.Equal("C-1", ((SafetyReportModel)report.Data).AssetList.Single().AssetNumber);
        }

        /// <summary>
        /// The certificates of two assets without forms, taken from their certificate attachments
        /// and zipped: each asset's certificate is its own entry.
        /// </summary>
        [Fact]
        public async Task Zipped_certificates_of_assets_without_forms_are_named_by_asset()
        {
            await Seed.Basics(_host);
            var label = AttachmentLabel.CreateNew(_host.TenantId, "Certificate");
            await _host.Repository<AttachmentLabel>().Add(_host.TenantId, label);
            // Builds a one-page PDF in memory; the same bytes are published once for each asset.
            var pdf = new System.IO.MemoryStream();
            var document = new PdfSharpCore.Pdf.PdfDocument();
            document.AddPage();
            document.Save(pdf);
            var ids = new List<string>();
            foreach (var number in new[] { "Z-1", "Z-2" })
            {
                var asset = await Seed.Asset(_host, number);
                var file = await _host.Service<IFileDomainService>().PublishFile(_host.TenantId, number + ".pdf", pdf.ToArray());
                // The attachment carries the Certificate label's id, and that label is how the
                // certificate service can find it among the asset's attachments.
                asset.AddAttachment(new Attachment { AttachmentLabelId = label.Id, Name = number + ".pdf", InternalName = file, EffectiveDate = DateTime.UtcNow, TenantId = _host.TenantId });
                await _host.Repository<Asset>().Update(_host.TenantId, asset.Id, asset);
                ids.Add(asset.Id);
            }

            var zip = await _host.Service<ICertificateDomainService>().GetLastCertByAssets(_host.TenantId, false, 0, ids.ToArray());

            using var archive = new System.IO.Compression.ZipArchive(new System.IO.MemoryStream(zip));
            // The entries are sorted first, so only the names are checked and not the order in
            // which they were written.
            Assert.Equal(new[] { "Cert_Z-1.pdf", "Cert_Z-2.pdf" }, archive.Entries.Select(x => x.Name).OrderBy(x => x));
        }
    }
}
