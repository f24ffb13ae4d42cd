/*
 * Builds a testbench certificate report for a form and its asset, and renders it through the
 * shared report engine. Generate first resolves the theme logos and the user. It then reads two
 * optional XML attachments whose label starts with "certificate": a main test document and an
 * enhanced cycle list. ConvertToReportData flattens the form, asset, attachments and XML into one
 * TestbenchCertificateModel, which feeds four data sources. GetFilePath turns every stored file
 * (logos, signature, chart, XML) into a local path, syncing it from the connected file service
 * first when asked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using PribeVio.TESSALink;
using PribeVio.TESSALink.Model.Reports.Safety.TestbenchCertificate;
using System.Threading.Tasks;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using File = System.IO.File;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Domain.Themes;
using System.Linq;
using PribeVio.TESSALink.Model.Themes;
using System.Xml;
using System.Xml.Serialization;
using PribeVio.TESSALink.Model.Reports.Safety;
using System.Xml.Linq;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.FormTemplates;

namespace PribeVio.TESSALink.Domain.Reports.Safety.TestbenchCertificate
{
    /// <summary>
    /// The report engine and the base class do the rendering; this class only gathers the data and
    /// picks the template.
    /// </summary>
    public class TestbenchCertReportDomainService : ReportDomainService<ITestbenchCertificateReportInputParameters>, ITestbenchCertReportDomainService
    {
        /// <summary>
        /// Name of the root data source, which receives the whole model with an empty JSON path.
        /// </summary>
        const string dataSourceName = "TestbenchCertification";
        /// <summary>
        /// These formats are defaults only. Generate overwrites them from the caller's preference
        /// before ConvertToReportData and GetFieldValue read them, so they are shared per-instance
        /// state.
        /// </summary>
        private string dateFormat = "M/d/yyyy";
        private string dateTimeFormat = "M/d/yyyy hh:mm:ss";

        private readonly ICurrentUser _currentUser;
        private readonly IDomainServiceProxy _domainServiceProxy;
        /// <summary>
        /// The base class gets a file service proxy built with useConnectedServices false, so its
        /// file access goes to the local side.
        /// </summary>
        public TestbenchCertReportDomainService(IApplicationContext applicationContext, IReport report, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy) :
            base(applicationContext, report, domainServiceProxy.GetServiceProxy<IFileDomainService>(useConnectedServices: false), currentUser)
        {
            _currentUser = currentUser;
            // A null proxy fails here at construction instead of at the first report request.
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
        }


        /// <summary>
        /// Order matters: the date formats must be set before ConvertToReportData runs. Whether the
        /// enhanced XML exists must be known before the template is chosen.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, ITestbenchCertificateReportInputParameters inputParameter)
        {
            string? headerImage = null;
            string? footerImage = null;

            var theme = await _domainServiceProxy.GetServiceProxy<IThemeDomainService>(inputParameter.IsConnected).GetCurrent(CurrentUser.TenantId);

            // An explicit template id wins; otherwise the theme's default template is used. If
            // neither matches, reportTemplate is null and both logo paths stay null.
            var reportTemplate = !string.IsNullOrEmpty(inputParameter.ReportTemplateId) ? theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(inputParameter.ReportTemplateId)) : theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);
            if (reportTemplate != null)
            {
                headerImage = await GetFilePath(CurrentUser.TenantId, inputParameter.ApplicationBaseDirectory, reportTemplate.ReportHeaderLogo.InternalName, inputParameter.IsConnected);
                footerImage = await GetFilePath(CurrentUser.TenantId, inputParameter.ApplicationBaseDirectory, reportTemplate.ReportFooterLogo.InternalName, inputParameter.IsConnected);
            }

            var user = await _domainServiceProxy.GetServiceProxy<IUserDomainService>(inputParameter.IsConnected).GetByAuthenticationProviderUserId(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId, false);

            var xmlData = await ReadXmlData(inputParameter?.Form, inputParameter.ApplicationBaseDirectory, inputParameter.IsConnected);
            // These assignments mutate the instance fields used by the conversion below, so they
            // must stay ahead of the ConvertToReportData call.
            dateFormat = SafetyReportUtils.GetDateFormatPreference(inputParameter.DateFormatPreference, dateFormat);
            dateTimeFormat = SafetyReportUtils.GetDateTimeFormatPreference(inputParameter.DateFormatPreference, dateFormat);

            var xmlEnhancedData = await ReadXmlEnhancedData(inputParameter?.Form, inputParameter.ApplicationBaseDirectory, inputParameter.IsConnected);
            // The enhanced XML's presence alone decides the layout. A null result from
            // ReadXmlEnhancedData selects the plain template.
            if(xmlEnhancedData != null)
            {
                TemplateFileName = "TestbenchCertification_enhanced.trdp";
            }
            else
            {
                TemplateFileName = "TestbenchCertification.trdp";
            }
            
            var formData = await ConvertToReportData(tenantId, inputParameter.IsConnected, user, inputParameter.Form, inputParameter.Asset, headerImage, footerImage, inputParameter.ApplicationBaseDirectory, xmlData, xmlEnhancedData);
            // All four sources share the same formData. The JSON paths pick the asset attributes,
            // form fields and enhanced cycle arrays out of the serialized model for their tables.
            var dataSource = ReportDataSource.CreateNew(dataSourceName, "testbenchCertificateReport", string.Empty, inputParameter, formData);
            var AssetAttributesDataSource = ReportDataSource.CreateNew("AssetAttributes","tableAssetAttributes","$.data.assetDetails.attributes", inputParameter, formData);
            var FormFieldsDataSource = ReportDataSource.CreateNew("FormFields","tableFormFields","$.data.assetDetails.formDetails.fields", inputParameter, formData);
            var EnhancedDataSource = ReportDataSource.CreateNew("EnhancedData","tableEnhancedData","$.data.enhancedTestBenchCycle", inputParameter, formData);
            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, new ReportDataSource[] { dataSource , AssetAttributesDataSource, FormFieldsDataSource, EnhancedDataSource});
        }

        /// <summary>
        /// Builds the complete report model. Lookups of optional data (signature, test chart, XML
        /// header values) produce null when nothing is found, rather than failing.
        /// </summary>
        private async Task<TestbenchCertificateModel> ConvertToReportData(string tenantId, bool isConnected, IUser user, IForm form, IAsset asset, string? headerImage, string? footerImage, string applicationBaseDirectory, TestDocument xmlData, ArrayOfEnhancedTestBenchCycle? xmlEnhancedData)
        {
            // Create a formDataTestbenchCertificateModel
            var result = new TestbenchCertificateModel()
            {
                FooterImage = footerImage,
                HeaderImage = headerImage,
                ReportTitle = form.ReportTitle,
                ReportDate = form.CompletedDate == null
                        ? DateTime.Now.ToString(dateTimeFormat)
                        : form.CompletedDate.Value.ToLocalTime().ToString(dateTimeFormat),
                UserName = CurrentUser.Name,
                UserSignature = user != null && user.SignatureImage != null && !string.IsNullOrEmpty(user.SignatureImage.InternalName) ? await GetFilePath(tenantId, applicationBaseDirectory, user.SignatureImage.InternalName, isConnected) : null,
                AssetDetails = new TestbenchCertificateModelAsset
                {
                    AssetNumber = asset?.Number,
                    Attributes = asset.Attributes == null ? Array.Empty<TestbenchCertificateModelAtribute>() : asset?.Attributes.Select(n => new TestbenchCertificateModelAtribute
                    {
                        Data = n.Value != null && n.Attribute.DataType == AttributeDataType.DateTime ? DateTime.Parse(n.Value.ToString()).ToString(dateFormat) : n.Value?.ToString(),
                        Description = n.Attribute?.Name,
                        Uom = n.UnitOfMeasurement?.ToString() ?? string.Empty,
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
                        Testbench = xmlData?.Header?.EquipmentInfo,
                    },
                    ModelNumber = asset?.ModelNumber,
                    Owner = asset?.Owner?.Name,
                    SerialNumber = asset?.SerialNumber,
                },
            };

            // Fields from all sections are flattened into one list, each tagged with its section
            // name, in section order and then field order.
            var fields = new List<TestbenchCertificateModelField>();
            foreach (var section in form.FormSections)
            {
                // HideEmptyFieldsOnCertificate in the XML header is compared case-insensitively to
                // "true". When it matches, fields whose Value is null are dropped; otherwise every
                // field is listed, and null values become empty strings in GetFieldValue.
                foreach (var field in xmlData != null && xmlData.Header != null && xmlData.Header.HideEmptyFieldsOnCertificate != null && xmlData.Header.HideEmptyFieldsOnCertificate.ToLower() == "true" ? section.FormFields.Where(n => n.Value != null).ToArray() : section.FormFields)
                {
                    fields.Add(new TestbenchCertificateModelField
                    {
                        SectionName = section.Name,
                        FieldDescription = field.Name,
                        Result = GetFieldValue(field.Value, field.Type)
                    });
                }
            }
            result.AssetDetails.FormDetails.Fields = fields.ToArray();

            //get test chart image from the attachment label.  Prefer the latest one with an effective date whose name ends with "enhanced.jpg", else the latest other .jpg
            if (form.Attachments != null)
            {
                // The chart label is found by a "test chart" name prefix. Only the first label
                // returned is used.
                var labelFilter = new SearchCriteria<AttachmentLabel>();
                labelFilter.AddItem("name", SearchCriteriaOperation.StartsWith, "test chart");
                var labels = await _domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>(isConnected).Search(form.TenantId, labelFilter, false);
                var attachmentLabel = labels.FirstOrDefault();
                if (attachmentLabel != null)
                {
                    // Only attachments that carry this label, have an EffectiveDate and have a
                    // name ending in "enhanced.jpg" qualify. The latest EffectiveDate wins.
                    var imageAttachment = form.Attachments.Where(n => n != null 
                                                                        && (n.EffectiveDate.HasValue && n.Name != null && n.Name.ToLowerInvariant().EndsWith("enhanced.jpg")) 
                                                                        && n.AttachmentLabelId == attachmentLabel.Id).OrderByDescending(n => n.EffectiveDate!.Value).FirstOrDefault();

                    if (imageAttachment == null)
                    {
                        // Fallback: the latest labelled .jpg whose name does not contain
                        // "enhanced". For example, "chart.jpg" qualifies but
                        // "chart_enhanced_old.jpg" does not.
                        imageAttachment = form.Attachments.Where(n => n != null
                                                                        && (n.EffectiveDate.HasValue && n.Name != null && n.Name.ToLowerInvariant().EndsWith(".jpg") && !n.Name.ToLowerInvariant().Contains("enhanced"))
                                                                        && n.AttachmentLabelId == attachmentLabel.Id).OrderByDescending(n => n.EffectiveDate!.Value).FirstOrDefault();
                    }

                    result.AssetDetails.FormDetails.TestChart = imageAttachment != null && !string.IsNullOrEmpty(imageAttachment.InternalName) ? await GetFilePath(form.TenantId, applicationBaseDirectory, imageAttachment.InternalName, isConnected) : null;
                }
            }
            if (xmlEnhancedData != null)
            {
                // Cycles with an empty or missing StartTime are left out of the enhanced table.
                result.EnhancedTestBenchCycle = xmlEnhancedData.EnhancedTestBenchCycle.Where(n => !string.IsNullOrEmpty(n.StartTime)).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Formats one form field value for display. Null becomes an empty string, and Date and
        /// DateTime fields are re-parsed and printed with the current formats.
        /// </summary>
        private string GetFieldValue(object value, FormFieldType type)
        {
            if (value == null)
            {
                return string.Empty;
            }

            if (type == FormFieldType.Date)
            {
                // If parsing fails, date stays DateTime.MinValue, so the output is that minimum
                // date in dateFormat (for example 1/1/0001 with "M/d/yyyy").
                DateTime.TryParse(value.ToString(), out DateTime date);
                return date.ToString(dateFormat);
            }

            if (type == FormFieldType.DateTime)
            {
                DateTime.TryParse(value.ToString(), out DateTime date);
                return date.ToString(dateTimeFormat);
            }

            return value.ToString();
        }
        /// <summary>
        /// Returns a local path for a stored file, or null if the file is not found in either local
        /// folder.
        /// </summary>
        private async Task<string?> GetFilePath(string tenantId, string applicationBaseDirectory, string internalName, bool isConnect)
        {
            // In connected mode, the file is fetched from the connected service and written to the
            // local store first, so the File.Exists checks below can find it.
            if (isConnect)
            {
                var internalFile = await _domainServiceProxy.GetServiceProxy<IFileDomainService>(true).GetFileByName(tenantId, internalName);
                if (internalFile != null)
                {
                    await _domainServiceProxy.GetServiceProxy<IFileDomainService>(false).SyncFile(tenantId, internalName, internalFile.Contents);
                }
            }

            // tenantId must contain "::"; the part after it names the tenant folder. Short values
            // are zero-padded to three characters, so "x::7" maps to folder "007".
            var tenant = tenantId.Split("::")[1];
            if (tenant.Length < 3)
            {
                tenant = tenant.PadLeft(3, '0');
            }

            // The tenant folder is checked before its "_new" subfolder, so a file present in both
            // resolves to the first.
            if (File.Exists(applicationBaseDirectory + "/" + tenant + "/" + internalName))
            {
                return applicationBaseDirectory + "/" + tenant + "/" + internalName;
            }
            if (File.Exists(applicationBaseDirectory + "/" + tenant + "/_new/" + internalName))
            {
                return applicationBaseDirectory + "/" + tenant + "/_new/" + internalName;
            }
            return null;
        }
        /// <summary>
        /// Returns an empty TestDocument, not null, when no matching XML attachment or file exists.
        /// This lets callers read its Header without a null check on the document.
        /// </summary>
        private async Task<TestDocument> ReadXmlData(IForm form, string applicationBaseDirectory, bool isConnected)
        {
            //get xml
            var labelFilter = new SearchCriteria<AttachmentLabel>();
            labelFilter.AddItem("name", SearchCriteriaOperation.StartsWith, "certificate");
            var labels = await _domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>(isConnected).Search(form.TenantId, labelFilter, false);
            var attachmentLabel = labels.FirstOrDefault();
            TestDocument xmlResult = new TestDocument();
            Ignite.Attachment? xmlAttachment = null;
            if (attachmentLabel != null && form.Attachments != null)
            {
                // Takes the latest labelled .xml attachment whose trimmed name does not contain
                // "enhanced". That keeps the enhanced cycle file for ReadXmlEnhancedData.
                xmlAttachment = form.Attachments.Where(n => n.AttachmentLabelId == attachmentLabel.Id && n.Name.Trim().ToLower().EndsWith(".xml") && !n.Name.Trim().ToLower().Contains("enhanced")).OrderByDescending(n => n.EffectiveDate).FirstOrDefault();
            }
            if (xmlAttachment != null)
            {
                var attachmentFilePath = await GetFilePath(form.TenantId, applicationBaseDirectory, xmlAttachment.InternalName, isConnected);
                if (File.Exists(attachmentFilePath))
                {
                    // DTD processing is prohibited and no resolver is set, so the XML cannot pull
                    // in external entities while loading.
                    using (StreamReader reader = new StreamReader(attachmentFilePath, true))
                    using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        XDocument doc = XDocument.Load(xmlReader);
                        XmlSerializer serializer = new XmlSerializer(typeof(TestDocument));
                        // If the root does not deserialize to a TestDocument, the as cast yields
                        // null.
                        xmlResult = serializer.Deserialize(doc.CreateReader()) as TestDocument;
                    }
                }
            }

            return xmlResult;
        }
        /// <summary>
        /// Unlike ReadXmlData, this returns null when nothing is found. Generate relies on that
        /// null to choose the plain template.
        /// </summary>
        private async Task<ArrayOfEnhancedTestBenchCycle> ReadXmlEnhancedData(IForm form, string applicationBaseDirectory, bool isConnected)
        {
            //get xml
            var labelFilter = new SearchCriteria<AttachmentLabel>();
            labelFilter.AddItem("name", SearchCriteriaOperation.StartsWith, "certificate");
            var labels = await _domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>(isConnected).Search(form.TenantId, labelFilter, false);
            var attachmentLabel = labels.FirstOrDefault();
            ArrayOfEnhancedTestBenchCycle xmlResult = null;
            Ignite.Attachment? xmlAttachment = null;
            if (attachmentLabel != null && form.Attachments != null)
            {
                // Only labelled attachments whose trimmed, lower-cased name ends with
                // "enhanced.xml" are considered, latest EffectiveDate first.
                xmlAttachment = form.Attachments.Where(n => n.AttachmentLabelId == attachmentLabel.Id && n.Name.Trim().ToLower().EndsWith("enhanced.xml")).OrderByDescending(n => n.EffectiveDate).FirstOrDefault();
            }
            if (xmlAttachment != null)
            {
                var attachmentFilePath = await GetFilePath(form.TenantId, applicationBaseDirectory, xmlAttachment.InternalName, isConnected);
                // File.Exists returns false for a null path, so an unresolved file leaves
                // xmlResult null.
                if (File.Exists(attachmentFilePath))
                {
                    using (StreamReader reader = new StreamReader(attachmentFilePath, true))
                    using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        XDocument doc = XDocument.Load(xmlReader);
                        XmlSerializer serializer = new XmlSerializer(typeof(ArrayOfEnhancedTestBenchCycle));
                        xmlResult = serializer.Deserialize(doc.CreateReader()) as ArrayOfEnhancedTestBenchCycle;
                    }
                }
            }

            return xmlResult;
        }
    }
    
}
