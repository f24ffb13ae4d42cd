/*
 * Builds a per-tenant billing summary and renders it as an xlsx report. Generate calls
 * ConvertToReportDataSource, which handles each requested tenant ID in turn. For each one it
 * queries the tenant, user, license, asset, form and metric domain services and fills one
 * TenantBillingModelDetail row. The rows are then wrapped in a named data source and handed to the
 * inherited Report engine. Most date filters share one window: from the start of the input
 * StartDate's day up to, but not including, midnight after the EndDate's day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Metrics;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Licenses;
using PribeVio.TESSALink.Model.Reports.Administrative;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Users;

namespace PribeVio.TESSALink.Domain.Reports.Administrative.TenantBillingReport
{
    public sealed class TenantBillingReportDomainService : ReportDomainService<IAdministrativeReportInputParameter>, ITenantBillingReportDomainService
    {
        /// <summary>
        /// Name the row list is registered under in the ReportDataSource that Generate passes to
        /// Report.Generate.
        /// </summary>
        private const string dataSourceName = "TenantBillingReport";
        private readonly IAssetDomainService _assetDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly ILicenseDomainService _licenseDomainService;
        private readonly IMetricDomainService _metricDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly IUserDomainService _userDomainService;
        public TenantBillingReportDomainService(IApplicationContext applicationContext, IReport report,
                                                IMetricDomainService metricDomainService,
                                                ITenantDomainService tenantDomainService,
                                                ILicenseDomainService licenseDomainService, IUserDomainService userDomainService,
                                                IAssetDomainService assetDomainService, IFormDomainService formDomainService,
                                                PribeVio.Ignite.Domain.Files.IFileDomainService fileDomainService,
                                                ICurrentUser currentUser)
            : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Set here so Generate can pass it to Report.Generate; the base class does not receive
            // it through its constructor.
            TemplateFileName = "TenantBillingReport.docx";
            // Each injected service is required; a null argument throws TESSALinkException
            // carrying the parameter name.
            _metricDomainService = metricDomainService ?? throw new TESSALinkException(nameof(metricDomainService));
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException(nameof(tenantDomainService));
            _licenseDomainService = licenseDomainService ?? throw new TESSALinkException(nameof(licenseDomainService));
            _userDomainService = userDomainService ?? throw new TESSALinkException(nameof(userDomainService));
            _assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
        }
        public override async Task<byte[]> Generate(string tenantId, IAdministrativeReportInputParameter administrativeReportInputParameter)
        {
            // All domain queries run before rendering starts, so a failing lookup for any tenant
            // aborts the whole report.
            List<TenantBillingModelDetail> dataSource = await ConvertToReportDataSource(administrativeReportInputParameter);
            ReportDataSource reportDataSource = ReportDataSource.CreateNew(dataSourceName, administrativeReportInputParameter, dataSource);
            return await Report.Generate(tenantId, TemplateFileName, ReportOutputFormat.xlsx, new IReportDataSource[] { reportDataSource });
        }
        private async Task<List<TenantBillingModelDetail>> ConvertToReportDataSource(IAdministrativeReportInputParameter administrativeReportInputParameter)
        {
            List<TenantBillingModelDetail> result = new List<TenantBillingModelDetail>();
            // One row is produced per tenant ID, in input order; an empty list yields an empty
            // data source.
            IEnumerable<string> tenantIds = administrativeReportInputParameter.TenantIds;
            foreach (string tenantId in tenantIds)
            {
                TenantBillingModelDetail tenantBillingModelDetail = new TenantBillingModelDetail() { TenantID = tenantId };
                // Get Tenant Name
                ITenant tenant = await _tenantDomainService.GetById(tenantId);
                tenantBillingModelDetail.TenantName = tenant.CorporateContact.Name;
                IUser[] usersforTenant = await _userDomainService.GetAll(tenantId);
                tenantBillingModelDetail.TenantUsers = usersforTenant.Count();

                // Get clients and customers
                ITenant[] customers = await _tenantDomainService.GetCustomers(tenantId);
                // Each customer must be a concrete Tenant for the cast to succeed; otherwise
                // enumeration throws InvalidCastException.
                IEnumerable<string> customerTenantIds = customers.Select(n => ((Tenant)n).Id);
                foreach (string customerTenantId in customerTenantIds)
                {
                    IUser[] customerUsers = await _userDomainService.GetAll(customerTenantId);
                    IEnumerable<string> customerUsersIds = customerUsers.Select(n => ((User)n).Id);

                    ILicense[] customerLicenses = await _licenseDomainService.GetAll(customerTenantId);

                    tenantBillingModelDetail.ClientUsers = customerUsersIds.Count();
                    // A customer tenant counts as a Customer if at least one of its licenses is
                    // assigned to one of its own users, and as a Client otherwise. For example, a
                    // tenant with licenses but none held by its users adds 1 to Clients.
                    if (customerLicenses.Any(n => customerUsersIds.Contains(n.UserId)))
                    {
                        tenantBillingModelDetail.Customers += 1;
                    }
                    else
                    {
                        tenantBillingModelDetail.Clients += 1;
                    }
                }

                // Get License Information
                ILicense[] licenses = await _licenseDomainService.GetAll(tenantId);
                // A license counts as purchased when at least one history item lies wholly inside
                // the window. An item starting before the start day, or ending on or after
                // midnight following the end day, does not qualify.
                IEnumerable<ILicense> purchasedLics = licenses.Where(n => n.LicenseHistoryItems != null && n.LicenseHistoryItems.Count() > 0 &&
                                                                         n.LicenseHistoryItems.Any(x => x.StartDate >= administrativeReportInputParameter.StartDate.Date && x.EndDate < administrativeReportInputParameter.EndDate.Date.AddDays(1)));
                tenantBillingModelDetail.TotalAMLic = purchasedLics.Where(n => n.Permission == "add-on:asset-management").Count();
                tenantBillingModelDetail.TotalFlic = purchasedLics.Where(n => n.Permission == "add-on:safety").Count();
                tenantBillingModelDetail.TotalTBLic = purchasedLics.Where(n => n.Permission == "add-on:testbench").Count();
                // Counts distinct non-empty hardware IDs among purchased testbench licenses. For
                // example, three testbench licenses on two machines give 2 nodes, and licenses
                // with no HardwareId add nothing.
                tenantBillingModelDetail.TotalTBNodes = purchasedLics.Where(x => !string.IsNullOrEmpty(x.HardwareId) && x.Permission == "add-on:testbench").Select(x => x.HardwareId).Distinct().Count();

                // Get Asset Information
                IAsset[] assets = await _assetDomainService.Search(tenantId, x => (x.TenantId == tenantId || x.OwnerId == tenantId) &&  x.CreatedDate >= administrativeReportInputParameter.StartDate.Date && x.CreatedDate < administrativeReportInputParameter.EndDate.Date.AddDays(1), false, false, false);
                tenantBillingModelDetail.TotalAssetsCreated = assets.Count();

                // Get Form Information
                IForm[] forms = await _formDomainService.Search(tenantId, x => x.TenantId == tenantId && x.CompletedDate >= administrativeReportInputParameter.StartDate.Date && x.CompletedDate < administrativeReportInputParameter.EndDate.Date.AddDays(1), false);
                // The completed, failed and passed totals all come from the same set of forms,
                // filtered by CompletedDate rather than CreatedDate.
                tenantBillingModelDetail.TotalFormsCompleted = forms.Count(x => x.Status == FormStatus.Completed);
                tenantBillingModelDetail.TotalFormsFailed = forms.Count(x => x.Status == FormStatus.Fail);
                tenantBillingModelDetail.TotalFormsPassed = forms.Count(x => x.Status == FormStatus.Pass);

                //Get Forms in progress
                IForm[] inProgressForms = await _formDomainService.Search(tenantId, x => x.TenantId == tenantId && x.Status == FormStatus.InProgress
                                                                                    && x.CreatedDate >= administrativeReportInputParameter.StartDate.Date && x.CreatedDate < administrativeReportInputParameter.EndDate.Date.AddDays(1), false);
                tenantBillingModelDetail.TotalFormsInProgress = inProgressForms.Count();

                // Get Metrics Information
                IMetric[] metrics = await _metricDomainService.Search(tenantId, x => x.TenantId == tenantId && x.CreatedDate >= administrativeReportInputParameter.StartDate.Date && x.CreatedDate < administrativeReportInputParameter.EndDate.Date.AddDays(1));
                // With no metrics the usage fields keep their defaults; the guard also avoids
                // averaging an empty set.
                if(metrics!=null && metrics.Length>0)
                {
                    tenantBillingModelDetail.TotalTransactions = metrics.Count();
                    tenantBillingModelDetail.TotalRequestedBytes = metrics.Sum(x => x.RequestSizeInBytes);
                    tenantBillingModelDetail.TotalRespondedBytes = metrics.Sum(x => x.ResponseSizeInBytes);
                    tenantBillingModelDetail.AvgRequestedPerTransaction = metrics.Average(x => x.RequestSizeInBytes);
                    tenantBillingModelDetail.AvgRespondedPerTransaction = metrics.Average(x => x.ResponseSizeInBytes);
                    // Compute time per metric is EndDate minus StartDate in milliseconds. For
                    // example, metrics of 250 ms and 750 ms give a total of 1000 and an average of
                    // 500.
                    tenantBillingModelDetail.TotalComputeTime = metrics.Sum(x => (x.EndDate - x.StartDate).TotalMilliseconds);
                    tenantBillingModelDetail.AvgComputetimePerTransaction = metrics.Average(x => (x.EndDate - x.StartDate).TotalMilliseconds);
                    // Matches metrics whose FeatureName equals the full type name of
                    // AssetDomainService.
                    tenantBillingModelDetail.TotalUniqueAssetInteractions = metrics.Count(x => x.FeatureName == typeof(AssetDomainService).ToString());
                }
                // The row is added only after every query for this tenant has finished.
                result.Add(tenantBillingModelDetail);
            }
            return result;
        }
    }
}
