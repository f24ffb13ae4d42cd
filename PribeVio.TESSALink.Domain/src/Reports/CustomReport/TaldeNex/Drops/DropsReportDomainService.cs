/*
 * Builds a drops inspection report document. Generate gathers forms, either by explicit ids or by
 * a capped search, then loads their form types and linked assets. It resolves the header and
 * footer logos from the tenant theme and passes everything to ConvertToReportData, which turns
 * each form that has an asset into one report row. A single SAS token is generated per Generate
 * call and reused for every image URL, including the logos, cover image, field attachments and
 * asset images. The finished model is wrapped in a data source and merged into the
 * DropsReport.docx template through the base class's Report.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Reports.Safety.DropsReport;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.Drops
{
    /// <summary>
    /// Report service parameterised on safety report input; the template file name is set in the
    /// constructor and consumed only at the end of Generate.
    /// </summary>
    public class DropsReportDomainService : ReportDomainService<ISafetyReportInputParameters>, IDropsReportDomainService
    {
        /// <summary>
        /// Name under which the report model is registered with ReportDataSource.CreateNew.
        /// </summary>
        private const string dataSourceName = "DropsReport";
        private readonly ApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTypeDomainService _formTypeDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        /// <summary>
        /// Instance field overwritten at the start of every Generate call, so it holds the offset
        /// of the most recent call.
        /// </summary>
        private int TimeZoneOffset;

        /// <summary>
        /// The form type and tenant proxies are requested with the current application mode; the
        /// other services are requested without it.
        /// </summary>
        public DropsReportDomainService(IApplicationContext applicationContext, IReport report, ICurrentUser currentUser, IFileDomainService fileDomainService, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext, report, fileDomainService, currentUser)
        {
            TemplateFileName = "DropsReport.docx";
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();
            _formTypeDomainService = domainServiceProxy.GetServiceProxy<IFormTypeDomainService>(applicationMode.Mode);
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>();
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
            _tenantPreferencesDomainService = domainServiceProxy.GetServiceProxy<ITenantPreferencesDomainService>();
            _themeDomainService = domainServiceProxy.GetServiceProxy<IThemeDomainService>();
            _userPreferencesDomainService = domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>();
            _currentUser = currentUser;
            _applicationOptions = applicationContext.ApplicationOptions.Value;
        }

        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            // Empty defaults mean that when nothing matches, the type and asset lookups are
            // skipped and ConvertToReportData receives empty arrays, producing empty asset lists.
            IForm[] forms = new IForm[] { };
            TimeZoneOffset = inputParameter.TimeZoneOffset;
            IFormType[] formTypes = new IFormType[] { };
            List<IAsset> assets = new List<IAsset>();
            string headerImage = null;
            string footerImage = null;

            // search forms
            if (inputParameter.Ids != null && inputParameter.Ids.Length > 0)
            {
                // Explicit ids bypass the search and the 5000-form limit entirely.
                forms = await _formDomainService.GetByIds(tenantId, inputParameter.Ids);
                forms = forms.ToArray();
            }
            else
            {
                int pageSizeLimit = 5000;
                SearchCriteria<Form> searchExpression = SafetyReportUtils.BuildSearchExpression(inputParameter);
                searchExpression.PageNumber = 1;
                // Requesting one row more than the limit shows an oversized result without a count
                // query: 5001 returned forms means there are more than 5000.
                searchExpression.PageSize = pageSizeLimit + 1;

                // Search forms
                forms = await _formDomainService.Search(tenantId, searchExpression, recursive: true, searchAssetCurrentState: inputParameter.SearchAssetCurrentState);

                // Validate the number of forms
                if (forms.Length > pageSizeLimit)
                {
                    // The message hardcodes the same number as pageSizeLimit, so both must be
                    // changed together.
                    throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
                }
            }

            if (forms.Length > 0)
            {
                // get the form types
                formTypes = await _formTypeDomainService.GetByIds(tenantId, forms.Select(n => n.FormTypeId).Distinct().ToArray());

                // Retrieve all asset Ids
                List<String> assetIds = forms.Where(x => x.Asset != null).Select(x => x.Asset.Id).Distinct().ToList();

                // Retrieves assets in batches
                int pageSizeLimit = 0;
                // Here pageSizeLimit acts as the running offset into assetIds, and pageSize is the
                // batch length.
                int pageSize = 200;
                int totalCount = assetIds.Count();

                // With 450 ids the offsets go 0, 200, 400, fetching 200, 200 and 50 ids; the loop
                // stops when the offset reaches 600, which is not below 450.
                while (pageSizeLimit < totalCount)
                {
                    var assetsResult = await _assetDomainService.GetByIds(tenantId, assetIds.Skip(pageSizeLimit).Take(pageSize).ToArray(), true, false, false);
                    assets.AddRange(assetsResult);
                    pageSizeLimit += pageSize;
                }
            }

            // Get theme for logo images
            var sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();
            // The current theme supplies the report template that holds the logo file names.
            ITheme theme = await _themeDomainService.GetCurrent(tenantId);
            // An explicit ReportTemplateId selects that template, otherwise the template flagged
            // as default is used; if neither is found, both images stay null.
            var reportTemplate = !string.IsNullOrEmpty(inputParameter.ReportTemplateId) ? (theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(inputParameter.ReportTemplateId))) : (theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate));
            if (reportTemplate != null)
            {
                // Logo URLs combine the repository base URL, the tenant, the logo's internal file
                // name and the shared token.
                headerImage = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportHeaderLogo.InternalName, sasToken); ;
                footerImage = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, reportTemplate.ReportFooterLogo.InternalName, sasToken);
            }
            // convert to reportd data
            var reportData = await ConvertToReportData(tenantId, _currentUser.Name, forms, formTypes, assets.ToArray(), headerImage, footerImage, sasToken, inputParameter.PMAI);
            // The input parameters travel with the model into the data source.
            var itemDataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);

            // The returned bytes are in the output format requested by the caller.
            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, itemDataSource);
        }

        /// <summary>
        /// Produces the header fields plus two row lists: AssetList holds every form with a
        /// resolvable asset, and AssetListDiscrepancy holds only the failed ones.
        /// </summary>
        private async Task<DropsReportModel> ConvertToReportData(string tenantId, string userName, IForm[] forms, IFormType[] formTypes, IAsset[] assets, string headerImage, string footerImage, string sasToken, bool pmai)
        {
            // Get User Preferences
            IUserPreferences userPreferences = await _userPreferencesDomainService.GetPreferences();
            // Both formats come from the same user preference; the date format is used for
            // per-form dates and the range, and the date-time format for the report timestamp.
            string dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference);
            string dateTimeFormat = SafetyReportUtils.GetDateTimeFormatPreference(userPreferences.DateFormatPreference);

            // Retrieve the tenant name from tenant preferences
            ITenant tenant = await _tenantDomainService.GetById(tenantId);
            // The tenant supplies the displayed name through its corporate contact, and the
            // preferences supply the page-number flags; StartDate and EndDate in the header are
            // the earliest and latest CompletedDate, or empty when no form has one.
            ITenantPreferences tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            // create the header Object
            DropsReportModel dropsReportModel = new DropsReportModel()
            {
                HeaderImage = headerImage,
                FooterImage = footerImage,
                UserName = userName,
                ReportDate = DateTime.UtcNow.ToString(dateTimeFormat),
                TenantName = tenant.CorporateContact.Name,
                CoverImage = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, "COVERIMAGE.JPG", sasToken),
                StartDate = forms.Where(n => n.CompletedDate.HasValue).Min(n => n.CompletedDate)?.ToString(dateFormat) ?? string.Empty,
                EndDate = forms.Where(n => n.CompletedDate.HasValue).Max(n => n.CompletedDate)?.ToString(dateFormat) ?? string.Empty,
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages,
                PMAI = pmai,
            };

            // create the asset object
            var orderCustPOs = forms.Select(n => new { Order = n.Order ?? string.Empty, CustPO = n.CustPO ?? string.Empty }).Distinct().OrderBy(n => n.Order).ThenBy(n => n.CustPO).ToList();
            // Forms are visited group by group over distinct (Order, CustPO) pairs with nulls
            // treated as empty, so a null Order and an empty Order fall into the same group.
            List<DropsReportModelAsset> assetDataList = new List<DropsReportModelAsset>();
            List<DropsReportModelAsset> assetDiscrepancyDataList = new List<DropsReportModelAsset>();
            foreach (var orderCust in orderCustPOs)
            {

                // The same null-to-empty normalisation as the grouping keeps every form in exactly
                // one group.
                var unitForms = forms.Where(x => (x.Order ?? string.Empty) == orderCust.Order && (x.CustPO ?? string.Empty) == orderCust.CustPO).ToList();
                if (unitForms.Any())
                {

                    // Declaring the loop variable as Form makes foreach cast each IForm element to
                    // Form.
                    foreach (Form form in unitForms)
                    {
                        // A missing form type leaves the row's FormType empty rather than skipping
                        // the row.
                        var formType = formTypes.FirstOrDefault(n => n.Id == form.FormTypeId);
                        var asset = form.Asset != null ? assets.FirstOrDefault(n => n.Id == form.Asset.Id) : null;
                        // A row is produced only when the form's asset was returned by the batched
                        // lookup.
                        if (asset != null)
                        {
                            List<SafetyReportModelSection> sectionList = new List<SafetyReportModelSection>();
                            string primarySecuring = string.Empty;
                            string secondaryRetention = string.Empty;

                            // A form with null FormSections gets an empty section array.
                            if (form.FormSections != null)
                            {
                                // Build the section structure once
                                foreach (FormSection section in form.FormSections)
                                {
                                    List<SafetyReportModelField> fieldList = new List<SafetyReportModelField>();

                                    if (section.FormFields != null)
                                    {
                                        foreach (FormField field in section.FormFields)
                                        {
                                            fieldList.Add(new SafetyReportModelField()
                                            {
                                                FieldDescription = field.Name,
                                                Notes = field.Notes,
                                                Result = field.Value != null ? field.Value.ToString() : string.Empty,
                                                DefaultValues = field.DefaultValues,
                                                IsPassFail = field.IsPassFail,
                                                Attachment = field.Attachment != null && field.Attachment.InternalName != null ?
                                                                SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, form.TenantId, field.Attachment.InternalName, sasToken) : string.Empty
                                            });

                                            // Field names are matched after upper-casing and
                                            // trimming, so " primary securing " matches; if
                                            // several fields match, the last one across all
                                            // sections wins.
                                            if (field.Value != null && field.Name.ToUpper().Trim().Equals("PRIMARY SECURING"))
                                            {
                                                primarySecuring = field.Value != null ? field.Value.ToString().ToUpper() : string.Empty;
                                            }

                                            // Secondary retention follows the same rule, and its
                                            // value is also upper-cased.
                                            if (field.Value != null && field.Name.ToUpper().Trim().Equals("SECONDARY RETENTION"))
                                            {
                                                secondaryRetention = field.Value != null ? field.Value.ToString().ToUpper() : string.Empty;
                                            }
                                        }
                                    }

                                    // Sections keep the form's order, and their fields keep their
                                    // original order within each section.
                                    var section_item = new SafetyReportModelSection()
                                    {
                                        SectionName = section.Name,
                                        Fields = fieldList.ToArray()
                                    };

                                    sectionList.Add(section_item);
                                }
                            }

                            // The status text is the Value of the EnumMemberAttribute on the
                            // matching FormStatus member, which requires that attribute to be the
                            // first custom attribute on each member.
                            String formResult = ((System.Runtime.Serialization.EnumMemberAttribute)form.Status.GetType().GetFields().FirstOrDefault(n => n.Name == form.Status.ToString()).GetCustomAttributes(false).First()).Value;

                            // ChipId ["A1","B2"] becomes "A1, B2"; a missing location, due date or
                            // image becomes an empty string.
                            DropsReportModelAsset assetData = new DropsReportModelAsset
                            {
                                AssetNumber = asset.Number,
                                ChipIds = asset.ChipId != null && asset.ChipId.Length > 0 ? String.Join(", ", asset.ChipId) : string.Empty,
                                Description = asset.Description,
                                Location = asset.Location != null ? asset.Location.Name : string.Empty,
                                Schedule = asset.NextDueDate != null ? asset.NextDueDate.Value.ToString(dateFormat) : string.Empty,
                                PrimarySecuring = primarySecuring,
                                SecondaryRetention = secondaryRetention,
                                AssetImage = asset.Image != null && asset.Image.InternalName != null ?
                                                SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, form.TenantId, asset.Image.InternalName, sasToken) : string.Empty,
                                FormDetails = new SafetyReportModelFormDetails
                                {
                                    CustPONumber = form.CustPO,
                                    DateCompleted = form.CompletedDate != null ? form.CompletedDate.Value.ToString(dateFormat) : string.Empty,
                                    Sections = sectionList.ToArray(),
                                    FormName = (!string.IsNullOrEmpty(form.ReportTitle) ? form.ReportTitle : form.Name)!,
                                    FormResult = formResult,
                                    FormType = formType != null ? formType.Name : string.Empty,
                                    OrderNumber = form.Order,
                                    PerformedBy = form.PerformedBy
                                },
                            };

                            // Every row for a resolved asset goes into the full list.
                            assetDataList.Add(assetData);

                            // A failed form adds the same row object to the discrepancy list as
                            // well, so the two lists share instances.
                            if (form.Status == FormStatus.Fail)
                            {
                                assetDiscrepancyDataList.Add(assetData);
                            }
                        }
                    }
                }
            }

            // This sort replaces the Order/CustPO visiting order; OrderBy is stable, so rows with
            // equal Location and AssetNumber keep their group order.
            dropsReportModel.AssetList = assetDataList.OrderBy(c => c.Location).ThenBy(c => c.AssetNumber).ToArray();
            // Discrepancies use the same Location, then AssetNumber, ordering as the full list.
            dropsReportModel.AssetListDiscrepancy = assetDiscrepancyDataList.OrderBy(c => c.Location).ThenBy(c => c.AssetNumber).ToArray();

            return dropsReportModel;
        }
    }
}
