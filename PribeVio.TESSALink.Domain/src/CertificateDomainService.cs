/*
 * Builds certificate PDFs for assets from their most recently completed forms and returns them
 * either as one merged PDF or as a zip with one file per asset. The three public entry points
 * differ only in how they pick forms: by assets, by asset and schedule, or by form ids. Each then
 * hands off to InternalGetLastCert, which resolves tenant preferences, the certificate attachment
 * label and a default report template. It then runs InternalGenerateCert once per distinct asset,
 * concurrently. InternalGenerateCert takes the latest form that is not in progress and dispatches
 * on the tenant's certificate type to a report service; if the asset has no such form, it falls
 * back to certificate attachments stored on the asset. The non-null results are combined by
 * MergePDF or Zip.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.TESSALink.Domain.Reports.CompletedOpsFormsDetails;
using PribeVio.TESSALink.Domain.Reports.CustomReport.MiriNor;
using PribeVio.TESSALink.Domain.Reports.CustomReport.VALBETOR.IronCertification;
using PribeVio.TESSALink.Domain.Reports.Safety.IronCertification;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.CustomReport;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.WebApi.Messages.Reports.CategoryReport;
using PribeVio.Ignite.Jobs.Reporting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using iText.Kernel.Pdf;
using File = PribeVio.Ignite.Domain.Files.File;
using System.ComponentModel.DataAnnotations;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.CustomReports;
using System.IO.Compression;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Domain.Reports.CustomReport.SylaRen;

namespace PribeVio.TESSALink.Domain
{
    public class CertificateDomainService : DomainService, ICertificateDomainService
    {
        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;
        private readonly ICompleteOpsFormsDetailsReportDomainService _completeOpsFormsDetailsReportDomainService;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly IIronCertificationReportDomainService _ironCertificationReportDomainService;
        /// <summary>
        /// Named for VALBETOR but typed as the CPT iron certification service; it is used only when
        /// the custom certificate code is valbetorIronCertReport.
        /// </summary>
        private readonly ICPTIronCertificationReportDomainService _valbetorIronCertificationReportDomainService;
        private readonly IMiriNorCompleteOpsReportDomainService _miriNorCompleteOpsReportDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly ICustomReportDomainService _customReportDomainService;
        private readonly IDNVCertificationReportDomainService _dnvCertificationReportDomainService;

        public CertificateDomainService(IApplicationContext applicationContext,
            IAttachmentLabelDomainService attachmentLabelDomainService, ICompleteOpsFormsDetailsReportDomainService completeOpsFormsDetailsReportDomainService,
            IFileDomainService fileDomainService, IFormDomainService formDomainService, IIronCertificationReportDomainService ironCertificationReportDomainService,
            ICPTIronCertificationReportDomainService valbetorIronCertificationReportDomainService, IMiriNorCompleteOpsReportDomainService miriNorCompleteOpsReportDomainService,
            ICustomReportDomainService customReportDomainService, ITenantPreferencesDomainService tenantPreferencesDomainService,
            IDNVCertificationReportDomainService dnvCertificationReportDomainService) : base(applicationContext)
        {
            // Every dependency is required: a null argument throws TESSALinkException carrying the
            // parameter name, so a bad registration fails at construction rather than partway
            // through generating a certificate.
            _attachmentLabelDomainService = attachmentLabelDomainService ?? throw new TESSALinkException(nameof(attachmentLabelDomainService));
            _completeOpsFormsDetailsReportDomainService = completeOpsFormsDetailsReportDomainService ?? throw new TESSALinkException(nameof(completeOpsFormsDetailsReportDomainService));
            _fileDomainService = fileDomainService ?? throw new TESSALinkException(nameof(fileDomainService));
            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            _ironCertificationReportDomainService = ironCertificationReportDomainService ?? throw new TESSALinkException(nameof(ironCertificationReportDomainService));
            _miriNorCompleteOpsReportDomainService = miriNorCompleteOpsReportDomainService ?? throw new TESSALinkException(nameof(miriNorCompleteOpsReportDomainService));
            _valbetorIronCertificationReportDomainService = valbetorIronCertificationReportDomainService ?? throw new TESSALinkException(nameof(valbetorIronCertificationReportDomainService));
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
            _customReportDomainService = customReportDomainService ?? throw new TESSALinkException(nameof(customReportDomainService));
            _dnvCertificationReportDomainService = dnvCertificationReportDomainService ?? throw new TESSALinkException(nameof(dnvCertificationReportDomainService));
        }

        public async Task<byte[]> GetLastCertByAssets(string tenantId, bool mergeCerts, int timeZoneOffset, params string[] assetIds)
        {
            // Forms for all requested assets are loaded in one call; InternalGenerateCert later
            // filters this shared array per asset.
            var forms = await _formDomainService.GetByAssetIds(tenantId, assetIds, true);

            var certs = await InternalGetLastCert(tenantId, mergeCerts, timeZoneOffset, assetIds, forms);

            return certs;
        }

        public async Task<byte[]> GetLastCertByAssetSchedule(string tenantId, bool mergeCerts, int timeZoneOffset, string assetId, string scheduleId)
        {
            // Only forms of this asset that belong to the given schedule are considered, so the
            // certificate reflects the latest completed form of that schedule rather than of the
            // asset overall.
            var forms = await _formDomainService.Search(tenantId, n => n.Asset.Id == assetId && n.ScheduleId == scheduleId, false);

            var certs = await InternalGetLastCert(tenantId, mergeCerts, timeZoneOffset, new[] { assetId }, forms);

            return certs;
        }

        public async Task<byte[]> GetLastCertByForms(string tenantId, bool mergeCerts, int timeZoneOffset, params string[] formIds)
        {
            var forms = await _formDomainService.GetByIds(tenantId, formIds);
            // Asset ids come from the loaded forms; forms with no asset or an empty asset id are
            // ignored, and Distinct lists each asset once. Example: forms on assets A, A, B and
            // one with no asset give ["A","B"].
            var assets = forms.Where(n => n.Asset != null && !string.IsNullOrEmpty(n.Asset.Id)).Select(n => n.Asset.Id).Distinct().ToArray();

            var certs = await InternalGetLastCert(tenantId, mergeCerts, timeZoneOffset, assets, forms);

            return certs;
        }

        /// <summary>
        /// Merges an array of generated certification reports.
        /// </summary>
        /// <param name="certs">Array of pdf in the form of a byte array</param>
        /// <returns>Consolidated Pdf</returns>
        public byte[] MergePDF(byte[][] certs)
        {
            try
            {
                // Null or empty input yields an empty byte array rather than an empty PDF
                // document.
                if ((certs == null) || (certs.Length == 0))
                {
                    return new byte[0];
                }

                byte[]? output = null;
                using (var ms = new MemoryStream())
                {
                    // Smart mode lets iText reuse identical resources such as fonts and images
                    // across the copied documents, which keeps the merged file smaller when
                    // certificates share a template.
                    using (var doc = new PdfDocument(new PdfWriter(ms).SetSmartMode(true)))
                    {
                        foreach (var cert in certs)
                        {
                            using (var msTemp = new MemoryStream(cert))
                            {
                                using (var reader = new PdfReader(msTemp))
                                {
                                    var pdfDoc = new PdfDocument(reader);

                                    // Pages 1 through the last page copy the whole source
                                    // document, appended in input order, so the merged PDF keeps
                                    // the caller's certificate order.
                                    pdfDoc.CopyPagesTo(1, pdfDoc.GetNumberOfPages(), doc);
                                }
                            }
                        }
                        // Closing the document writes the PDF trailer into the MemoryStream; bytes
                        // read before this would not form a complete file.
                        doc.Close();

                        output = ms.ToArray();
                    }
                }

                return output;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        #region Private Methods

        /// <summary>
        /// Zips byte arrays in the form of a byte Array in a file with the form  { {fileName, content}, {fileName, content } }.
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        private static byte[] Zip(File[] files)
        {
            // With no files an empty array is returned instead of a zip archive with no entries.
            if (!files.Any())
            {
                return new byte[0];
            }

            var memoryStream = new MemoryStream();

            // leaveOpen is true so the MemoryStream survives disposal of the archive; the archive
            // writes its central directory on dispose, which is why the bytes are read only after
            // this using block ends.
            using (var zipArchive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
            {
                foreach (var file in files)
                {
                    // Each file becomes one entry named by File.Name, so entry names come from the
                    // certificate builders, for example Cert_{asset number}.pdf or a stored
                    // attachment's own name.
                    using (Stream stream = zipArchive.CreateEntry(file.Name).Open())
                    {
                        MemoryStream stream1 = new MemoryStream(file.Contents);
                        stream1.CopyTo(stream);
                    }
                }
            }

            memoryStream.Position = 0;

            return memoryStream.ToArray();
        }

        private async Task<File?> GenerateAssetAttachmentCertificate(string assetId, AttachmentLabel certificateAttachmentLabel)
        {
            // The asset is looked up with Tenant.Any; its own TenantId is then used for the file
            // lookup and for the resulting file.
            var asset = await UnitOfWork.GetRepository<Asset>().FindById(Tenant.Any, assetId);

            // Nothing is produced unless the asset has at least one attachment carrying the
            // certificate label.
            if (asset != null && asset.Attachments != null && asset.Attachments.Any(n => n.AttachmentLabelId == certificateAttachmentLabel.Id))
            {
                // "Latest" here is the last matching attachment in list order, not the greatest
                // date; only PDF attachments, with the extension checked case-insensitively, that
                // have an effective date qualify.
                var latestAttachedCert = asset.Attachments.LastOrDefault(n => n.AttachmentLabelId == certificateAttachmentLabel.Id && n.InternalName.ToLowerInvariant().EndsWith(".pdf") && n.EffectiveDate.HasValue);

                if (latestAttachedCert != null)
                {
                    // All qualifying certificate attachments on the same calendar day as that
                    // attachment are collected, ignoring the time of day. Example: attachments
                    // dated day 1, day 5 at 09:00 and day 5 at 14:00, in that order, yield the two
                    // day-5 files.
                    var attachedCerts = asset.Attachments.Where(n => n.AttachmentLabelId == certificateAttachmentLabel.Id && n.InternalName.ToLowerInvariant().EndsWith(".pdf") && n.EffectiveDate.HasValue && n.EffectiveDate.Value.Date == latestAttachedCert.EffectiveDate.Value.Date);
                    var assetAttachmentCerts = new List<File>();

                    foreach (var attachmentCert in attachedCerts)
                    {
                        // An attachment whose stored file cannot be found is skipped rather than
                        // failing the certificate.
                        var file = await _fileDomainService.GetFileByName(asset.TenantId, attachmentCert.InternalName);

                        if (file != null)
                        {
                            assetAttachmentCerts.Add(file);
                        }
                    }

                    // Same-day certificates are merged into a single PDF; if none of the files
                    // could be loaded, control falls through and null is returned.
                    if (assetAttachmentCerts.Any())
                    {
                        return File.CreateNew(asset.TenantId, $"Cert_{asset.Number}.pdf", MergePDF(assetAttachmentCerts.Select(n => n.Contents).ToArray()));
                    }
                }
            }

            return null;
        }

        private async Task<File?> InternalGenerateCert(string tenantId, IForm[] forms, ITenantPreferences tenantPreferences, AttachmentLabel certificateAttachmentLabel, string defaultReportTemplateId, string assetId, int timeZoneOffset)
        {
            // The candidate is the asset's most recently completed form, and in-progress forms are
            // excluded. Example: completed forms on days 1 and 3 plus one in progress on day 4
            // select the day-3 form.
            var lastForm = (Form)forms.Where(n => n.Asset?.Id == assetId && n.Status != FormStatus.InProgress).OrderByDescending(n => n.CompletedDate).FirstOrDefault();

            if (lastForm != null)
            {
                // When InternalGetLastCert found no default template for the current user's
                // tenant, the default template of the form's own tenant's theme is tried instead;
                // the value can still end up null.
                if (string.IsNullOrEmpty(defaultReportTemplateId))
                {
                    var itheme = await UnitOfWork.GetRepository<Theme>().Find(n => n.TenantId == lastForm.TenantId, null, null, nameof(InternalGenerateCert));
                    var theme = itheme.FirstOrDefault();

                    if (theme != null)
                    {
                        defaultReportTemplateId = theme.ReportTemplate?.FirstOrDefault(n => n.DefaultTemplate)?.Id;
                    }
                }
                switch (tenantPreferences.CertificateType)
                {
                    case CertificateType.Iron: //iron cert
                        // Iron certificates cover every completed form of the asset that shares
                        // the latest form's Order, not just the latest form.
                        var formIronCert = forms.Where(n => n.Asset?.Id == assetId && n.Status != FormStatus.InProgress && n.Order == lastForm.Order).ToArray();
                        var reportIronCert = await _ironCertificationReportDomainService.Generate(tenantId, new SafetyInputMessage { Forms = formIronCert, ReportTemplateId = defaultReportTemplateId, OutputFormat = ReportOutputFormat.pdf, TimeZoneOffset = timeZoneOffset });

                        // A null or empty report means this asset gets no certificate;
                        // InternalGetLastCert drops null results.
                        if (reportIronCert != null && reportIronCert.Length > 0)
                        {
                            return File.CreateNew(tenantId, $"Cert_{lastForm.Asset.Number}.pdf", reportIronCert);
                        }
                        else
                        {
                            return null;
                        }
                    case CertificateType.CustomCertificate: //custom cert
                        // The custom code is matched with string.Equals, which is case-sensitive
                        // and ordinal; codes other than the three handled here produce no
                        // certificate.
                        if (((TenantPreferences)tenantPreferences).CustomCertificateCode.Equals("valbetorIronCertReport"))
                        {
                            var formVALBETORIronCert = forms.Where(n => n.Asset?.Id == assetId && n.Status != FormStatus.InProgress && n.Order == lastForm.Order).ToArray();

                            // Report options are stored as JSON on the first custom report with
                            // this code; its FormTemplatesIds tell the generator which form
                            // templates to use.
                            var customCertificate = await _customReportDomainService.GetByCode(tenantId, "valbetorIronCertReport");
                            CustomReportOptions options = JsonConvert.DeserializeObject<CustomReportOptions>(customCertificate.First().Options.ToString());

                            var reportVALBETORIronCert = await _valbetorIronCertificationReportDomainService.Generate(tenantId, new SafetyInputMessage { 
                                Forms = formVALBETORIronCert, 
                                ReportTemplateId = defaultReportTemplateId,
                                FormTemplateIds = options.FormTemplatesIds,
                                OutputFormat = ReportOutputFormat.pdf, 
                                TimeZoneOffset = timeZoneOffset 
                            });

                            if (reportVALBETORIronCert != null && reportVALBETORIronCert.Length > 0)
                            {
                                return File.CreateNew(tenantId, $"Cert_{lastForm.Asset.Number}.pdf", reportVALBETORIronCert);
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else if (((TenantPreferences)tenantPreferences).CustomCertificateCode.Equals("miriNorCompletedOpsReport"))
                        {
                            //generate MIRINOR Completed ops report
                            var customReport = await _customReportDomainService.GetByCode(tenantId, "miriNorCompletedOpsReport");
                            // A null lookup result is reported as a missing custom certificate
                            // instead of failing later on First().
                            if (customReport is null)
                            {
                                throw new TESSALinkException("Custom Certificate could not be found.");
                            }
                            CustomReportOptions options = JsonConvert.DeserializeObject<CustomReportOptions>(customReport.First().Options.ToString());

                            // Unlike the iron certificate, this report and the DNV report are
                            // built from the single latest form only.
                            var reportMiriNor = await _miriNorCompleteOpsReportDomainService.Generate(tenantId, new SafetyInputMessage { 
                                Forms = new[] { lastForm }, 
                                ReportTemplateId = defaultReportTemplateId,
                                FormTemplateIds = options.FormTemplatesIds,
                                OutputFormat = ReportOutputFormat.pdf, 
                                TimeZoneOffset = timeZoneOffset 
                            });

                            return reportMiriNor != null && reportMiriNor.Length > 0
                                ? File.CreateNew(tenantId, $"Cert_{lastForm.Asset.Number}.pdf", reportMiriNor)
                                : null;
                        }
                        else if (((TenantPreferences)tenantPreferences).CustomCertificateCode.Equals("dnvCertificationReport"))
                        {
                            //generate DNV certification report
                            var customCertificate = await _customReportDomainService.GetByCode(tenantId, "dnvCertificationReport");
                            if (customCertificate is null)
                            {
                                throw new TESSALinkException("Custom Certificate could not be found.");
                            }
                            CustomReportOptions options = JsonConvert.DeserializeObject<CustomReportOptions>(customCertificate.First().Options.ToString());

                            var reportDNV = await _dnvCertificationReportDomainService.Generate(tenantId, new SafetyInputMessage { 
                                Forms = new[] { lastForm }, 
                                ReportTemplateId = defaultReportTemplateId,
                                FormTemplateIds = options.FormTemplatesIds,
                                OutputFormat = ReportOutputFormat.pdf, 
                                TimeZoneOffset = timeZoneOffset 
                            });

                            return reportDNV != null && reportDNV.Length > 0
                                ? File.CreateNew(tenantId, $"Cert_{lastForm.Asset.Number}.pdf", reportDNV)
                                : null;
                        }
                        else
                        {
                            return null;
                        }

                    default: //fallback
                        // For test-bench forms, a PDF attachment with the certificate label is
                        // returned as stored, under its own name, and no report is generated; Last
                        // takes the final matching attachment in list order.
                        if (lastForm.IsTestBenchForm && (lastForm.Attachments != null) && lastForm.Attachments.Any(n => n.AttachmentLabelId == certificateAttachmentLabel.Id && n.InternalName.ToLowerInvariant().EndsWith(".pdf")))
                        {
                            var attachment = lastForm.Attachments.Last(n => n.AttachmentLabelId == certificateAttachmentLabel.Id && n.InternalName.ToLowerInvariant().EndsWith(".pdf"));
                            var attachedCert = await _fileDomainService.GetFileByName(lastForm.TenantId, attachment.InternalName);

                            // If that stored file cannot be loaded, generation continues with the
                            // completed-operations report below.
                            if (attachedCert != null)
                            {
                                return attachedCert;
                            }
                        }
                        // The default certificate is the completed-operations form details report
                        // for the latest form alone.
                        var report = await _completeOpsFormsDetailsReportDomainService.Generate(tenantId, new SafetyInputMessage { Forms = new[] { lastForm }, ReportTemplateId = defaultReportTemplateId, OutputFormat = ReportOutputFormat.pdf, TimeZoneOffset = timeZoneOffset });

                        if (report != null && report.Length > 0)
                        {
                            return File.CreateNew(tenantId, $"Cert_{lastForm.Asset.Number}.pdf", report);
                        }

                        return null;
                }
            }
            else
            {
                // Generate the Asset Certificate base on the Asset Attachments
                var certificate = await GenerateAssetAttachmentCertificate(assetId, certificateAttachmentLabel);

                // An asset with no completed form falls back to certificate attachments stored on
                // the asset; null here means the asset gets no certificate.
                if (certificate != null)
                {
                    return certificate;
                }
                else
                {
                    return null;
                }
            }
        }

        private async Task<byte[]> InternalGetLastCert(string tenantId, bool mergeCerts, int timeZoneOffset, string[] assetIds, IForm[] forms)
        {
            CurrentUser.HasScope("report:iron-certification");

            var tenant = await UnitOfWork.GetRepository<Tenant>().FindById(Tenant.Any, tenantId);
            ITenantPreferences tenantPreferences;

            // A tenant that is a customer of exactly one other tenant uses that tenant's
            // preferences, so the certificate type and custom code come from it; with zero or
            // several parents the tenant's own preferences apply.
            if (tenant.CustomerOf != null && tenant.CustomerOf.Length == 1)
            {
                tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenant.CustomerOf.First());
            }
            else
            {
                tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);
            }

            // Labels named "certificate", ignoring case and surrounding spaces, qualify if owned
            // by this tenant or shared with a null TenantId; the first one returned is used.
            var certificateAttachmentLabels = await _attachmentLabelDomainService.Search(string.Empty, n => (n.TenantId == tenantId || n.TenantId == null) && n.Name.ToLower().Trim() == "certificate");
            var certificateAttachmentLabel = (AttachmentLabel)certificateAttachmentLabels.FirstOrDefault();

            // Without a certificate label neither form nor asset attachments can be recognised as
            // certificates, so the whole request fails.
            if (certificateAttachmentLabel == null)
            {
                throw new TESSALinkException("Certificate Attachment Label not found.");
            }

            // The default template comes from the first theme of the current user's tenant, which
            // may differ from tenantId; ?.Id leaves it null when no template is marked default.
            string defaultReportTemplateId = string.Empty;
            var themes = await UnitOfWork.GetRepository<Theme>().Find(n => n.TenantId == this.CurrentUser.TenantId, null, null, nameof(InternalGetLastCert));
            var theme = themes.FirstOrDefault();

            if (theme != null)
            {
                defaultReportTemplateId = theme.ReportTemplate?.FirstOrDefault(n => n.DefaultTemplate)?.Id;
            }

            var tasks = new List<Task<File?>>();

            // One generation task is started per distinct asset id. Example: ["A","A","B"] starts
            // two tasks, so each asset yields at most one certificate.
            foreach (var assetId in assetIds.Distinct())
            {
                tasks.Add(InternalGenerateCert(tenantId, forms, tenantPreferences, certificateAttachmentLabel, defaultReportTemplateId, assetId, timeZoneOffset));
            }

            // The tasks run concurrently and results keep the asset order; if any task throws,
            // WhenAll rethrows and no output is returned.
            var filesArray = await Task.WhenAll(tasks);
            // Assets that yielded no certificate are dropped, so neither merging nor zipping sees
            // null entries.
            var files = filesArray.Where(n => n != null).ToArray();

            if (mergeCerts)
            {
                // With no certificates the result is an empty byte array; a single certificate is
                // returned as is, without passing through iText.
                if ((files == null) || (files.Length == 0))
                {
                    return new byte[0];
                }
                else if (files.Length == 1)
                {
                    return files.First().Contents;
                }
                else
                {
                    return MergePDF(files.Select(n => n.Contents).ToArray());
                }
            }
            else
            {
                // Without merging, each certificate becomes its own zip entry; with no
                // certificates Zip also returns an empty array, the same as the merged case.
                return Zip(files);
            }
        }

        #endregion Private Methods
    }
}
