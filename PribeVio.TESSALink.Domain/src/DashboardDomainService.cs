/*
 * Builds and serves tenant dashboards. Dashboard lookups first check that the tenant is on the
 * caller's branch hierarchy. They then return dashboards the tenant owns, plus any dashboard for
 * which the tenant has a stored DashboardResult; dashboards with a null TenantId serve as
 * templates. Generating a dashboard loads the tenant's assets and forms once and passes them to a
 * widget service chosen by the ending of each widget's ServiceUrl. The outputs are wrapped into a
 * DashboardResult.
 */
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Sorting;
using PribeVio.TESSALink.Domain.DashboardWidgets;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Dashboards;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tenants;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// The Dashboard domain service.
    /// </summary>
    /// <seealso cref="PribeVio.Ignite.DomainService{PribeVio.TESSALink.Model.Dashboards.Dashboard}" />
    /// <seealso cref="PribeVio.TESSALink.Domain.IDashboardDomainService" />
    public class DashboardDomainService : DomainService<Dashboard>, IDashboardDomainService
    {
        /// <summary>
        /// Five of these services produce widget data. The asset and form services supply that
        /// data's inputs, and the tenant service does the access checks.
        /// </summary>
        private readonly IAccountActivityDomainService _accountActivityDomainService;
        private readonly IAssetDomainService _assetDomainService;
        private readonly IAssetDueStatusDomainService _assetDueStatusDomainService;
        private readonly ICompletedCertificationsDomainService _completedCertificationsDomainService;
        private readonly IEquipmentSafetyComplianceDomainService _equipmentSafetyComplianceDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly IVendorParticipationDomainService _vendorParticipationDomainService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardDomainService" /> class.
        /// </summary>
        /// <param name="applicationContext">The environment context.</param>
        /// <param name="accountActivityDomainService">The account activity domain service.</param>
        /// <param name="assetDomainService">The asset domain service.</param>
        /// <param name="assetDueStatusDomainService">The asset due status domain service.</param>
        /// <param name="completedCertificationsDomainService">The completed certifications domain service.</param>
        /// <param name="equipmentSafetyComplianceDomainService">The equipment safety compliance domain service.</param>
        /// <param name="formDomainService">The form domain service.</param>
        /// <param name="vendorParticipationDomainService">The vendor participation domain service.</param>
        /// <param name="tenantDomainService">The tenant domain service.</param>
        /// <exception cref="TESSALinkException">Thrown when a dependency is null.</exception>
        public DashboardDomainService(
            IApplicationContext applicationContext,
            IAccountActivityDomainService accountActivityDomainService,
            IAssetDomainService assetDomainService,
            IAssetDueStatusDomainService assetDueStatusDomainService,
            ICompletedCertificationsDomainService completedCertificationsDomainService,
            IEquipmentSafetyComplianceDomainService equipmentSafetyComplianceDomainService,
            IFormDomainService formDomainService,
            IVendorParticipationDomainService vendorParticipationDomainService,
            ITenantDomainService tenantDomainService
        )
            : base(applicationContext)
        {
            // A null dependency throws TESSALinkException with the parameter name as its message;
            // applicationContext is handed to the base class without a check here.
            _accountActivityDomainService = accountActivityDomainService ?? throw new TESSALinkException(nameof(accountActivityDomainService));
            _assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
            _assetDueStatusDomainService = assetDueStatusDomainService ?? throw new TESSALinkException(nameof(assetDueStatusDomainService));
            _completedCertificationsDomainService = completedCertificationsDomainService ?? throw new TESSALinkException(nameof(completedCertificationsDomainService));
            _equipmentSafetyComplianceDomainService = equipmentSafetyComplianceDomainService ?? throw new TESSALinkException(nameof(equipmentSafetyComplianceDomainService));
            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            _vendorParticipationDomainService = vendorParticipationDomainService ?? throw new TESSALinkException(nameof(vendorParticipationDomainService));
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException(nameof(tenantDomainService));
        }

        /// <summary>
        /// Generates the cert board dashboard.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="dashboard">The dashboard.</param>
        /// <returns>IDashboardResult.</returns>
        public async Task<IDashboardResult> GenerateCertBoardDashboard(string tenantId, Dashboard dashboard)
        {
            // This overload uses the given instance directly and does not go through GetById, so
            // it does not itself run the hierarchy and ownership checks done there; the result is
            // keyed by dashboard.Id.
            var results = await GenerateWidgetResults(tenantId, dashboard);
            return DashboardResult.CreateNew(tenantId, dashboard.Id, results);
        }

        /// <summary>
        /// Generates the cert board dashboard.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="dashboardId">The dashboard identifier.</param>
        /// <returns>IDashboardResult.</returns>
        public async Task<IDashboardResult> GenerateCertBoardDashboard(string tenantId, string dashboardId)
        {
            // GetById throws when the caller lacks access to the tenant or the dashboard is not
            // visible to it, so generation only starts for an accessible dashboard.
            var dashboard = await GetById(tenantId, dashboardId);
            var results = await GenerateWidgetResults(tenantId, dashboard);
            return DashboardResult.CreateNew(tenantId, dashboardId, results);
        }

        /// <summary>
        /// Get all dashboards for a tenant.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="onlyAllowed">Intended to be considered as only those dashboards the user has permission to see</param>
        /// <returns>All the dashboards.</returns>
        public async Task<IDashboard[]> Get(string tenantId, bool onlyAllowed)
        {
            // An empty or null tenant id yields null rather than an empty array, so callers must
            // handle null.
            if (string.IsNullOrEmpty(tenantId))
                return null;

            // The access check runs before any repository read, so a tenant off the caller's
            // hierarchy gets an exception, not an empty list.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // The returned tenant is not used here.
            await _tenantDomainService.GetById(tenantId);

            // Collects the distinct ids of dashboards that have a stored result for this tenant;
            // such dashboards may be templates or belong to another tenant, which is why FindByIds
            // below uses Tenant.Any.
            var dashboardIdsWithResult = (await UnitOfWork.GetRepository<DashboardResult>().Find(n => n.TenantId == tenantId, callerMethodName: nameof(Get)))
                .Select(n => n.DashboardId).Distinct().ToArray();

            var dashboardsWithResult = await Repository.FindByIds<Dashboard>(Tenant.Any, dashboardIdsWithResult, nameof(Get));

            var dashboards = (await Repository.Find(x => x.TenantId == tenantId, callerMethodName: nameof(Get))).ToList();
            // Merges the tenant's own dashboards with the result-linked ones, skipping ids already
            // present. For example, owned {A, B} and result-linked {B, C} give A, B, C.
            dashboards.AddRange(dashboardsWithResult.Where(x => !dashboards.Any(d => d.Id == x.Id)));

            // With onlyAllowed, a dashboard is kept only when its Permission equals one of the
            // current user's scopes exactly. Both branches sort by TenantId then Name ascending,
            // and the default string comparer puts null TenantIds, the templates, first.
            if (onlyAllowed)
            {
                // Only get Dashboards that the current User has permission to see.
                return dashboards
                    .Where(n => CurrentUser.Scopes.Any(x => x == n.Permission))
                    .OrderBy(n => n.TenantId)
                    .ThenBy(n => n.Name)
                    .ToArray();
            }

            return dashboards
                .OrderBy(n => n.TenantId)
                .ThenBy(n => n.Name)
                .ToArray();
        }

        /// <summary>
        /// Gets all the dashboard templates
        /// </summary>
        /// <returns>All the dashboard templates.</returns>
        public async Task<IDashboard[]> Get()
        {
            // Templates are the dashboards with a null TenantId. GetSortCriteria orders them by
            // Name descending, unlike the ascending Name order in Get(tenantId, onlyAllowed).
            return await Repository.Find(x => x.TenantId == null, GetSortCriteria(), callerMethodName: nameof(Get));
        }

        /// <summary>
        /// Get the dashboard by id.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="dashboardId">the dashboard identifier.</param>
        /// <returns>The dashboard for the tenant.</returns>
        public async Task<IDashboard> GetById(string tenantId, string dashboardId)
        {
            // Empty identifiers return null instead of throwing, while a dashboard that is missing
            // or not visible throws below.
            if (string.IsNullOrEmpty(tenantId) || string.IsNullOrEmpty(dashboardId))
                return null;

            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // The lookup ignores ownership; whether this tenant may see the dashboard is decided
            // by the check that follows.
            var dashboard = await Repository.FindById(Tenant.Any, dashboardId, nameof(GetById));

            // The dashboard is visible if it is a template, is owned by the tenant, or has a
            // stored result for this tenant, which is the same rule Get uses to build its list.
            // Short-circuiting means the result query only runs when the first two tests fail.
            if (dashboard != null
                && (dashboard.TenantId == null
                    || dashboard.TenantId == tenantId
                    || (await UnitOfWork.GetRepository<DashboardResult>()
                        .Find(n => n.TenantId == tenantId && n.DashboardId == dashboardId, callerMethodName: nameof(GetById))).Any()))
                return dashboard;

            // This covers both a nonexistent id and a dashboard that exists but is not visible to
            // this tenant.
            throw new TESSALinkNotFoundException($"Dashboard not found for tenant id {tenantId}");
        }

        /// <summary>
        /// Turns each widget into a DashboardWidgetResult keyed by the widget's Id, in the order of
        /// dashboard.Widgets.
        /// </summary>
        private async Task<DashboardWidgetResult[]> GenerateWidgetResults(string tenantId, IDashboard dashboard)
        {
            var result = new System.Collections.Generic.List<DashboardWidgetResult>();

            // Assets and forms are fetched once per dashboard and shared by every widget, so
            // adding widgets does not add data loads.
            var assets = await _assetDomainService.GetAssetsByStringQuery(tenantId, true);
            var forms = await _formDomainService.GetFormsByQueryString(tenantId, true);

            // The suffixes are tested in order and the first match wins; the test is
            // case-sensitive. A widget whose ServiceUrl matches none of the five suffixes gets no
            // entry, so the array can be shorter than Widgets. For example, a URL ending in
            // "assetDueStatus" is given only the assets.
            foreach (var widget in dashboard.Widgets)
            {
                if (widget.ServiceUrl.EndsWith("completedCertifications"))
                {
                    result.Add(new DashboardWidgetResult() { Data = _completedCertificationsDomainService.Generate(forms), WidgetId = widget.Id });
                }
                else if (widget.ServiceUrl.EndsWith("equipmentSafetyCompliance"))
                {
                    result.Add(new DashboardWidgetResult() { Data = _equipmentSafetyComplianceDomainService.Generate(assets), WidgetId = widget.Id });
                }
                else if (widget.ServiceUrl.EndsWith("vendorParticipation"))
                {
                    // Vendor participation is the only widget service that also receives the
                    // tenant id, alongside both assets and forms.
                    result.Add(new DashboardWidgetResult() { Data = _vendorParticipationDomainService.Generate(tenantId, assets, forms), WidgetId = widget.Id });
                }
                else if (widget.ServiceUrl.EndsWith("myAccountActivity"))
                {
                    result.Add(new DashboardWidgetResult() { Data = _accountActivityDomainService.Generate(assets, forms), WidgetId = widget.Id });
                }
                else if (widget.ServiceUrl.EndsWith("assetDueStatus"))
                {
                    result.Add(new DashboardWidgetResult() { Data = _assetDueStatusDomainService.Generate(assets), WidgetId = widget.Id });
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Builds the template ordering, TenantId ascending then Name descending, which the
        /// repository applies in Get().
        /// </summary>
        private ISortingCriteria<Dashboard> GetSortCriteria()
        {
            var sortingCriteria = SortingCriteria<Dashboard>.CreateNew();

            sortingCriteria.AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.TenantId);
            sortingCriteria.AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.Name);

            return sortingCriteria;
        }
    }
}
