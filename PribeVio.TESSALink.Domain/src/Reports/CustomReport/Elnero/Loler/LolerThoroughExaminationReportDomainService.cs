/*
 * Builds a per-asset examination report: Generate searches the tenant's forms with the safety
 * report criteria, refuses results over the form limit, then loads the form types, assets and
 * attribute definitions those forms refer to. ConvertToReportData keeps only the most recently
 * completed form for each asset and turns it into a report entry with its sections, schedule-based
 * dates, owner, examiner and formatted attributes. It uses the date formats, SAS token, logo names
 * and page-number flags returned by GetReportStandardData. The finished model is wrapped in a
 * named data source and rendered by the base report engine with a Word template.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Intervals;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Messages;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Reports.Elnero;
using PribeVio.TESSALink.Model.Reports.Elnero.Loler;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.WebApi.Messages.Attributes;
using PribeVio.TESSALink.WebApi.Messages.Forms;
using PribeVio.TESSALink.WebApi.Messages.FormTypes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.Elnero.Loler
{
    /// <summary>
    /// Its input is the safety report parameter type, so form search criteria and image URLs come
    /// from the SafetyReportUtils helpers shared with the safety reports.
    /// </summary>
    public sealed class LolerThoroughExaminationReportDomainService: ReportDomainService<ISafetyReportInputParameters>, ILolerThoroughExaminationReportDomainService
    {
        /// <summary>
        /// Name given to the data source that wraps the report model in Generate.
        /// </summary>
        private const string dataSourceName = "LolerThoroughExamination";
        /// <summary>
        /// Largest number of forms a report may hold; Generate asks for one more than this so it
        /// can tell a result that exceeds the limit from one that exactly fits.
        /// </summary>
        private const int pageSizeLimit = 5000;
        private readonly ApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTypeDomainService _formTypeDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserDomainService _userDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        /// <summary>
        /// Copied from the input parameters at the start of each Generate call.
        /// </summary>
        int TimeZoneOffset;

        /// <summary>
        /// Attribute, form type and tenant services are resolved with the application's current
        /// mode, and the other services with false.
        /// </summary>
        public LolerThoroughExaminationReportDomainService(IApplicationContext applicationContext, IReport report, ICurrentUser currentUser, IFileDomainService fileDomainService, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Passed to the base report engine as the template to fill in Generate.
            TemplateFileName = "LolerThoroughExamination.docx";

            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(false);
            _formTypeDomainService = domainServiceProxy.GetServiceProxy<IFormTypeDomainService>(applicationMode.Mode);
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>(false);
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
            _tenantPreferencesDomainService = domainServiceProxy.GetServiceProxy<ITenantPreferencesDomainService>(false);
            _themeDomainService = domainServiceProxy.GetServiceProxy<IThemeDomainService>(false);
            _userDomainService = domainServiceProxy.GetServiceProxy<IUserDomainService>(false);
            _userPreferencesDomainService = domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>(false);
            _currentUser = currentUser;
            // The options value is read once here and reused for every image URL this instance
            // builds.
            _applicationOptions = applicationContext.ApplicationOptions.Value;
        }

        /// <summary>
        /// Loads all data the report needs, converts it to the report model and returns the
        /// document bytes rendered in the requested output format.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            TimeZoneOffset = inputParameter.TimeZoneOffset;
            var forms = new IForm[0];
            var formTypes = new IFormType[0];
            var assets = new List<IAsset>();
            var attributes = new IAttribute[0];

            // Page 1 with size 5001: if the search returns 5001 forms, more than 5000 matched, so
            // the report is refused below instead of being cut off.
            var searchCriteria = SafetyReportUtils.BuildSearchExpression(inputParameter);
            searchCriteria.PageNumber = 1;
            searchCriteria.PageSize = pageSizeLimit + 1;

            // The asset current-state flag from the input is forwarded so the search can filter on
            // it.
            forms = await _formDomainService.Search(tenantId, searchCriteria, true, inputParameter.SearchAssetCurrentState);

            if (forms.Length > pageSizeLimit)
            {
                throw new TESSALinkException($"This report contains more than {pageSizeLimit} forms, please refine your search and try again.");
            }

            // With no forms, every lookup is skipped and an empty report model is still rendered.
            if (forms.Length > 0)
            {
                //Form Types
                formTypes = await _formTypeDomainService.GetByIds(tenantId, forms.Select(n => n.FormTypeId).Distinct().ToArray());

                //Assets
                List<string> assetIds = forms.Where(x => x.Asset != null).Select(x => x.Asset.Id).Distinct().ToList();
                // Asset ids are fetched in batches of 200; for 450 ids the calls cover ids 0 to
                // 199, 200 to 399 and 400 to 449, the last Take returning just the remaining 50.
                for (int current = 0, pageSize = 200, totalCount = assetIds.Count(); current < totalCount; current += pageSize)
                {
                    var assetResult = await _assetDomainService.GetByIds(tenantId, assetIds.Skip(current).Take(pageSize).ToArray(), true, false, false);
                    assets.AddRange(assetResult);
                }

                //Attributes
                List<string> attributeIds = new List<string>();
                // Gathers attribute ids from every fetched asset that has attributes; the Distinct
                // on the next line drops ids shared by several assets.
                assets.Where(n => n.Attributes != null && n.Attributes.Any()).ToList().ForEach(n => attributeIds.AddRange(n.Attributes.Select(x => x.Id)));
                attributes = await _attributeDomainService.GetByIds(attributeIds.Distinct().ToArray());
            }

            var report = await ConvertToReportData(tenantId, _currentUser.Name, forms, formTypes, assets.ToArray(), attributes, inputParameter.ReportTemplateId);
            var data = ReportDataSource.CreateNew(dataSourceName, inputParameter, report);

            var jsonData = JsonConvert.SerializeObject(report);

            return await base.Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, new IReportDataSource[] { data });
        }

        /// <summary>
        /// Builds the report model: one entry per asset that has at least one form and was found by
        /// the asset lookup, the last entry flagged as the last page.
        /// </summary>
        private async Task<LolerThoroughExaminationReportModel> ConvertToReportData(string tenantId, string userName, IForm[] forms, IFormType[] formTypes, IAsset[] assets, IAttribute[] attributes, string reportTemplateId)
        {
            // Date formats, logos and page flags come from user, theme and tenant preferences,
            // fetched once per report.
            var (dateFormat, dateTimeFormat, sasToken, headerLogo, footerLogo, showReportPageNumber, showReportTotalPages) = await GetReportStandardData(tenantId, reportTemplateId);

            var reportData = new LolerThoroughExaminationReportModel
            {
                HeaderImage = headerLogo != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, headerLogo, sasToken) : null,
                FooterImage = footerLogo != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, footerLogo, sasToken) : null,
                UserName = userName,
                ReportDate = DateTime.UtcNow.ToString(dateTimeFormat),
                ShowPageNumber = showReportPageNumber,
                ShowTotalPages = showReportTotalPages
            };

            var assetList = new List<LolerThoroughExaminationReportModelAsset>();

            // Groups forms by asset and keeps the one with the latest CompletedDate; with forms
            // for one asset completed on days 1, 5 and 3, only the day 5 form is reported, and
            // forms with no completion date sort after dated ones.
            var query = from form in forms
                        where form.Asset != null
                        group form by form.Asset.Id into formAsset
                        select new
                        {
                            FormAssetId = formAsset.Key,
                            Forms = formAsset.OrderByDescending(a => a.CompletedDate).FirstOrDefault()
                        };

            foreach (var result in query.Select(x => x.Forms))
            {
                var form = (Form)result;
                var asset = assets.FirstOrDefault(n => ((Asset)n).Id == form.Asset.Id);

                // Assets the batched lookup did not return are skipped, so their forms produce no
                // entry.
                if (asset != null)
                {
                    var formType = formTypes.FirstOrDefault(n => ((FormType)n).Id == form.FormTypeId);

                    var sections = new List<LolerThoroughExaminationReportModelSection>();
                    // These start empty so the first section holding a non-empty value for the
                    // named field wins.
                    string comment = string.Empty;
                    string instruction = string.Empty;
                    string isSafeToOperated = string.Empty;

                    // Every field of every section is copied as name and text value, a null value
                    // becoming an empty string.
                    if (form.FormSections != null)
                    {
                        foreach (var section in form.FormSections)
                        {
                            var fields = new List<LolerThoroughExaminationReportModelField>();

                            if (section.FormFields != null)
                            {
                                foreach (var field in section.FormFields)
                                {
                                    fields.Add(new LolerThoroughExaminationReportModelField
                                    {
                                        FieldDescription = field.Name,
                                        Result = field.Value != null ? field.Value.ToString() : string.Empty
                                    });
                                }
                            }

                            var sectionDetail = new LolerThoroughExaminationReportModelSection { SectionName = section.Name, Fields = fields.ToArray() };
                            sections.Add(sectionDetail);

                            // Once a value is found, later sections are no longer searched for
                            // that field name.
                            if (string.IsNullOrEmpty(comment)) comment = SafetyReportUtils.GetValueByFormFieldName(section, "Comment");
                            if (string.IsNullOrEmpty(instruction)) instruction = SafetyReportUtils.GetValueByFormFieldName(section, "Instruction");
                            if (string.IsNullOrEmpty(isSafeToOperated)) isSafeToOperated = SafetyReportUtils.GetValueByFormFieldName(section, "equipment safe to operate");
                        }
                    }

                    string ownerAddress = string.Empty;
                    if (asset.Owner != null)
                    {
                        // The owning tenant is fetched per asset, and only its corporate contact's
                        // city is shown as the owner address.
                        ITenant tenant = await _tenantDomainService.GetById(asset.Owner.Id);
                        ownerAddress = tenant?.CorporateContact.Address?.City;
                    }

                    var scheduleForm = new AssetSchedule();
                    // Picks the asset schedule for this form's template with the most recent
                    // completion date; if no schedule matches, FirstOrDefault yields null and the
                    // schedule-based fields below become empty strings.
                    if (asset.Schedules != null && asset.Schedules.Any())
                    {
                        scheduleForm = asset.Schedules.Where(c => c.TemplateId.Equals(form.FormTemplateId)).OrderByDescending(x => x.LastCompletedDate).FirstOrDefault();
                    }

                    // All users of the tenant are listed again for every asset; a user matches
                    // when "FirstName LastName" with one space equals PerformedBy exactly, so "A
                    // B" matches only a user with first name A and last name B.
                    var user = (await _userDomainService.GetAll(tenantId)).Where(c => form.PerformedBy != null && form.PerformedBy.Equals(c.FirstName + " " + c.LastName)).FirstOrDefault();
                    var qualifyingPersonName = user != null ? user.FirstName + " " + user.LastName : string.Empty;
                    // The signature image, when present with an internal name, becomes a file
                    // repository URL built with the same SAS token as the logos.
                    var qualifyingPersonSignature = user?.SignatureImage;

                    var reportAsset = new LolerThoroughExaminationReportModelAsset()
                    {
                        AssetNumber = asset.Number,
                        Description = asset.Description,
                        Location = form.Asset.Location.Name,
                        OwnerName = asset.Owner != null ? asset.Owner.Name : string.Empty,
                        OwnerAddress = ownerAddress,
                        Category = asset.TagNames,
                        Comment = comment,
                        Instruction = instruction,
                        CustPONumber = form.CustPO,
                        OrderNumber = form.Order,
                        DateCompleted = form.CompletedDate.HasValue ? form.CompletedDate.Value.ToString(dateFormat) : string.Empty,

                        LastInspDate = scheduleForm != null ? scheduleForm.LastCompletedDate?.ToString(dateFormat) : string.Empty,
                        ExaminationInterval = scheduleForm != null && scheduleForm.Frequency != null
                        ? string.Format("{0} {1}", scheduleForm.Frequency.Unit, scheduleForm.Frequency.Type?.ToString().ToUpper())
                        : string.Empty,
                        NextExaminationDate = scheduleForm != null
                        ? GetNextExamination(scheduleForm.Frequency, scheduleForm.LastCompletedDate, dateFormat) : string.Empty,

                        ExaminationLocal = form.Asset.Location.Name,
                        isEquipSafeToOper = isSafeToOperated.ToUpper(),
                        QualifOdPersonsName = qualifyingPersonName,
                        QualifOdPersonsSig = qualifyingPersonSignature != null && qualifyingPersonSignature.InternalName != null ?
                        SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, qualifyingPersonSignature.InternalName, sasToken)
                        : string.Empty,
                        FormDetails = new LolerThoroughExaminationReportModelFormDetails
                        {
                            Sections = sections.ToArray(),
                            FormName = !string.IsNullOrEmpty(form.ReportTitle) ? form.ReportTitle : form.Name,
                            FormTemplateName = form.Name,
                            FormResult = form.Status.ToString(),
                            FormType = formType != null ? formType.Name : string.Empty
                        }

                    };

                    // Attribute values are matched to the fetched definitions to get their names
                    // and data types.
                    var attributeList = new List<LolerThoroughExaminationReportModelAtribute>();

                    if (asset.Attributes != null)
                    {
                        foreach (var assetAttribute in asset.Attributes)
                        {
                            // Asset attributes with no definition among the fetched ones are left
                            // out of the report.
                            var attribute = attributes.FirstOrDefault(x => ((PribeVio.TESSALink.Model.Attributes.Attribute)x).Id == assetAttribute.Id);

                            if (attribute != null)
                            {
                                var attributeModel = new LolerThoroughExaminationReportModelAtribute
                                {
                                    Uom = assetAttribute.UnitOfMeasurement.HasValue ? assetAttribute.UnitOfMeasurement.Value.ToString() : string.Empty,
                                    Description = attribute.Name,
                                    Data = assetAttribute.Value?.ToString()
                                };

                                // A null value keeps Data null, since the conditional ToString
                                // above gives null and no reformatting is tried.
                                if (assetAttribute.Value != null)
                                {
                                    // Date attributes use the date format and DateTime attributes
                                    // the date-time format; other types keep their plain ToString
                                    // text.
                                    if (attribute.DataType == AttributeDataType.Date || attribute.DataType == AttributeDataType.DateTime)
                                    {
                                        // The stored value is parsed with DateTime.Parse under the
                                        // current culture and written back in the user's preferred
                                        // format.
                                        attributeModel.Data = DateTime.Parse(assetAttribute.Value.ToString())
                                                                .ToString(attribute.DataType == AttributeDataType.Date ? dateFormat : dateTimeFormat);
                                    }
                                }

                                attributeList.Add(attributeModel);
                            }
                        }
                    }
                    reportAsset.Attributes = attributeList.ToArray();
                    assetList.Add(reportAsset);
                }
            }
            if (assetList.Any())
            {
                // Only the final asset entry is marked as the last page; with no entries nothing
                // is marked.
                assetList.Last().LastPage = true;
            }
            reportData.AssetList = assetList.ToArray();

            return reportData;
        }

        /// <summary>
        /// Adds the interval to the last completion date and formats it; for example 31 January
        /// plus one month gives the end of February, because AddMonths clamps to the month's last
        /// day.
        /// </summary>
        private string GetNextExamination(Interval interval, DateTime? lastDate, string dateFormat)
        {
            var nextDate = string.Empty;

            // With no interval or no last date there is nothing to add to, so an empty string is
            // returned.
            if (interval != null && lastDate != null)
            {
                // Weeks are added as 7 days each, so a Unit of 2 adds 14 days; a null Unit counts
                // as 0 and returns the last date itself, and any other interval type gives an
                // empty string.
                nextDate = interval.Type switch
                {
                    IntervalType.Day => lastDate.Value.AddDays(interval.Unit.GetValueOrDefault()).ToString(dateFormat),
                    IntervalType.Week => lastDate.Value.AddDays(interval.Unit.GetValueOrDefault() * 7).ToString(dateFormat),
                    IntervalType.Month => lastDate.Value.AddMonths(interval.Unit.GetValueOrDefault()).ToString(dateFormat),
                    IntervalType.Year => lastDate.Value.AddYears(interval.Unit.GetValueOrDefault()).ToString(dateFormat),
                    _ => string.Empty
                };
            }

            return nextDate;
        }

        /// <summary>
        /// Gathers the per-report settings used by ConvertToReportData into one tuple.
        /// </summary>
        private async Task<(string dateFormat, string dateTimeFormat, string sasToken, string headerLogo, string footerLogo, bool showReportPageNumber, bool showReportTotalPages)> GetReportStandardData(string tenantId, string reportTemplateId)
        {
            var userPreferences = await _userPreferencesDomainService.GetPreferences();
            // Both formats derive from the same user date preference, keeping dates and date-times
            // consistent.
            var dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference);
            var dateTimeFormat = SafetyReportUtils.GetDateTimeFormatPreference(userPreferences.DateFormatPreference);
            // One SAS token is generated per report and reused for all header, footer and
            // signature image URLs.
            var sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();

            var theme = await _themeDomainService.GetCurrent(tenantId);
            var tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);
            // An explicit template id selects that theme template; otherwise the theme's default
            // template is used, and when none is found both logo names come back null so the
            // report has no header or footer image.
            ReportTemplate reportTemplate = !string.IsNullOrEmpty(reportTemplateId) ? theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(reportTemplateId)) : theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate);

            return (dateFormat, dateTimeFormat, sasToken, reportTemplate?.ReportHeaderLogo.InternalName, reportTemplate?.ReportFooterLogo.InternalName, tenantPreferences.ShowReportPageNumber, tenantPreferences.ShowReportTotalPages);
        }
    }
}
