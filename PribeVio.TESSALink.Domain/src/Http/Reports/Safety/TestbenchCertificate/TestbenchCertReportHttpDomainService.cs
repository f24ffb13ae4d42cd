/*
 * Builds a testbench certificate report for one form and asset and returns the rendered bytes.
 * Generate resolves the tenant theme's report template for the header and footer logos, looks up
 * the current user for a signature, and reads up to two XML attachments labelled as certificates.
 * Whether the enhanced XML is present decides which report template file is used.
 * ConvertToReportData merges form, asset and XML content into one model. That model is exposed
 * through four data sources whose paths select parts of it. File paths for logos, signatures,
 * charts and XML all come from GetFilePath, which looks in a tenant folder and then its "_new"
 * subfolder.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.Safety.TestbenchCertificate;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Reports.Safety.TestbenchCertificate;
using PribeVio.TESSALink.Model.Themes;
using System;
using System.Collections.Generic;
using System.IO;
using File = System.IO.File;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace PribeVio.TESSALink.Domain.Http.Reports.Safety.TestbenchCertificate
{
    /// <summary>
    /// Implements ITestbenchCertReportDomainService on top of ReportDomainService. Every service it
    /// needs beyond the base class (theme, user, attachment label) is fetched through the injected
    /// proxy when it is used, not held as a field.
    /// </summary>
    [ConnectedDomainService]
    public class TestbenchCertReportHttpDomainService : ReportDomainService<ITestbenchCertificateReportInputParameters>, ITestbenchCertReportDomainService
    {
        /// <summary>
        /// Name of the main data source, the one that carries the whole report model with an empty
        /// path.
        /// </summary>
        private const string dataSourceName = "TestbenchCertification";
        private readonly IDomainServiceProxy _domainServiceProxy;

        public TestbenchCertReportHttpDomainService(IApplicationContext applicationContext,
                                                    IReport report,
                                                    ICurrentUser currentUser,
                                                    IFileDomainService fileDomainService,
                                                    IDomainServiceProxy domainServiceProxy)
            : base(applicationContext, report, fileDomainService, currentUser)
        {
            // The proxy is required because every lookup in Generate and the XML readers goes
            // through it, so a null is rejected here rather than failing later.
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException("domainServiceProxy");
        }

        /// <summary>
        /// The order of steps matters: the template file is picked from the enhanced XML result
        /// before the data sources are built, and processStart is taken first so the tracked
        /// duration covers the whole generation.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, ITestbenchCertificateReportInputParameters inputParameter)
        {
            var processStart = DateTime.UtcNow;
            string headerImage = null;
            string footerImage = null;

            var themeDomainService = _domainServiceProxy.GetServiceProxy<IThemeDomainService>();
            var theme = await themeDomainService.GetCurrent(tenantId);
            // An explicit ReportTemplateId wins; without one the theme's default template is used.
            // If no template matches, both logos stay null and the report is generated without
            // them.
            ReportTemplate template = null;
            if (!string.IsNullOrEmpty(inputParameter.ReportTemplateId))
            {
                template = theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(inputParameter.ReportTemplateId));
            }
            else
            {
                template = theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);
            }
            if (template != null)
            {
                // Logo paths that are not found on disk become null through GetFilePath, not an
                // error.
                headerImage = GetFilePath(tenantId, inputParameter.ApplicationBaseDirectory, template.ReportHeaderLogo.InternalName);
                footerImage = GetFilePath(tenantId, inputParameter.ApplicationBaseDirectory, template.ReportFooterLogo.InternalName);
            }

            var userDomainService = _domainServiceProxy.GetServiceProxy<IUserDomainService>();
            // The user is looked up only for the signature image; the printed name comes from
            // CurrentUser directly.
            var user = await userDomainService.GetByAuthenticationProviderUserId(tenantId, CurrentUser.AuthenticationProviderId);

            // Returns an empty TestDocument, never null, when no matching attachment or file
            // exists, so later null checks only guard its Header.
            var xmlData = await ReadXmlData(inputParameter?.Form, inputParameter.ApplicationBaseDirectory);
            // Unlike ReadXmlData, this returns null when nothing is found, and that null is what
            // selects the standard template below.
            var xmlEnhancedData = await ReadXmlEnhancedData(inputParameter?.Form, inputParameter.ApplicationBaseDirectory);

            if (xmlEnhancedData != null)
            {
                TemplateFileName = "TestbenchCertification_enhanced.trdp";
            }
            else
            {
                TemplateFileName = "TestbenchCertification.trdp";
            }

            var reportData = await ConvertToReportData(
            tenantId, user, inputParameter.Form, inputParameter.Asset, headerImage, footerImage, inputParameter.ApplicationBaseDirectory, xmlData, xmlEnhancedData);

            // The three JSON paths correspond to the model's AssetDetails.Attributes,
            // AssetDetails.FormDetails.Fields and EnhancedTestBenchCycle arrays, so those members
            // and these strings must stay aligned for the report's tables to fill.
            var dataSource1 = ReportDataSource.CreateNew(dataSourceName, "testbenchCertificateReport", string.Empty, inputParameter, reportData);
            var dataSource2 = ReportDataSource.CreateNew("AssetAttributes", "tableAssetAttributes", "$.data.assetDetails.attributes", inputParameter, reportData);
            var dataSource3 = ReportDataSource.CreateNew("FormFields", "tableFormFields", "$.data.assetDetails.formDetails.fields", inputParameter, reportData);
            var dataSource4 = ReportDataSource.CreateNew("EnhancedData", "tableEnhancedData", "$.data.enhancedTestBenchCycle", inputParameter, reportData);

            var response = await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, dataSource1, dataSource2, dataSource3, dataSource4);
            InstrumentConnectedClientUsage("ConnectedClient", tenantId, "Generate TestBench Certificate", processStart);
            return response;
        }

        /// <summary>
        /// Maps form, asset and parsed XML into the flat certificate model. It also makes one
        /// attachment label search to find a test chart image.
        /// </summary>
        private async Task<TestbenchCertificateModel> ConvertToReportData(
            string tenantId,
            IUser user,
            IForm form,
            IAsset asset,
            string headerImage,
            string footerImage,
            string applicationBaseDirectory,
            TestDocument xmlData,
            ArrayOfEnhancedTestBenchCycle xmlEnhancedData)
        {
            // "HH" is a 24-hour clock, so 14:05 and 02:05 print as 14:05 and 02:05. The format
            // also uses the current culture's separators.
            string dateFormat = "MM/dd/yyyy HH:mm:ss";

            // ReportDate prints the form's completion time, falling back to the current UTC time
            // for forms without a CompletedDate.
            var reportData = new TestbenchCertificateModel
            {
                FooterImage = footerImage,
                HeaderImage = headerImage,
                ReportTitle = form.ReportTitle,
                ReportDate = form.CompletedDate == null ? DateTime.UtcNow.ToString(dateFormat) : form.CompletedDate.Value.ToString(dateFormat),
                UserName = CurrentUser.Name,
                UserSignature = user != null && user.SignatureImage != null && !string.IsNullOrEmpty(user.SignatureImage.InternalName) ? GetFilePath(tenantId, applicationBaseDirectory, user.SignatureImage.InternalName) : null,

                AssetDetails = new TestbenchCertificateModelAsset
                {
                    AssetNumber = asset?.Number,
                    Attributes = asset.Attributes == null
                    ? new TestbenchCertificateModelAtribute[] { }
                    : asset?.Attributes.Select(n => new TestbenchCertificateModelAtribute()
                    {
                        Data = n.Value?.ToString(),
                        Description = n.Attribute?.Name
                    }).ToArray(),
                    ChipIds = asset.ChipId != null ? string.Join(", ", asset.ChipId) : null,
                    Description = asset?.Description,
                    FormDetails = new TestbenchCertificateModelFormDetails
                    {
                        CustPONumber = form?.CustPO,
                        FormName = form.Name,
                        FormResult = form.Status.ToString(),
                        OrderNumber = form.Order,
                        PerformedBy = form.PerformedBy,
                        TestNumber = xmlData?.Header?.TestNumber,
                        Testbench = xmlData?.Header?.EquipmentInfo
                    },
                    ModelNumber = asset?.ModelNumber,
                    Owner = asset?.Owner?.Name,
                    SerialNumber = asset?.SerialNumber,
                }
            };

            var fields = new List<TestbenchCertificateModelField>();
            // Fields are emitted section by section in stored order, each tagged with its section
            // name, so the report table keeps the form layout.
            foreach (var section in form.FormSections)
            {
                // Empty fields are dropped only when the XML header flag reads "true" in any
                // letter case, for example "True"; otherwise null values become empty-string
                // results below.
                var items = xmlData?.Header?.HideEmptyFieldsOnCertificate != null && xmlData.Header.HideEmptyFieldsOnCertificate.ToLower() == "true" ?
                    section.FormFields.Where(n => n.Value != null).ToArray() :
                    section.FormFields;

                foreach (var item in items)
                {
                    fields.Add(new TestbenchCertificateModelField
                    {
                        SectionName = section.Name,
                        FieldDescription = item.Name,
                        Result = item.Value != null ? item.Value.ToString() : string.Empty,
                    });
                }
            }

            reportData.AssetDetails.FormDetails.Fields = fields.ToArray();

            // The chart lookup runs only when the form has attachments; without a label containing
            // "test chart", TestChart is left unset.
            if (form.Attachments != null)
            {
                var criteria = SearchCriteria<AttachmentLabel>.CreateNew();
                criteria.AddItem("name", SearchCriteriaOperation.Contains, "test chart");

                var attachmentLabelDomainService = _domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>();
                var attachmentLabels = await attachmentLabelDomainService.Search(((Form)form).TenantId, criteria);
                var attachmentLabel = attachmentLabels.FirstOrDefault();

                if (attachmentLabel != null)
                {
                    // An image whose name ends in "enhanced.jpg" is preferred, the newest by
                    // EffectiveDate. Given "run_enhanced.jpg" and "run.jpg" under the label, the
                    // first is chosen; attachments without a date or name are ignored.
                    var attachment = form.Attachments.Where(n => n.EffectiveDate != null && n.Name != null && n.Name.ToLowerInvariant().EndsWith("enhanced.jpg") && n.AttachmentLabelId == ((AttachmentLabel)attachmentLabel).Id).OrderByDescending(n => n.EffectiveDate.Value).FirstOrDefault();
                    if (attachment == null)
                    {
                        // Fallback to the newest plain ".jpg" whose name does not contain
                        // "enhanced" anywhere, so "enhanced_old.jpg" is never picked here either.
                        attachment = form.Attachments.Where(n => n.EffectiveDate != null && n.Name != null && n.Name.ToLowerInvariant().EndsWith(".jpg") && !n.Name.ToLowerInvariant().Contains("enhanced") && n.AttachmentLabelId == ((AttachmentLabel)attachmentLabel).Id).OrderByDescending(n => n.EffectiveDate.Value).FirstOrDefault();
                    }

                    reportData.AssetDetails.FormDetails.TestChart = (attachment != null && !string.IsNullOrEmpty(attachment.InternalName)) ? GetFilePath(((Form)form).TenantId, applicationBaseDirectory, attachment.InternalName) : null;
                }
            }

            if (xmlEnhancedData != null)
            {
                // Cycles with an empty or null StartTime are left out of the enhanced table.
                reportData.EnhancedTestBenchCycle = xmlEnhancedData.EnhancedTestBenchCycle.Where(n => !string.IsNullOrEmpty(n.StartTime)).ToArray();
            }

            return reportData;
        }

        /// <summary>
        /// tenantId must contain "::"; only the part after the first "::" names the folder. For
        /// tenant "a::b" and file "x.png", it tries "base/b/x.png" and then "base/b/_new/x.png",
        /// and returns null if neither exists.
        /// </summary>
        private string GetFilePath(string tenantId, string applicationBaseDirectory, string internalName)
        {
            if (File.Exists(applicationBaseDirectory + "/" + tenantId.Split("::")[1] + "/" + internalName)) return applicationBaseDirectory + "/" + tenantId.Split("::")[1] + "/" + internalName;
            if (File.Exists(applicationBaseDirectory + "/" + tenantId.Split("::")[1] + "/_new/" + internalName)) return applicationBaseDirectory + "/" + tenantId.Split("::")[1] + "/_new/" + internalName;
            return null;
        }

        /// <summary>
        /// Sends one telemetry event with the tenant and feature as properties and the elapsed time
        /// since processStart as a metric.
        /// </summary>
        private void InstrumentConnectedClientUsage(string eventName, string tenantId, string feature, DateTime processStart)
        {
            var properties = new Dictionary<string, string>()
            {
                {"Tenant Id", tenantId },
                { $"{eventName} - Feature Name", feature },
            };

            var metrics = new Dictionary<string, double>()
            {
                { $"{eventName} - Duration In Seconds", Math.Round(DateTime.UtcNow.Subtract(processStart).TotalSeconds,2) }
            };

            Instrumentation.TrackEvent(eventName, properties, metrics);
        }

        /// <summary>
        /// Finds the newest certificate-labelled ".xml" attachment whose name does not contain
        /// "enhanced" and deserializes it into a TestDocument.
        /// </summary>
        private async Task<TestDocument> ReadXmlData(IForm form, string applicationBaseDirectory)
        {
            var criteria = SearchCriteria<AttachmentLabel>.CreateNew();
            criteria.AddItem("name", SearchCriteriaOperation.Contains, "certificate");

            var attachmentLabelDomainService = _domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>();
            var attachmentLabels = await attachmentLabelDomainService.Search(((Form)form).TenantId, criteria);
            // Only the first label whose name contains "certificate" is used, even if the search
            // returns several.
            var attachmentLabel = attachmentLabels.FirstOrDefault();

            var testDocument = new TestDocument();
            Attachment attachment = null;
            if (attachmentLabel != null && form.Attachments != null)
            {
                // Names are trimmed and lowercased before matching, so " Cert.XML " qualifies.
                // Descending order on the nullable EffectiveDate puts undated attachments after
                // dated ones.
                attachment = form.Attachments.Where(n => n.AttachmentLabelId == ((AttachmentLabel)attachmentLabel).Id && n.Name.Trim().ToLower().EndsWith(".xml") && !n.Name.Trim().ToLower().Contains("enhanced"))
                .OrderByDescending(n => n.EffectiveDate).FirstOrDefault();
            }

            if (attachment != null)
            {
                var path = GetFilePath(((Form)form).TenantId, applicationBaseDirectory, attachment.InternalName);
                // File.Exists returns false for a null path, so a file missing from both folders
                // leaves the empty TestDocument in place.
                if (File.Exists(path))
                {
                    using (StreamReader reader = new StreamReader(path, detectEncodingFromByteOrderMarks: true))
                    {
                        // The file is loaded into an XDocument first and deserialized from its
                        // reader; the stream reader honours a byte-order mark to pick the
                        // encoding.
                        var record = XDocument.Load(reader);
                        var serializer = new XmlSerializer(typeof(TestDocument));
                        testDocument = (TestDocument)serializer.Deserialize(record.CreateReader());
                    }
                }
            }

            return testDocument;
        }

        /// <summary>
        /// Same label search as ReadXmlData but picks the newest attachment whose name ends in
        /// "enhanced.xml", so "cert_enhanced.xml" lands here while "cert.xml" goes to ReadXmlData.
        /// </summary>
        private async Task<ArrayOfEnhancedTestBenchCycle> ReadXmlEnhancedData(IForm form, string applicationBaseDirectory)
        {
            var criteria = SearchCriteria<AttachmentLabel>.CreateNew();
            criteria.AddItem("name", SearchCriteriaOperation.Contains, "certificate");

            var attachmentLabelDomainService = _domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>();
            var attachmentLabels = await attachmentLabelDomainService.Search(((Form)form).TenantId, criteria);
            var attachmentLabel = attachmentLabels.FirstOrDefault();

            // Stays null unless a matching file is found and deserialized, which tells Generate to
            // use the standard template.
            ArrayOfEnhancedTestBenchCycle enhancedTestBenchCycle = null;
            Attachment attachment = null;
            if (attachmentLabel != null && form.Attachments != null)
            {
                attachment = form.Attachments.Where(n => n.AttachmentLabelId == ((AttachmentLabel)attachmentLabel).Id && n.Name.Trim().ToLower().EndsWith("enhanced.xml"))
                                             .OrderByDescending(n => n.EffectiveDate).FirstOrDefault();
            }

            if (attachment != null)
            {
                // Uses the same tenant and "_new" folder lookup as every other file path in the
                // report.
                var path = GetFilePath(((Form)form).TenantId, applicationBaseDirectory, attachment.InternalName);
                if (File.Exists(path))
                {
                    using (StreamReader reader = new StreamReader(path, detectEncodingFromByteOrderMarks: true))
                    {
                        var record = XDocument.Load(reader);
                        var serializer = new XmlSerializer(typeof(ArrayOfEnhancedTestBenchCycle));
                        enhancedTestBenchCycle = (ArrayOfEnhancedTestBenchCycle)serializer.Deserialize(record.CreateReader());
                    }
                }
            }

            return enhancedTestBenchCycle;
        }
    }
}
