/*
 * Builds the completed-operations forms detail report. Generate picks the forms from one of four
 * sources, then loads their form types, their assets in batches, and those assets' attributes. It
 * resolves header and footer logo URLs from the current theme and hands everything to
 * ConvertToReportData. That method turns each form into one asset entry with the form's details,
 * sections, fields, images and attributes. Dates are shifted by the caller's time zone offset and
 * formatted by user preference. The offset lives in a field that Generate sets, so
 * ConvertToReportData depends on being called from Generate.
 */
#nullable enable

namespace PribeVio.TESSALink.Domain.Reports.CompletedOpsFormsDetails
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using PribeVio.Ignite;
    using PribeVio.Ignite.Domain.Files;
    using PribeVio.Ignite.Jobs;
    using PribeVio.Ignite.Jobs.Reporting;
    using PribeVio.Ignite.Search;
    using PribeVio.TESSALink.Domain.Reports.Safety;
    using PribeVio.TESSALink.Domain.Themes;
    using PribeVio.TESSALink.Model;
    using PribeVio.TESSALink.Model.Assets;
    using PribeVio.TESSALink.Model.Attributes;
    using PribeVio.TESSALink.Model.Forms;
    using PribeVio.TESSALink.Model.FormTemplates;
    using PribeVio.TESSALink.Model.FormTypes;
    using PribeVio.TESSALink.Model.Reports.Safety;
    using PribeVio.TESSALink.Model.TenantPreferences;
    using PribeVio.TESSALink.Model.UserPreferences;

    /// <summary>
    /// Report generator bound to ISafetyReportInputParameters. It pulls its collaborators from the
    /// service proxy and renders through the IReport supplied by the base class.
    /// </summary>
    public sealed class CompleteOpsFormsDetailsReportDomainService : ReportDomainService<ISafetyReportInputParameters>, ICompleteOpsFormsDetailsReportDomainService
    {
        /// <summary>
        /// Name under which the report model is registered with the report engine through
        /// ReportDataSource.CreateNew.
        /// </summary>
        private const string dataSourceName = "CompletedOpsFormsDetails";
        /// <summary>
        /// Option key passed to CheckReportOptionVisible. It decides whether each asset entry gets
        /// a form attachment image. The spelling is kept as the option store uses it.
        /// </summary>
        private const string showFormAttchmentImage = "ShowFormAttchmentImage";
        private readonly ApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTypeDomainService _formTypeDomainService;
        private readonly IReportOptionsDomainService _reportOptionsDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;

        /// <summary>
        /// Offset taken from the input parameters at the start of each Generate call and read by
        /// ConvertToReportData for every date it formats. Because it is instance state, it holds
        /// the value of the most recent Generate call.
        /// </summary>
        private int TimeZoneOffset;

        public CompleteOpsFormsDetailsReportDomainService(IApplicationContext applicationContext, IReport report, ICurrentUser currentUser, IFileDomainService fileDomainService, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode)
            : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Template document handed to Report.Generate when the report is rendered.
            this.TemplateFileName = "CompletedOpsFormsDetails.docx";
            this._assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();
            // The attribute and form type proxies are resolved for the current application mode;
            // the other services are requested without a mode.
            this._attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
            this._formTypeDomainService = domainServiceProxy.GetServiceProxy<IFormTypeDomainService>(applicationMode.Mode);
            this._formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>();
            this._reportOptionsDomainService = domainServiceProxy.GetServiceProxy<IReportOptionsDomainService>();
            this._tenantPreferencesDomainService = domainServiceProxy.GetServiceProxy<ITenantPreferencesDomainService>();
            this._themeDomainService = domainServiceProxy.GetServiceProxy<IThemeDomainService>();
            this._userPreferencesDomainService = domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>();
            this._currentUser = currentUser;
            // Options are read once here, so FileRepositoryBaseUrl stays fixed for the lifetime of
            // this instance.
            this._applicationOptions = applicationContext.ApplicationOptions.Value;
        }

        /// <summary>
        /// Collects forms and related data, converts them to a SafetyReportModel and returns the
        /// rendered report bytes in the requested output format.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            IForm[] forms = new IForm[] { };
            TimeZoneOffset = inputParameter.TimeZoneOffset;
            var formTypes = new IFormType[] { };
            var assets = new List<IAsset>();
            IAttribute[] attributes = new IAttribute[] { };
            string? headerImage = null;
            string? footerImage = null;

            // Sources are tried in a fixed order, and the first non-empty one wins: supplied
            // forms, then form ids, then asset ids, otherwise a search. For example, if both Ids
            // and AssetIds are given, only Ids is used.
            if (inputParameter.Forms != null && inputParameter.Forms.Length > 0)
            {
                forms = inputParameter.Forms;
            }
            else if (inputParameter.Ids != null && inputParameter.Ids.Length > 0)
            {
                forms = await this._formDomainService.GetByIds(tenantId, inputParameter.Ids);
            }
            else if (inputParameter.AssetIds != null && inputParameter.AssetIds.Length > 0)
            {
                forms = await this._formDomainService.GetByAssetIds(tenantId, inputParameter.AssetIds, true);
            }
            else
            {
                // The search asks for one more row than the limit so an overflow can be detected
                // without counting. If 5001 forms come back, the report is refused; exactly 5000
                // forms is accepted.
                int pageSizeLimit = 5000;
                SearchCriteria<Form> searchCriteria = SafetyReportUtils.BuildSearchExpression(inputParameter);
                searchCriteria.PageNumber = 1;
                searchCriteria.PageSize = pageSizeLimit + 1;
                forms = await this._formDomainService.Search(tenantId, searchCriteria, recursive: true, inputParameter.SearchAssetCurrentState);
                if (forms.Length > pageSizeLimit)
                    throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
            }


            // With no forms, the type, asset and attribute lookups are skipped and the report is
            // built from empty arrays.
            if (forms.Length > 0)
            {
                // Form types are fetched once per distinct FormTypeId rather than once per form.
                formTypes = await this._formTypeDomainService.GetByIds(tenantId, forms.Select(n => n.FormTypeId).Distinct().ToArray());
                // Forms without an asset add no id here. They later find no matching asset and are
                // left out of the report.
                var assetIds = forms.Where(x => x.Asset != null).Select(x => x.Asset.Id).Distinct().ToList();
                // Assets are fetched in pages of 200 ids. For example, 450 distinct ids give three
                // calls with skip 0, 200 and 400, fetching 200, 200 and 50 ids.
                int skip = 0;
                int take = 200;
                int assetTotal = assetIds.Count();
                while (skip < assetTotal)
                {
                    var results = await this._assetDomainService.GetByIds(tenantId, assetIds.Skip(skip).Take(take).ToArray(), true, false, false);
                    assets.AddRange(results);
                    skip += take;
                }

                // Attribute ids from every loaded asset are gathered so all attribute definitions
                // come back in one call. Duplicates are removed before the call.
                List<string> attributeIds = new List<String>();
                assets.Where(n => n.Attributes != null && n.Attributes.Any()).ToList().ForEach(n =>
                {
                    attributeIds.AddRange(n.Attributes.Select(x => x.Id));
                });
                attributes = await this._attributeDomainService.GetByIds(attributeIds.Distinct().ToArray());

            }

            // One SAS token is generated per report and appended to every image URL built below,
            // including logos, signatures and attachments.
            string sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();
            var theme = await this._themeDomainService.GetCurrent(tenantId);
            // An explicit ReportTemplateId selects that template; otherwise the theme's default
            // template is used. If neither matches, no header or footer image is set.
            var templateReport = !string.IsNullOrEmpty(inputParameter.ReportTemplateId)
                                ? theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(inputParameter.ReportTemplateId))
                                : theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);

            if (templateReport != default)
            {
                headerImage = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, templateReport.ReportHeaderLogo.InternalName, sasToken);
                footerImage = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, templateReport.ReportFooterLogo.InternalName, sasToken);
            }

            // The current user's name is carried into the model as the report's user name.
            var reportData = await ConvertToReportData(tenantId, _currentUser.Name, forms, formTypes, assets.ToArray(), attributes, headerImage, footerImage, sasToken);
            var reportDataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);

            return await this.Report.Generate(tenantId, this.TemplateFileName, inputParameter.OutputFormat, reportDataSource);
        }

        /// <summary>
        /// Shapes the loaded entities into the report model. Each form with a loaded asset becomes
        /// one SafetyReportModelAsset, so an asset with three forms appears three times.
        /// </summary>
        private async Task<SafetyReportModel> ConvertToReportData(string tenantId, string userName, IForm[] forms, IFormType[] formTypes, IAsset[] assets, IAttribute[] attributes, string? headerImage, string? footerImage, string sasToken)
        {
            IUserPreferences userPreference = await _userPreferencesDomainService.GetPreferences();

            // Both formats fall back to "MM/dd/yyyy" when the user has no preference. The first is
            // used for date-only values and the second for date-time values.
            string? dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreference.DateFormatPreference, dateFormat: "MM/dd/yyyy");
            string? dateTimeFormat = SafetyReportUtils.GetDateTimeFormatPreference(userPreference.DateFormatPreference, dateFormat: "MM/dd/yyyy");
            ITenantPreferences tenantPreferences = await this._tenantPreferencesDomainService.GetByTenant(tenantId);
            // The tenant's setting for the form attachment image is read once and applied to every
            // form below.
            bool isReportVisible = await _reportOptionsDomainService.CheckReportOptionVisible("completedOpsFormsDetails", showFormAttchmentImage, tenantId);


            var reportModel = new SafetyReportModel()
            {
                HeaderImage = headerImage,
                FooterImage = footerImage,
                UserName = userName,
                ReportDate = SafetyReportUtils.GetDateWithTimeZoneOffset(DateTime.UtcNow, TimeZoneOffset, dateTimeFormat),
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages
            };

            List<SafetyReportModelAsset> assetList = new List<SafetyReportModelAsset>();
            // The loop casts each IForm to Form, since Form members such as Asset and FormSections
            // are read below.
            foreach (Form form in forms)
            {
                // The asset is matched by id with a linear scan of the loaded assets. A form whose
                // asset was not returned is silently skipped.
                var asset = assets.FirstOrDefault(n => form.Asset != null && n.Id == form.Asset.Id);
                if (asset != null)
                {
                    var formType = formTypes.FirstOrDefault(n => n.Id == form.FormTypeId);
                    List<SafetyReportModelSection> sectionList = new List<SafetyReportModelSection>();
                    if (form.FormSections != null)
                    {
                        foreach (var section in form.FormSections)
                        {

                            List<SafetyReportModelField> fieldList = new List<SafetyReportModelField>();
                            if (section.FormFields != null)
                            {
                                foreach (var field in section.FormFields)
                                {
                                    // A signature URL is built only when the signature has an
                                    // internal name; otherwise the field gets an empty string.
                                    string signatureSource = field.Signature?.InternalName != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, form.TenantId, field.Signature.InternalName, sasToken) : string.Empty;
                                    // The single attachment is used only when its content type
                                    // contains "image", so for example a PDF yields an empty
                                    // string.
                                    string attachmentSource = field.Attachment?.InternalName != null && !string.IsNullOrEmpty(field.Attachment.ContentType) && field.Attachment.ContentType.Contains("image") ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, form.TenantId, field.Attachment.InternalName, sasToken) : string.Empty;
                                    // Multiple attachments go through the same image filter. Each
                                    // one that passes becomes a URL, and the result is an empty
                                    // array when there are none.
                                    var attachmentsSource = field.Attachments != null && field.Attachments.Any() ? field.Attachments.Where(x => x.InternalName != null && !string.IsNullOrEmpty(x.ContentType) && x.ContentType.Contains("image")).Select(x => SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, form.TenantId, x.InternalName, sasToken)).ToArray() : Array.Empty<string>();

                                    string fieldResult = field.Value?.ToString() ?? string.Empty;
                                    // Date and DateTime fields are reformatted only if their text
                                    // parses. An unparseable value is shown as the raw text. Both
                                    // kinds use the date-time format.
                                    if (field.Type == FormFieldType.Date || field.Type == FormFieldType.DateTime)
                                    {
                                        if (DateTime.TryParse(fieldResult, out var dt))
                                        {
                                            fieldResult = SafetyReportUtils.GetDateWithTimeZoneOffset(dt, TimeZoneOffset, dateTimeFormat);
                                        }
                                    }

                                    fieldList.Add(new SafetyReportModelField()
                                    {
                                        FieldDescription = field.Name,
                                        Notes = field.Notes,
                                        Result = fieldResult,
                                        Signature = signatureSource,
                                        Attachment = string.IsNullOrEmpty(attachmentSource) ? (attachmentsSource != null && attachmentsSource.Any()) ? attachmentsSource.First() : string.Empty : attachmentSource,
                                        Attachments = attachmentsSource
                                    });
                                }
                            }

                            SafetyReportModelSection? sectionModel = new SafetyReportModelSection()
                            {
                                SectionName = section.Name,
                                Fields = fieldList.ToArray()
                            };
                            sectionList.Add(sectionModel);
                        }
                    }

                    var assetModel = new SafetyReportModelAsset()
                    {
                        AssetNumber = asset.Number,
                        Tags = asset.Tags != null && asset.Tags.Length > 0 ? asset.Tags.Select(n => n.Name).ToArray() : new string[] { },
                        Description = asset.Description,
                        Location = asset.Location != null ? asset.Location.Name : string.Empty,
                        Manufacturer = asset.Manufacturer != null ? asset.Manufacturer.Name : string.Empty,
                        ModelNumber = asset.ModelNumber,
                        Owner = asset.Owner != null ? asset.Owner.Name : string.Empty,
                        PartNumber = asset.PartNumber,
                        SerialNumber = asset.SerialNumber,
                        FormDetails = new SafetyReportModelFormDetails()
                        {
                            CustPONumber = form.CustPO,
                            DateCompleted = form.CompletedDate.HasValue ? SafetyReportUtils.GetDateWithTimeZoneOffset(form.CompletedDate.Value, TimeZoneOffset, dateFormat) : string.Empty,
                            FormName = !string.IsNullOrEmpty(form.ReportTitle) ? form.ReportTitle : form.Name,
                            FormResult = form.Status.ToString(),
                            FormType = formType != null ? formType.Name : string.Empty,
                            OrderNumber = form.Order,
                            PerformedBy = form.PerformedBy,
                            Sections = sectionList.ToArray()
                        }
                    };


                    // The form attachment image is added only when the tenant option is on and the
                    // form has attachments.
                    if (isReportVisible && form.Attachments != null)
                    {
                        // The extension is the text after the last dot, lowercased, so
                        // "site.photo.JPG" gives "jpg". A name with no dot is compared as a whole,
                        // so it is accepted only if the whole name equals one of these extensions.
                        var allowedExtension = new string[] { "jpg", "png", "jpeg", "bmp", "gif", "tif", "tiff" };
                        var firstAttachment = form.Attachments
                        .Where(c => c.InternalName != null && allowedExtension.Contains(c.InternalName.Split('.').Last().ToLowerInvariant()))
                        .OrderByDescending(c => c.EffectiveDate)
                        .FirstOrDefault();
                        if (firstAttachment != default && firstAttachment.InternalName != null)
                        {
                            assetModel.FormAttchmentImage = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, form.TenantId, firstAttachment.InternalName, sasToken);
                        }
                    }

                    List<SafetyReportModelAtribute> attributeList = new List<SafetyReportModelAtribute>();
                    // Only asset attributes whose definition was loaded are reported. The
                    // definition supplies the description and the data type.
                    if (asset.Attributes != null)
                    {
                        foreach (AssetAttribute atr in asset.Attributes)
                        {
                            var attibuteData = attributes.FirstOrDefault(x => x.Id == atr.Id);
                            if (attibuteData != null)
                            {
                                var attributeModel = new SafetyReportModelAtribute()
                                {
                                    Uom = atr.UnitOfMeasurement != null ? atr.UnitOfMeasurement.ToString() : string.Empty,
                                    Description = attibuteData.Name,
                                    Data = atr.Value?.ToString()
                                };

                                // Date-like values are reformatted: Date types use the date-only
                                // format and DateTime types use the date-time format, both shifted
                                // by the offset. A value that DateTime.Parse cannot read throws
                                // here instead of falling back to the raw text.
                                if (atr.Value != null && (attibuteData.DataType == AttributeDataType.Date || attibuteData.DataType == AttributeDataType.DateTime))
                                {
                                    var dateData = DateTime.Parse(atr.Value.ToString());
                                    var convertDateFormat = attibuteData.DataType == AttributeDataType.Date ? dateFormat : dateTimeFormat;
                                    attributeModel.Data = SafetyReportUtils.GetDateWithTimeZoneOffset(dateData, TimeZoneOffset, convertDateFormat);
                                }

                                attributeList.Add(attributeModel);
                            }
                        }
                    }

                    assetModel.Attributes = attributeList.ToArray();
                    assetList.Add(assetModel);
                }
            }

            // Assets appear in the same order as the forms that produced them.
            reportModel.AssetList = assetList.ToArray();

            return reportModel;
        }
    }
}
