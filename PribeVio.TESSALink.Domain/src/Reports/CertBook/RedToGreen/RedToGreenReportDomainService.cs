/*
 * Builds a PDF report of assets that need attention, grouped by owner and location. Generate
 * narrows assets in stages: BuildSearchExpression turns the input into a query for the asset
 * service, AdittionalFilters trims the returned projections in memory, and the form templates and
 * form types named by the remaining schedules are then loaded. ConvertToReportData turns each
 * asset into zero or more detail rows, using GetDueStatus, GetSuggestedAction and
 * GetSuggestedLink, and the finished model goes to the report generator with the Word template.
 * BuildSearchExpression rewrites the input's Status and DueStatus arrays, and every later step
 * reads the rewritten arrays, so the call order in Generate matters. The TimeZoneOffset field is
 * set in Generate and read when dates are formatted.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.CertMap;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Reports.Safety.PeriodicAssetsReport;
using PribeVio.TESSALink.Model.Reports.Safety.RedToGreen;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.UserPreferences;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CertBook.RedToGreen
{
    /// <summary>
    /// Represents a service domain for generating RedToGreen reports based on periodic assets data.
    /// </summary>
    public sealed class RedToGreenReportDomainService : ReportDomainService<IPeriodicAssetsReportInputParameters>, IRedToGreenReportDomainService
    {
        /// <summary>
        /// Used twice: as the name of the data source handed to the report engine, and as the
        /// ReportCode key for finding this report's tutorial link in the application options.
        /// </summary>
        private const string dataSourceName = "RedToGreenReport";
        private readonly TESSALinkApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly IFormTypeDomainService _formTypeDomainService;
        private readonly ILocationDomainService _locationDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;

        /// <summary>
        /// Minutes subtracted from UTC to get the user's local time. For example, an offset of 300
        /// turns 15:00 UTC into 10:00. Generate sets it on each call, before ConvertToReportData
        /// reads it.
        /// </summary>
        private int TimeZoneOffset;

        /// <summary>
        /// Initializes a new instance of the <see cref="RedToGreenReportDomainService"/> class.
        /// </summary>
        /// <param name="applicationContext">The application context representing the current execution context.</param>
        /// <param name="domainServiceProxy">The domain service proxy for communicating with other domain services.</param>
        /// <param name="applicationMode">The application mode indicating whether the application is in design mode or live mode.</param>
        /// <param name="applicationOptions">The application options for accessing configuration settings.</param>
        /// <param name="report">The report object representing the report being generated.</param>
        /// <param name="currentUser">The current user executing the report generation.</param>
        public RedToGreenReportDomainService(
            IApplicationContext applicationContext,
            IDomainServiceProxy domainServiceProxy,
            IApplicationMode applicationMode,
            IOptions<TESSALinkApplicationOptions> applicationOptions,
            IReport report,
            ICurrentUser currentUser,
            IFileDomainService fileDomainService) : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Report.Generate at the end of Generate renders this template file.
            TemplateFileName = "RedToGreenReport.docx";
            _applicationOptions = applicationOptions.Value;
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();
            _currentUser = currentUser;
            _formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>();
            // Only the form type proxy is resolved with the application mode; the other proxies
            // use the default resolution.
            _formTypeDomainService = domainServiceProxy.GetServiceProxy<IFormTypeDomainService>(applicationMode.Mode);
            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>();
            _tenantPreferencesDomainService = domainServiceProxy.GetServiceProxy<ITenantPreferencesDomainService>();
            _themeDomainService = domainServiceProxy.GetServiceProxy<IThemeDomainService>();
            _userPreferencesDomainService = domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>();
        }

        /// <summary>
        /// Generates a report based on the specified tenant ID and input parameters.
        /// </summary>
        /// <param name="tenantId">The ID of the tenant for which the report is generated.</param>
        /// <param name="inputParameter">The input parameters for generating the report.</param>
        /// <returns>The generated report as a byte array.</returns>
        public override async Task<byte[]> Generate(string tenantId, IPeriodicAssetsReportInputParameters inputParameter)
        {
            // This must be read before BuildSearchExpression runs, because that method strips
            // "Expired" from Status. After that, this flag is the only record that expired assets
            // were requested. The match is exact and case-sensitive.
            var hasExpiredAssetsFilter = inputParameter.Status != null && inputParameter.Status.Any(n => n.Equals("Expired"));

            // The input must be the concrete PeriodicAssetsReportInputParameters, or the as-cast
            // passes null. The same object is mutated here, so AdittionalFilters and
            // ConvertToReportData see the trimmed Status and DueStatus arrays.
            var searchRequestCriteria = await BuildSearchExpression(inputParameter as PeriodicAssetsReportInputParameters);
            // The order-number filter targets forms rather than assets, so it is built separately
            // and passed to Project next to the asset criteria.
            var formSearchCriteria = BuildFormSearchCriteria(inputParameter.OrderNumber, inputParameter.OrderNumberOperation);

            // Must be assigned before ConvertToReportData, which uses it for the report date and
            // schedule due dates.
            TimeZoneOffset = inputParameter.TimeZoneOffset;

            // The query results are narrowed again in memory next, because some filters (custom
            // statuses, due statuses, cert check status, due-date range) are only applied there.
            var assets = await _assetDomainService.Project(tenantId, searchRequestCriteria, formSearchCriteria);
            assets = AdittionalFilters(inputParameter, assets, hasExpiredAssetsFilter);
            string headerImage = await _themeDomainService.GetCurrentBase64ReportHeader(tenantId);
            string footerImage = await _themeDomainService.GetCurrentBase64ReportFooter(tenantId);
            // Collects each distinct template id across every asset schedule, keeping only ids
            // with the "formTemplate::" prefix. Two assets scheduled on the same template
            // contribute one id.
            var templateIds = assets.SelectMany(a => a.Schedules.Select(s => s.TemplateId)).Where(n => n.StartsWith("formTemplate::")).Distinct().ToArray();

            //SEARCH ALL THE FORM TEMPLATES FOR ASSETS ON THE CERTIFICATE BOOK
            var templates = await _formTemplateDomainService.GetByIds(Tenant.Any, templateIds);
            //GET FORM TYPE IDS TO GET FORM TYPE NAMES
            var formTypeIds = templates.Where(n => templateIds.Contains(((FormTemplate)n).Id)).Select(n => n.FormTypeId).Distinct().ToArray();
            //GET ALL FORM TYPES FROM CERTIFICATE BOOK SCHEDULE
            var formTypes = await _formTypeDomainService.GetByIds(Tenant.Any, formTypeIds);

            // The templates and form types loaded above are passed in so that each schedule row
            // can show its template name and the form type's recommended action.
            var reportData = await ConvertToReportData(tenantId, _currentUser.Name, assets, headerImage, footerImage, inputParameter, templates, formTypes);

            //The report data source must be named in pascal case due to a report library limitation which converts the first character of the data source name to lower case
            var reportDataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);
            // Always renders a PDF from the template file and the single named data source.
            return await Report.Generate(tenantId, TemplateFileName, ReportOutputFormat.pdf, reportDataSource);
        }


        /// <summary>
        /// Builds a search criteria for filtering form projections based on the specified order number and operation.
        /// </summary>
        /// <param name="orderNumber">The order number to be used as a filter criterion.</param>
        /// <param name="operation">The search criteria operation to be applied to the order number filter.</param>
        /// <returns>The search criteria for filtering form projections.</returns>
        private static SearchCriteria<FormProjection> BuildFormSearchCriteria(string orderNumber, SearchCriteriaOperation? operation)
        {
            // An empty criteria object is still returned when no order number applies, so Project
            // always gets a form criteria.
            var formSearchCriteria = SearchCriteria<FormProjection>.CreateNew();

            // Both the text and the operation are required. An order number without an operation,
            // or an operation without text, adds no filter.
            if (!string.IsNullOrEmpty(orderNumber) && operation != null)
            {
                formSearchCriteria.AddItem("order", operation.Value, orderNumber);
            }
            return formSearchCriteria;
        }

        /// <summary>
        /// Applies additional filters to the array of asset projections based on the provided input parameters and criteria.
        /// </summary>
        /// <param name="inputParameter">The input parameter containing filter conditions.</param>
        /// <param name="assets">The array of asset projections to which filters will be applied.</param>
        /// <param name="hasExpiredAssetsFilter">Flag indicating whether to include expired assets in the filtered results.</param>
        /// <returns>The array of asset projections after applying the filters.</returns>
        private IAssetProjection[] AdittionalFilters(IPeriodicAssetsReportInputParameters inputParameter, IAssetProjection[] assets, bool hasExpiredAssetsFilter)
        {
            // When "No schedule" is among the due statuses, assets with a null or empty schedule
            // list are kept alongside assets that have any schedule in one of the other statuses.
            // For example, ["No schedule", "Overdue"] keeps unscheduled assets plus assets with at
            // least one Overdue schedule. If "No schedule" was the only entry,
            // BuildSearchExpression already emptied the array and this block is skipped.
            if (inputParameter.DueStatus != null && inputParameter.DueStatus.Any())
            {
                var dueStatuses = inputParameter.DueStatus.Where(n => !n.Equals("No schedule")).ToList();
                if (inputParameter.DueStatus.Any(n => n.Equals("No schedule")))
                {
                    assets = assets.Where(n => n.Schedules == null || !n.Schedules.Any() || n.Schedules.Any(x => dueStatuses.Contains(x.DueStatus.ToString()))).ToArray();
                }
                else
                {
                    // Schedule due statuses are compared by their enum names against the requested
                    // strings.
                    assets = assets.Where(n => n.Schedules.Any(x => dueStatuses.Contains(x.DueStatus.ToString()))).ToArray();
                }
            }

            // Status reaches this point without "Expired" and "No Expiration Date". If those were
            // the only entries, it is empty and this whole block is skipped.
            if (inputParameter.Status != null && inputParameter.Status.Any())
            {
                if (!hasExpiredAssetsFilter)
                {
                    // Without the expired filter, assets whose expiry day is before today's UTC
                    // date are dropped. Expiry today is kept because only dates are compared.
                    assets = assets.Where(n => n.ExpiryDate == null || n.ExpiryDate.Value.Date >= DateTime.UtcNow.Date).ToArray();
                }

                // Splits the statuses into built-in enum names (exact case) and values that are
                // not enum names, which are treated as custom status ids.
                var statuses = inputParameter.Status.Where(n => Enum.IsDefined(typeof(AssetStatusType), n)).ToArray();
                var customStatuses = inputParameter.Status.Where(n => !Enum.IsDefined(typeof(AssetStatusType), n)).ToArray();
                if (statuses.Any())
                {
                    // When only built-in statuses are chosen, assets that carry a custom status
                    // are also excluded, even if their base status matches.
                    assets = assets.Where(c => statuses.Contains(c.CurrentStatus.ToString())).ToArray();
                    if (!customStatuses.Any())
                    {
                        assets = assets.Where(x => string.IsNullOrEmpty(x.CustomStatusId)).ToArray();
                    }
                }

                if (customStatuses.Any())
                {
                    // This runs after the built-in filter, so when both kinds are selected an
                    // asset must match a built-in status and a custom status id.
                    assets = assets.Where(c => customStatuses.Contains(c.CustomStatusId)).ToArray();
                }
            }

            if (inputParameter.CertCheckStatus != null && inputParameter.CertCheckStatus.Any())
            {
                assets = assets.Where(n => inputParameter.CertCheckStatus.Contains(n.CertCheckStatus)).ToArray();
            }

            // The due-date range applies to NextDueDate, and an open end defaults to the extreme
            // DateTime value. For example, a BeginDate alone keeps assets due on or after that
            // date. For the AssetStatus search type, the range was already applied to creationDate
            // in the query.
            if (inputParameter.BeginDate != null || inputParameter.EndDate != null)
            {
                if (inputParameter.CertMapSearchType == CertMapSearchType.DueStatus || inputParameter.CertMapSearchType == CertMapSearchType.DueStatus)
                {
                    assets = assets.Where(n => n.NextDueDate >= (inputParameter.BeginDate ?? DateTime.MinValue) && n.NextDueDate <= (inputParameter.EndDate ?? DateTime.MaxValue)).ToArray();
                }
            }

            return assets;
        }

        /// <summary>
        /// Builds a search expression based on the provided input parameters to filter asset projections.
        /// </summary>
        /// <param name="inputParameter">The input parameters containing filter conditions.</param>
        /// <returns>The search expression to filter asset projections.</returns>
        private async Task<SearchCriteria<AssetProjection>> BuildSearchExpression(PeriodicAssetsReportInputParameters inputParameter)
        {
            // Starts as an empty criteria; each block below adds items only when its input is
            // present.
            var searchCriteria = SearchCriteria<AssetProjection>.CreateNew();

            if (inputParameter.Status != null)
            {
                if (inputParameter.Status.Any(n => n.Equals("Expired")))
                {
                    // "Expired" becomes a query on expiry dates earlier than one day before now.
                    // It is then removed from Status so it is not parsed as an asset status later.
                    searchCriteria.AddItem("expiryDate", SearchCriteriaOperation.LessThan, DateTime.UtcNow.AddDays(-1));
                    inputParameter.Status = inputParameter.Status.Where(n => !n.Equals("Expired")).ToArray();
                }
            }

            if (inputParameter.Status != null)
            {
                if (inputParameter.Status.Any(n => n.Equals("No Expiration Date")))
                {
                    // "No Expiration Date" becomes a null check on expiryDate and is removed from
                    // Status for the same reason.
                    searchCriteria.AddItem("expiryDate", SearchCriteriaOperation.IsNull);
                    inputParameter.Status = inputParameter.Status.Where(n => !n.Equals("No Expiration Date")).ToArray();
                }
            }

            if (inputParameter.Status != null && inputParameter.Status.Any())
            {
                List<AssetStatusType> assetStatusTypes = new();

                foreach (var status in inputParameter.Status)
                {
                    // Parsing ignores case here. Values that do not parse (custom status ids) are
                    // skipped, so they are only filtered in memory by AdittionalFilters.
                    if (Enum.TryParse(typeof(AssetStatusType), status, true, out var assetStatusType))
                    {
                        assetStatusTypes.Add((AssetStatusType)assetStatusType);
                    }
                }

                // No currentStatus item is added when only custom statuses remain, so the query
                // does not exclude those assets.
                if (assetStatusTypes.Any())
                {
                    searchCriteria.AddItem("currentStatus", SearchCriteriaOperation.In, assetStatusTypes.ToArray());
                }
            }

            if (inputParameter.BeginDate != null || inputParameter.EndDate != null)
            {
                if (inputParameter.CertMapSearchType == CertMapSearchType.AssetStatus)
                {
                    // For the AssetStatus search type, the date range filters creation date.
                    // Either bound may be null and is passed as is.
                    searchCriteria.AddItem("creationDate", SearchCriteriaOperation.Between, inputParameter.BeginDate, inputParameter.EndDate);
                }
            }

            // Only a lone "No schedule" is handled in the query, as a match on an empty schedule
            // array. DueStatus is then emptied so neither the in-memory filter nor the row
            // building filters by due status again. Mixed selections are left to
            // AdittionalFilters.
            if (inputParameter.DueStatus != null && inputParameter.DueStatus.Length == 1)
            {
                if (inputParameter.DueStatus.Any(n => n.Equals("No schedule")))
                {
                    searchCriteria.AddItem("schedules", SearchCriteriaOperation.Equal, Array.Empty<AssetSchedule>());
                    inputParameter.DueStatus = Array.Empty<string>();
                }
            }

            if (inputParameter.IsCertMap)
            {
                // A cert map can only show assets with coordinates, so both must be present.
                searchCriteria.AddItem("latitude", SearchCriteriaOperation.IsNotNull);
                searchCriteria.AddItem("longitude", SearchCriteriaOperation.IsNotNull);
            }

            if (inputParameter.Tags != null && inputParameter.Tags.Length != 0)
            {
                searchCriteria.AddItem("tagIds", SearchCriteriaOperation.In, inputParameter.Tags.Select(n => n.TagId).ToArray());
            }

            if (inputParameter.Owners != null)
            {
                // The owner filter is added when at least one owner has an id, but the id list
                // passed is built from all owners.
                if (inputParameter.Owners.Where(n => n.Id != null).Any())
                {
                    searchCriteria.AddItem("ownerId", SearchCriteriaOperation.In, inputParameter.Owners.Select(n => n.Id).ToArray());

                    if (inputParameter.Location != null)
                    {
                        // Location narrowing only happens inside the owner branch. A missing
                        // IncludeSublocations flag behaves like false and matches the single
                        // location exactly.
                        if (inputParameter.IncludeSublocations != null)
                        {
                            if (inputParameter.IncludeSublocations.Value)
                            {
                                // Sublocations are expanded under the first owner's id only, and
                                // the returned children's ids form the In list.
                                var locations = await _locationDomainService.GetAllChildren(inputParameter.Owners.First().Id, inputParameter.Location.Id);
                                searchCriteria.AddItem("locationId", SearchCriteriaOperation.In, locations.Select(n => (n as Location).Id).ToArray());
                            }
                            else
                            {
                                searchCriteria.AddItem("locationId", SearchCriteriaOperation.Equal, inputParameter.Location.Id);
                            }
                        }
                        else
                        {
                            searchCriteria.AddItem("locationId", SearchCriteriaOperation.Equal, inputParameter.Location.Id);
                        }
                    }
                }
            }

            if (inputParameter.Locations != null)
            {
                if (inputParameter.Locations.Where(n => n.Id != null).Any())
                {
                    // This adds its own locationId criterion, independent of the owner-scoped
                    // location above.
                    searchCriteria.AddItem("locationId", SearchCriteriaOperation.In, inputParameter.Locations.Select(n => n.Id).ToArray());
                }
            }

            return searchCriteria;
        }

        /// <summary>
        /// Converts the provided array of asset projections and additional parameters into a report data model.
        /// </summary>
        /// <param name="tenantId">The ID of the tenant.</param>
        /// <param name="userName">The username of the user.</param>
        /// <param name="assets">The array of asset projections.</param>
        /// <param name="headerImage">The header image for the report.</param>
        /// <param name="footerImage">The footer image for the report.</param>
        /// <param name="inputParameter">The input parameter for generating the report.</param>
        /// <param name="templates">The templates used in the report.</param>
        /// <param name="formTypes">The form types used in the report.</param>
        /// <returns>The report data model.</returns>
        private async Task<RedToGreenModel> ConvertToReportData(
        string tenantId,
        string userName,
        IAssetProjection[] assets,
        string headerImage,
        string footerImage,
        IPeriodicAssetsReportInputParameters inputParameter,
        IFormTemplate[] templates,
        IFormType[] formTypes)
        {
            IUserPreferences userPreferences;
            // Without a UserId, the preferences come from the ambient user context. With one, they
            // are looked up for that tenant and user, and any failure falls back to a plain
            // M/d/yyyy date format so the report still renders.
            if (inputParameter.UserId == null)
            {
                userPreferences = await _userPreferencesDomainService.GetPreferences();
            }
            else
            {
                try
                {
                    userPreferences = await _userPreferencesDomainService.GetPreferences(tenantId, inputParameter.UserId);
                }
                catch
                {
                    userPreferences = new UserPreferences().SetDateFormat(new DateFormatPreference { GeneralDateFormat = "M/d/yyyy", KendoDateFormat = "M/d/yyyy" });
                }
            }

            // Both format strings come from the chosen preferences. dateFormat is used for
            // schedule due dates and dateTimeFormat for the report timestamp.
            var dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference);
            var dateTimeFormat = SafetyReportUtils.GetDateTimeFormatPreference(userPreferences.DateFormatPreference);
            var tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            // ReportDate is the current time shifted by TimeZoneOffset. The subscribe link is only
            // built when a schedule id is present, and the tutorial link is null when no report
            // option matches dataSourceName.
            var reportDataModel = new RedToGreenModel
            {
                HeaderImage = headerImage,
                FooterImage = footerImage,
                UserName = userName,
                ReportDate = DateTime.UtcNow.AddMinutes(-1 * TimeZoneOffset).ToString(dateTimeFormat),
                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages,
                SubscribeLink = !string.IsNullOrEmpty(inputParameter.ScheduleId) ? $"{_applicationOptions.WebAppBaseURL}#/cert-book/{inputParameter.ScheduleId}?subscribe=true" : null,
                TutorialLink = _applicationOptions.ReportOptions.FirstOrDefault(n => n.ReportCode == dataSourceName)?.TutorialLink,
            };

            var templateIds = new List<string>();

            // A specific form template takes precedence over a form type. A form type is resolved
            // to the ids of the already-loaded templates of that type.
            if (inputParameter.FormTemplate != null)
            {
                templateIds.Add(inputParameter.FormTemplate.Id);
            }
            else if (inputParameter.FormType != null)
            {
                templateIds = templates.Where(n => n.FormTypeId == inputParameter.FormType.Id).Cast<FormTemplate>().Select(n => n.Id).ToList();
            }

            // An empty templateIds list means no narrowing. Otherwise an asset is kept only if one
            // of its schedules uses one of the ids.
            assets = assets.Where(a => !templateIds.Any() || a.Schedules.Any(s => templateIds.Contains(s.TemplateId))).ToArray();

            var customerHeaderRowDataList = new List<RedToGreenCustomerHeader>();
            // Assets are sorted by owner name and then location name and grouped by that pair, and
            // each group lists its assets by Number in descending order. Each group becomes one
            // customer header in the report.
            foreach (var itemGroup in assets
                .OrderBy(x => x.Owner.Name)
                .ThenBy(x => x.Location.Name)
                       .GroupBy(x => new { Owner = x.Owner.Name, Location = x.Location.Name })
                       .Where(x => x.Any())
                       .Select(x => { return new { Owner = x.Key.Owner, Location = x.Key.Location, assets = x.OrderByDescending(a => a.Number) }; }))
            {
                var assetList = new List<RedToGreenDetail>();
                // The foreach casts each projection to the concrete AssetProjection, which
                // GetSuggestedLink requires.
                foreach (AssetProjection asset in itemGroup.assets)
                {
                    // This compares full timestamps, unlike the day-level check in
                    // AdittionalFilters. An asset expiring at 00:00 UTC today survives that filter
                    // but is marked expired here.
                    bool isExpired = asset.ExpiryDate != null && asset.ExpiryDate.Value < DateTime.UtcNow;

                    // Expired or non-active assets get exactly one row regardless of their
                    // schedules. Overdue is the fallback due status, and the last-cert link
                    // appears only when the asset's last form is not Completed.
                    if (isExpired || asset.CurrentStatus != AssetStatusType.Active)
                    {
                        var redToGreenDetail = new RedToGreenDetail
                        {
                            CurrentStatus = isExpired ? "Expired" : asset.ResolvedStatus.Name,
                            AssetNumber = asset.Number,
                            Tags = asset.Tags != null && asset.Tags.Length != 0 ? string.Join(", ", asset.Tags.Select(n => n.Name).ToArray()) : string.Empty,
                            Description = asset.Description,
                            ModelNumber = asset.ModelNumber,                            
                            LastCert = asset.LastCompletionStatus != null && asset.LastCompletionStatus != FormStatus.Completed ? $"{_applicationOptions.WebAppBaseURL}#/home/latest-cert/{asset.Id}" : null,
                            SerialNumber = asset.SerialNumber,
                            SuggestedTask = GetSuggestedAction(asset.CurrentStatus, isExpired),
                            SuggestedLink = GetSuggestedLink(asset),
                            AssetDetailsLink = $"{_applicationOptions.WebAppBaseURL}#/asset-management/assets/{asset.Id}/{asset.TenantId}",
                            DueStatus = GetDueStatus(isExpired, asset.CurrentStatus, DueStatus.Overdue)
                        };
                        assetList.Add(redToGreenDetail);
                    }
                    else if (asset.Schedules == null || !asset.Schedules.Any())
                    {
                        var redToGreenDetail = new RedToGreenDetail
                        {
                            CurrentStatus = asset.ResolvedStatus.Name,
                            AssetNumber = asset.Number,
                            Tags = asset.Tags != null && asset.Tags.Length != 0 ? string.Join(", ", asset.Tags.Select(n => n.Name).ToArray()) : string.Empty,
                            Description = asset.Description,
                            ModelNumber = asset.ModelNumber,
                            SerialNumber = asset.SerialNumber,
                            DueDate = string.Empty,
                            DueDateDateTime = null,
                            DueStatus = null,
                            FormTemplate = string.Empty,
                            LastCert = null,
                            SuggestedTask = null,
                            SuggestedLink = null,
                            AssetDetailsLink = $"{_applicationOptions.WebAppBaseURL}#/asset-management/assets/{asset.Id}/{asset.TenantId}"
                        };
                        assetList.Add(redToGreenDetail);
                    }
                    else
                    {
                        // Active, unexpired assets get one row per qualifying schedule. Without a
                        // due-status filter, only Due and Overdue schedules qualify, so an active
                        // asset whose schedules are all current produces no rows and is left out
                        // of the report.
                        var schedules = asset.Schedules.ToList();
                        if (inputParameter.DueStatus != null && inputParameter.DueStatus.Any())
                        {
                            schedules = asset.Schedules.Where(x => inputParameter.DueStatus.Contains(x.DueStatus.ToString())).ToList();
                        }
                        else
                        {
                            DueStatus[] dueStatuses = { DueStatus.Due, DueStatus.Overdue };
                            schedules = asset.Schedules.Where(x => dueStatuses.Contains(x.DueStatus)).ToList();
                        }

                        // Schedules need a complete frequency (type and unit) and must use one of
                        // the narrowed templates when such a narrowing exists.
                        foreach (var schedule in schedules.Where(n => n.Frequency != null && n.Frequency.Type != null && n.Frequency.Unit != null && (!templateIds.Any() || templateIds.Contains(n.TemplateId))))
                        {
                            // A schedule whose template was not loaded gets a null template. That
                            // leaves the FormTemplate column empty and the form type null.
                            var template = templates.SingleOrDefault(x => (x as FormTemplate).Id == schedule.TemplateId);
                            var formType = formTypes.SingleOrDefault(x => (x as FormType).Id == template?.FormTypeId);

                            // A due date with Utc or Local kind is shifted by TimeZoneOffset
                            // before formatting. An Unspecified due date is printed as stored.
                            // DueDateDateTime keeps the raw value.
                            var redToGreenDetail = new RedToGreenDetail
                            {
                                CurrentStatus = asset.ResolvedStatus.Name,
                                AssetNumber = asset.Number,
                                Tags = asset.Tags != null && asset.Tags.Length != 0 ? string.Join(", ", asset.Tags.Select(n => n.Name).ToArray()) : string.Empty,
                                Description = asset.Description,
                                ModelNumber = asset.ModelNumber,
                                SerialNumber = asset.SerialNumber,
                                DueDate = schedule.DueDate.Kind != DateTimeKind.Unspecified ? schedule.DueDate.AddMinutes(-1 * TimeZoneOffset).ToString(dateFormat) : schedule.DueDate.ToString(dateFormat),
                                DueDateDateTime = schedule.DueDate,
                                DueStatus = GetDueStatus(isExpired, asset.CurrentStatus, schedule.DueStatus),
                                FormTemplate = template != null ? template.Name : string.Empty,
                                LastCert = schedule.LastCompletionStatus != null && schedule.LastCompletionStatus != FormStatus.Completed ? $"{_applicationOptions.WebAppBaseURL}#/home/latest-cert/{asset.Id}?lastCertScheduleId={schedule.Id}" : null
                            };

                            // Only active, unexpired assets reach this branch, so
                            // GetSuggestedAction returns the form type's recommended action (null
                            // without a form type), and GetDueStatus returns the schedule's own
                            // status.
                            redToGreenDetail.SuggestedTask = GetSuggestedAction(asset.CurrentStatus, isExpired, formType?.RecommendedAction);
                            // With a template id and an active asset, this yields the link for
                            // filling in that schedule's form.
                            redToGreenDetail.SuggestedLink = GetSuggestedLink(asset, schedule.TemplateId, schedule.Id);
                            redToGreenDetail.AssetDetailsLink = $"{_applicationOptions.WebAppBaseURL}#/asset-management/assets/{asset.Id}/{asset.TenantId}";

                            assetList.Add(redToGreenDetail);
                        }
                    }
                }
                // Groups whose assets produced no rows are omitted. HasSerialNumber is set when
                // any row in the group has a serial number.
                if (assetList.Any())
                {
                    customerHeaderRowDataList.Add(new RedToGreenCustomerHeader()
                    {
                        AssetList = assetList.ToArray(),
                        Location = itemGroup.Location,
                        Owner = itemGroup.Owner,
                        HasSerialNumber = assetList.Any(n => !string.IsNullOrEmpty(n.SerialNumber))
                    });
                }
            }

            reportDataModel.CustomerHeaders = customerHeaderRowDataList.ToArray();

            return reportDataModel;
        }

        /// <summary>
        /// Expired, deactivated and scrapped assets always report Overdue, and out-of-service
        /// assets report Due. Other statuses keep the given value. For example, an active asset
        /// with a Due schedule stays Due, while a scrapped one becomes Overdue.
        /// </summary>
        private DueStatus GetDueStatus(bool isExpired, AssetStatusType currentStatus, DueStatus dueStatus)
        {
            if (isExpired || currentStatus == AssetStatusType.Deactivated || currentStatus == AssetStatusType.Scrapped)
            {
                return DueStatus.Overdue;
            }
            else if (currentStatus == AssetStatusType.OutOfService)
            {
                return DueStatus.Due;
            }

            return dueStatus;
        }

        /// <summary>
        /// The checks run in order, so expiry outranks status: an expired scrapped asset gets
        /// "Replace", not "Reorder". Any other non-expired status falls through to the recommended
        /// action, which is null when none is passed.
        /// </summary>
        private string GetSuggestedAction(AssetStatusType currentStatus, bool isExpired, string recommendedAction = null)
        {
            if (isExpired)
            {
                return "Replace";
            }
            else if (currentStatus == AssetStatusType.Scrapped)
            {
                return "Reorder";
            }
            else if (currentStatus == AssetStatusType.OutOfService)
            {
                return "Repair";
            }

            return recommendedAction;
        }

        /// <summary>
        /// Expiry is recomputed from the asset itself. Scrapped is checked first, so a scrapped
        /// asset gets the reorder link even when it is expired. Without a template id, any other
        /// asset gets null, which happens for deactivated unexpired assets.
        /// </summary>
        private string GetSuggestedLink(AssetProjection asset, string formTemplateId = null, string scheduleId = null)
        {
            var isExpired = asset.ExpiryDate != null && asset.ExpiryDate.Value < DateTime.UtcNow;

            if (asset.CurrentStatus == AssetStatusType.Scrapped)
            {
                return $"{_applicationOptions.WebAppBaseURL}#/asset-management/assets/{asset.Id}/{asset.TenantId}?reorder=true";
            }
            else if (isExpired || asset.CurrentStatus == AssetStatusType.OutOfService)
            {
                return $"{_applicationOptions.WebAppBaseURL}#/asset-management/assets/{asset.Id}/{asset.TenantId}";
            }
            else if (!string.IsNullOrEmpty(formTemplateId))
            {
                return $"{_applicationOptions.WebAppBaseURL}#/asset-management/forms/{formTemplateId}/{asset.Id}/{scheduleId}/{asset.TenantId}";
            }

            return null;
        }
    }
}
