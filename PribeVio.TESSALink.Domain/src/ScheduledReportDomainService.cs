/*
 * Runs user-defined scheduled reports and delivers them by e-mail, and also stores, finds and
 * updates those report definitions for each tenant. ExecuteScheduledReports loads the requested
 * definitions and picks a generator service from each report's type string. It turns the stored
 * JSON filters into that generator's parameters and passes the produced bytes to SendReportEmail.
 * SendReportEmail sanitises the file name, builds a time-limited download URL, records an
 * exported-file entry, publishes the bytes to file storage and mails the link to the report's
 * targets. Names must be unique per tenant within the cert-book or scheduled group, compared
 * case-insensitively after trimming; CreateNew and Update both enforce this.
 */
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Export;
using PribeVio.TESSALink.Domain.Properties;
using PribeVio.TESSALink.Domain.Reports.Administrative.ActivityReport;
using PribeVio.TESSALink.Domain.Reports.CertCheckFlagReport;
using PribeVio.TESSALink.Domain.Reports.Safety.PeriodicAssetsReport;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Export;
using PribeVio.TESSALink.Model.Reports.Administrative;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Reports.Safety.PeriodicAssetsReport;
using PribeVio.TESSALink.Model.ScheduledReports;
using PribeVio.TESSALink.Model.Tenants;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// ScheduledReportService
    /// </summary>
    /// <seealso cref="DomainService{Model.ScheduledReports.ScheduledReport}" />
    /// <seealso cref="IScheduledReportDomainService" />
    public class ScheduledReportDomainService : DomainService<ScheduledReport>, IScheduledReportDomainService
    {
        /// <summary>
        /// Generator for "Activity Report"; like the other generator services it is resolved
        /// through the domain service proxy in the constructor.
        /// </summary>
        private readonly IActivityReportDomainService _activityReportDomainService;
        private readonly IApplicationContext _applicationContext;
        private readonly ICertCheckFlagReportDomainService _certCheckFlagReportDomainService;
        private readonly IEmailDomainService _emailDomainService;
        private readonly IExportedFileDomainService _exportedFileDomainService;
        private readonly IFileDomainService _fileDomainService;
        /// <summary>
        /// Receives one start and one stop message for each run, one message per report processed,
        /// and the exception for each report that fails.
        /// </summary>
        private readonly ILogger<ScheduledReportDomainService> _logger;
        private readonly IPeriodicAssetsReportDomainService _periodicAssetsReportDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly IUserDomainService _userDomainService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduledReportDomainService" /> class.
        /// </summary>
        /// <param name="applicationContext">The application context.</param>
        /// <param name="logger">logger</param>
        /// <param name="domainServiceProxy">The domain service proxy.</param>
        /// <param name="applicationMode">The application mode.</param>
        /// <exception cref="TESSALinkException">logger</exception>
        public ScheduledReportDomainService(IApplicationContext applicationContext, ILogger<ScheduledReportDomainService> logger, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext)
        {
            _applicationContext = applicationContext;
            // Some proxies are requested with a literal false and others with the current
            // application mode; the argument is passed through to GetServiceProxy as written.
            _certCheckFlagReportDomainService = domainServiceProxy.GetServiceProxy<ICertCheckFlagReportDomainService>(false);
            _emailDomainService = domainServiceProxy.GetServiceProxy<IEmailDomainService>(applicationMode.Mode);
            _exportedFileDomainService = domainServiceProxy.GetServiceProxy<IExportedFileDomainService>(applicationMode.Mode);
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(applicationMode.Mode);
            _periodicAssetsReportDomainService = domainServiceProxy.GetServiceProxy<IPeriodicAssetsReportDomainService>(false);
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
            _userDomainService = domainServiceProxy.GetServiceProxy<IUserDomainService>(false);
            _activityReportDomainService = domainServiceProxy.GetServiceProxy<IActivityReportDomainService>(applicationMode.Mode);

            // Only the logger is null-checked; a missing logger throws a TESSALinkException
            // carrying the parameter name.
            _logger = logger ?? throw new TESSALinkException(nameof(logger));
        }

        /// <summary>
        /// Creates the new asynchronous.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="scheduleReport">The schedule report.</param>
        /// <returns>Task&lt;IScheduledReport&gt;.</returns>
        /// <exception cref="TESSALinkException"></exception>
        public async Task<IScheduledReport> CreateNew(string tenantId, IScheduledReport scheduleReport)
        {
            // The owner is resolved from the signed-in user's tenant and authentication provider
            // id, not from the tenantId argument, so the new report is stamped with the caller's
            // own user id.
            var user = await _userDomainService.GetByAuthenticationProviderUserId(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);

            var newScheduledReport = ScheduledReport.CreateNew(tenantId, scheduleReport).SetUserId(user.Id);

            // Uniqueness ignores case and surrounding spaces and is scoped by IsCertBook, so "
            // Weekly " clashes with "weekly" in the same group but may exist once as a cert book
            // and once as a scheduled report.
            if (await Repository.Exists(tenantId, x => x.Name.ToLower().Trim() == scheduleReport.Name.ToLower().Trim() && x.IsCertBook == scheduleReport.IsCertBook))
            {
                throw new TESSALinkException($"{(scheduleReport.IsCertBook ? "CertBook" : "Scheduled" )} Report {scheduleReport.Name} already exists.");
            }

            // Nothing is written unless the duplicate check above passes.
            await Repository.Add(newScheduledReport);

            return newScheduledReport;
        }

        /// <summary>
        /// Executes the scheduled reports.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="scheduledReportIds">The scheduled report ids.</param>
        /// <returns>Task.</returns>
        public async Task ExecuteScheduledReports(string tenantId, string[] scheduledReportIds)
        {
            _logger.LogInformation("Scheduled Reports Manual Execution Started.");

            // The repository result is cast to the concrete array type because the loop below
            // needs ScheduledReport members such as SetLastRun.
            ScheduledReport[] scheduledReports = (ScheduledReport[])await GetByIds(tenantId, scheduledReportIds);

            if (scheduledReports.Any())
            {
                // Tenants are fetched once for all distinct tenant ids rather than once per
                // report.
                Tenant[] tenants = (Tenant[])await _tenantDomainService.GetByIds(scheduledReports.Select(n => n.TenantId).Distinct().ToArray());

                // Reports with no targets are skipped because there is no one to e-mail. Ordering
                // by TenantId groups the work per tenant.
                foreach (ScheduledReport scheduledReport in scheduledReports.Where(n => n.Targets != null && n.Targets.Any()).OrderBy(n => n.TenantId))
                {
                    string reportName = string.Empty;

                    // Each report has its own try/catch, so a failure in one report is logged and
                    // the loop moves on to the next.
                    try
                    {
                        // Falls back to an empty string when the report's tenant was not among the
                        // tenants returned.
                        string tenantContactName = tenants.FirstOrDefault(n => n.Id == scheduledReport.TenantId) != null
                            ? tenants.FirstOrDefault(n => n.Id == scheduledReport.TenantId).CorporateContact.Name
                            : string.Empty;

                        _logger.LogInformation("Scheduled Report " + scheduledReport.Name + " for tenant " + scheduledReport.TenantId + ".");

                        byte[] report = null;

                        // PDF is the default; each matching branch below sets the format it
                        // actually produces.
                        ReportOutputFormat reportOutputFormat = ReportOutputFormat.pdf;

                        // Report types are matched by exact, case-sensitive string comparison. The
                        // branches are independent if statements, not else-ifs.
                        if (scheduledReport.ReportType == "Periodic Assets Report")
                        {
                            // Filters holds the stored JSON object, which is deserialised directly
                            // into the generator's parameter type; a non-JObject value makes the
                            // cast throw into the catch below.
                            var parameters = ((Newtonsoft.Json.Linq.JObject)scheduledReport.Filters).ToObject<PeriodicAssetsReportInputParameters>();

                            // Scheduled runs of this report always include the date/time and
                            // parameter sections, and are tagged with the schedule name and the
                            // owning user.
                            parameters.ShowDateTime = true;
                            parameters.ShowParameters = true;
                            parameters.ScheduleName = scheduledReport.Name;
                            parameters.UserId = scheduledReport.UserId;

                            // The name follows Name_MMddyyyy.pdf using the UTC date, e.g. "Fleet
                            // Check" becomes "Fleet Check_" plus the date and ".pdf"; the space is
                            // replaced later by ParseFileName.
                            reportName = $"{scheduledReport.Name}_{DateTime.UtcNow:MMddyyyy}.{ReportOutputFormat.pdf}";

                            report = await _periodicAssetsReportDomainService.Generate(scheduledReport.TenantId, parameters);

                            reportOutputFormat = ReportOutputFormat.pdf;
                        }

                        if (scheduledReport.ReportType == "Cert Check Report")
                        {
                            var parameters = ((Newtonsoft.Json.Linq.JObject)scheduledReport.Filters).ToObject<CertCheckFlagReportInputParameters>();

                            parameters.ScheduleName = scheduledReport.Name;

                            // Same pattern as above but with an .xlsx extension, because this
                            // generator produces a spreadsheet.
                            reportName = $"{scheduledReport.Name}_{DateTime.UtcNow:MMddyyyy}.{ReportOutputFormat.xlsx}";

                            report = await _certCheckFlagReportDomainService.Generate(scheduledReport.TenantId, parameters);
                            reportOutputFormat = ReportOutputFormat.xlsx;
                        }

                        if (scheduledReport.ReportType == "Activity Report")
                        {
                            // The format is set first because the file name built below
                            // interpolates reportOutputFormat.
                            reportOutputFormat = ReportOutputFormat.xlsx;

                            var parameters = ((Newtonsoft.Json.Linq.JObject)scheduledReport.Filters).ToObject<AdministrativeReportInputParameters>();

                            parameters.ScheduleName = scheduledReport.Name;
                            parameters.OutputFormat = ReportOutputFormat.xlsx;
                            // The reference date is the moment of execution in UTC.
                            parameters.RefDate = DateTime.UtcNow;

                            // Unlike the other branches, all whitespace is stripped from the name
                            // here, so "Weekly Activity" becomes "WeeklyActivity_" plus the date
                            // and ".xlsx".
                            reportName = $"{Regex.Replace(scheduledReport.Name, @"\s+", "")}_{DateTime.UtcNow:MMddyyyy}.{reportOutputFormat}";

                            report = await _activityReportDomainService.Generate(scheduledReport.TenantId, parameters);
                        }

                        // The last-run time is set and saved only after the e-mail step returns
                        // without throwing.
                        await SendReportEmail(scheduledReport, reportName, report, reportOutputFormat);
                        scheduledReport.SetLastRun(DateTime.UtcNow);
                        await Update(scheduledReport.TenantId, scheduledReport.Id, scheduledReport);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, $"Scheduled Reports Background Service error for Scheduled Id {scheduledReport.Id}.");
                    }
                }
            }

            _logger.LogInformation("Scheduled Reports Manual Execution Stopped.");
        }

        /// <summary>
        /// Gets all asynchronous.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="certBook"></param>
        /// <returns>A Task&lt;Model.ScheduledReports.IScheduledReport[]&gt; representing the asynchronous operation.</returns>
        public async Task<IScheduledReport[]> GetAll(string tenantId, bool certBook = false)
        {
            // Returns only the cert-book reports or only the scheduled reports, never both, sorted
            // by trimmed lower-case name.
            return await Repository.Find(tenantId, x => x.IsCertBook == certBook, x => x.Name.ToLower().Trim());
        }

        /// <summary>
        /// Gets the by identifier asynchronous.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <returns>A Task&lt;Model.ScheduledReports.IScheduledReport&gt; representing the asynchronous operation.</returns>
        public async Task<IScheduledReport> GetById(string tenantId, string id)
        {
            return await Repository.FindById(tenantId, id);
        }

        /// <summary>
        /// Gets the by identifier asynchronous.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="ids">The ids.</param>
        /// <returns>A Task&lt;Model.ScheduledReports.IScheduledReport&gt; representing the asynchronous operation.</returns>
        public async Task<IScheduledReport[]> GetByIds(string tenantId, string[] ids)
        {
            return await Repository.FindByIds(tenantId, ids);
        }

        /// <summary>
        /// Removes the by identifier asynchronous.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="id">The identifier.</param>
        public async Task RemoveById(string tenantId, string id)
        {
            await Repository.Remove(tenantId, id);
        }

        /// <summary>
        /// Because of the complexity and combination of operators, this routine avoids passing expressions between the
        /// main tier and the domain tier, by using the search criteria for many of the expressions then building an
        /// expression locally.
        /// </summary>
        /// <example>
        /// The following shows an example search:
        ///
        /// var searchCriteria = new SearchCriteria
        /// {
        ///    StatementGroup = new SearchStatementGroup()
        ///    {
        ///        Statements = new[]
        ///        {
        ///            new SearchStatement{Property="prop1", Operation = ">", Value = 1 }
        ///        },
        ///        Conditional = "OR",
        ///        Operation = "Equals"
        ///    }
        /// };
        /// </example>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <param name="certBook"></param>
        /// <returns>System.Threading.Tasks.Task&lt;Model.ScheduledReports.IScheduledReport[]&gt;.</returns>
        public async Task<IScheduledReport[]> Search(string tenantId, ISearchCriteria<ScheduledReport> searchCriteria, bool certBook = false)
        {
            // This adds an AND clause on isCertBook to the caller's criteria object, so the passed
            // instance is changed and later uses of it keep the filter.
            searchCriteria.AddItem("isCertBook", SearchCriteriaOperation.Equal, certBook, null, SearchCriteriaCondition.And);

            // The expression is built inside the domain tier from the plain criteria data.
            var whereExpression = new SearchCriteriaExpressionBuilder<ScheduledReport>()
                .AddSearchCriteria(searchCriteria)
                .Build();

            // Paging comes from the criteria, and the results use the same name ordering as
            // GetAll.
            var scheduledReport = await Repository.Find(tenantId, whereExpression, x => x.Name.ToLower().Trim(), searchCriteria.PageSize, searchCriteria.PageNumber);

            return scheduledReport;
        }

        /// <summary>
        /// Sends the report email.
        /// </summary>
        /// <param name="scheduledReport">The scheduled report.</param>
        /// <param name="reportName">Name of the report.</param>
        /// <param name="report">The report.</param>
        public async Task SendReportEmail(ScheduledReport scheduledReport, string reportName, byte[] report, ReportOutputFormat reportOutputFormat)
        {
            // The sanitised name is used for the attachment, the exported-file record and the
            // published file, so all three refer to the same name.
            var blobFileName = ParseFileName(reportName);
            // The URL carries a read-only storage token, so the link works without further
            // authentication until the token expires.
            var fileURL = GetExportedFileURL(scheduledReport.TenantId, blobFileName);

            var attachment = new Attachment()
            {
                InternalName = blobFileName,
                Name = blobFileName,
                TenantId = scheduledReport.TenantId,
                ContentType = reportOutputFormat == ReportOutputFormat.pdf ? "application/pdf" : "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                DownloadUrl = fileURL
            };

            // The exported-file record is created before the file is published; if publishing or
            // sending fails afterwards, the record stays in place.
            await _exportedFileDomainService.CreateNew(scheduledReport.TenantId, ExportedFile.CreateNew(scheduledReport.TenantId, attachment, false));

            // The e-mail body comes from a resource template whose [FileURL] and [JobTitle]
            // placeholders are filled with the link and the report name.
            var body = Resources.ScheduledreportEmail.Replace("[FileURL]", fileURL).Replace("[JobTitle]", scheduledReport.Name);

            // Publish the file to the blob
            await _fileDomainService.PublishFile(scheduledReport.TenantId, blobFileName, report);

            // The report name doubles as the e-mail subject, and the report's Targets list is the
            // recipient list.
            await _emailDomainService.SendEmail(scheduledReport.TenantId, scheduledReport.Name, scheduledReport.Targets, body, true);

            // Setting the last run here means any caller, not only ExecuteScheduledReports,
            // records the delivery time.
            scheduledReport.SetLastRun(DateTime.UtcNow);

            // This saves through Update, which repeats the duplicate-name check before writing.
            await Update(scheduledReport.TenantId, scheduledReport.Id, scheduledReport);
        }

        /// <summary>
        /// Updates the asynchronous.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="scheduleReport">The schedule report.</param>
        /// <returns>A Task&lt;Model.ScheduledReports.ScheduledReport&gt; representing the asynchronous operation.</returns>
        public async Task<IScheduledReport> Update(string tenantId, string id, IScheduledReport scheduleReport)
        {
            // The record's own id is passed along with the name predicate, so the repository can
            // tell a real clash from the record being updated. Matching is case- and
            // trim-insensitive and scoped by IsCertBook, like CreateNew.
            if (await Repository.CheckForDuplicates(tenantId, id, x => x.Name.ToLower().Trim() == scheduleReport.Name.ToLower().Trim() && x.IsCertBook == scheduleReport.IsCertBook))
            {
                throw new TESSALinkException($"Scheduled Reports {scheduleReport.Name} already exists.");
            }

            // The stored entity is loaded and the incoming values are applied onto it through its
            // own Update method, and that merged result is what gets persisted and returned.
            var existingScheduledReport = await Repository.FindById(tenantId, id);

            existingScheduledReport = existingScheduledReport.Update(scheduleReport);

            await Repository.Update(tenantId, id, existingScheduledReport);

            return existingScheduledReport;
        }

        /// <summary>
        /// Gets the exported file URL.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="internalName">Name of the internal.</param>
        /// <returns>System.String.</returns>
        private string GetExportedFileURL(string tenantId, string internalName)
        {
            // The link stays readable for 12 hours; after that the token expires and
            // the e-mailed link stops working, even though the stored file remains.
            var storageKeyToken = UnitOfWork.GetFileRepository<File>().GenerateReadOnlySasToken(hoursToExpire: 12);

            // The tenant id is expected in the form prefix::schema and the part after the first
            // "::" is used, so "t::7" gives "7". An id without "::" makes the index throw.
            var schemaName = tenantId.Split(new[] { "::" }, StringSplitOptions.None)[1];

            // Short schema names are left-padded with zeros to three characters, so "7" becomes
            // "007" and "42" becomes "042"; longer names stay as they are.
            if (schemaName.Length < 3)
            {
                schemaName = schemaName.PadLeft(3, '0');
            }

            // The file name in the URL is upper-cased with the invariant culture, e.g.
            // "007/MY_REPORT.PDF".
            var path = $"{schemaName}/{internalName.ToUpperInvariant()}";

            // The result is base URL, then path, then token, joined with no separators added, so
            // the configured base URL and the token string must carry their own delimiters.
            return $"{_applicationContext.ApplicationOptions.Value.FileRepositoryBaseUrl}{path}{storageKeyToken}";
        }

        /// <summary>
        /// Replaces every character other than ASCII letters, digits, '.' and '_' with '_' one for
        /// one, so the length is unchanged: "Q1 Report!.pdf" becomes "Q1_Report_.pdf". Accented
        /// letters are also replaced, and an empty input gives an empty string.
        /// </summary>
        private string ParseFileName(string str)
        {
            var result = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') ||
                    (c >= 'A' && c <= 'Z') ||
                    (c >= 'a' && c <= 'z') ||
                    c == '.' || c == '_')
                {
                    result.Append(c);
                }
                else
                {
                    result.Append("_");
                }
            }
            return result.ToString();
        }
    }
}
