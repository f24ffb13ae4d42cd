/*
 * Builds the pass/fail summary for one dashboard widget. Generate loads the dashboard and finds
 * the widget in it. It returns null when CheckPermissions finds the current user lacks a required
 * scope, and only then reads the widget's JSON parameters. The form template ids from those
 * parameters and the dashboard's date, order, owner and location filters are combined into one
 * form search. The forms found are counted by Pass and Fail status into two chart series, and the
 * total counts the distinct asset numbers among those forms.
 */
namespace PribeVio.TESSALink.Domain.DashboardWidgets
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using PribeVio.Ignite;
    using PribeVio.Ignite.Search;
    using PribeVio.TESSALink.Model.DashboardWidgets;
    using PribeVio.TESSALink.Model.Dashboards;
    using PribeVio.TESSALink.Model.Forms;
    using PribeVio.TESSALink.Model.Locations;
    using Newtonsoft.Json.Linq;

    /// <summary>Defines the <see cref="FailedAssetsByAssetTemplateDomainService" />.</summary>
    public class FailedAssetsByAssetTemplateDomainService : DomainService, IFailedAssetsByAssetTemplateDomainService
    {
        /// <summary>Defines the _dashboardDomainService.</summary>
        private readonly IDashboardDomainService _dashboardDomainService;

        /// <summary>Defines the _formDomainService.</summary>
        private readonly IFormDomainService _formDomainService;

        /// <summary>Defines the _locationDomainService.</summary>
        private readonly ILocationDomainService _locationDomainService;

        /// <summary>Initializes a new instance of the <see cref="FailedAssetsByAssetTemplateDomainService" /> class.</summary>
        /// <param name="applicationContext">The applicationContext<see cref="IApplicationContext" />.</param>
        /// <param name="formDomainService">The formDomainService<see cref="IFormDomainService" />.</param>
        /// <param name="dashboardDomainService">The dashboardDomainService<see cref="IDashboardDomainService" />.</param>
        /// <param name="locationDomainService">The locationDomainService<see cref="ILocationDomainService" />.</param>
        public FailedAssetsByAssetTemplateDomainService(IApplicationContext applicationContext, IFormDomainService formDomainService, IDashboardDomainService dashboardDomainService, ILocationDomainService locationDomainService)
            : base(applicationContext)
        {
            // Each null dependency throws a TESSALinkException that names only the missing
            // parameter.
            _formDomainService = formDomainService ?? throw new TESSALinkException($"formDomainService");

            _dashboardDomainService = dashboardDomainService ?? throw new TESSALinkException($"dashboardDomainService");

            _locationDomainService = locationDomainService ?? throw new TESSALinkException($"locationDomainService");
        }

        /// <summary>The Generate.</summary>
        /// <param name="tenantId">The tenantId<see cref="string" />.</param>
        /// <param name="dashboardId">The dashboardId<see cref="string" />.</param>
        /// <param name="widgetId">The widgetId<see cref="string" />.</param>
        /// <param name="dashboardInputParameters">The dashboardInputParameters<see cref="DashboardInputParameters" />.</param>
        /// <returns>The <see cref="Task{DashboardWidgetResult{int}}" />.</returns>
        public async Task<DashboardWidgetResult<int>> Generate(string tenantId, string dashboardId, string widgetId, DashboardInputParameters dashboardInputParameters)
        {
            var dashboard = await _dashboardDomainService.GetById(tenantId, dashboardId);

            if (dashboard == null)
            {
                throw new TESSALinkNotFoundException($"Dashboard {dashboardId} for tenant id {tenantId} was not found.");
            }

            // The widget is matched by id among the dashboard's widgets; an unknown id throws
            // not-found.
            var widget = dashboard.Widgets.FirstOrDefault(x => x.Id == widgetId);

            if (widget == null)
            {
                throw new TESSALinkNotFoundException($"Widget {widgetId} for dashboard {dashboardId} was not found.");
            }

            // Permissions are checked before the parameters, so an unauthorized user gets null
            // even when the widget has no parameters.
            if (!CheckPermissions(widget))
            {
                return null;
            }

            if (widget.Parameters == null)
            {
                throw new TESSALinkNotFoundException($"Missing parameters on widget {widgetId}.");
            }

            // The stored parameters are expected to be a JObject; the cast fails for any other
            // runtime type.
            var widgetParameters = ((JObject)widget.Parameters).ToObject<FailedAssetsByAssetTemplateParameters>();

            var formSearchCriteriaBuilder = new SearchCriteriaExpressionBuilder<Form>();

            // A null or empty template list adds no template filter, so forms of every template
            // are searched.
            if (widgetParameters.FormTemplateIds != null && widgetParameters.FormTemplateIds.Any())
            {
                formSearchCriteriaBuilder.AddSearchCriteriaItem("formTemplateId", SearchCriteriaOperation.In, widgetParameters.FormTemplateIds);
            }

            if (dashboardInputParameters.StartCompletedDate.HasValue)
            {
                // The start bound is cut to midnight, so forms completed earlier on the start day
                // are still included.
                formSearchCriteriaBuilder.AddSearchCriteriaItem("completedDate", SearchCriteriaOperation.GreaterThanOrEqual, dashboardInputParameters.StartCompletedDate.Value.Date);
            }

            if (dashboardInputParameters.EndCompletedDate.HasValue)
            {
                // The end bound moves to midnight after the end day; an end of the 5th at 15:00
                // becomes midnight starting the 6th, so the whole 5th is covered.
                formSearchCriteriaBuilder.AddSearchCriteriaItem("completedDate", SearchCriteriaOperation.LessThanOrEqual, dashboardInputParameters.EndCompletedDate.Value.AddDays(1).Date);
            }

            if (!string.IsNullOrEmpty(dashboardInputParameters.OrderNumber))
            {
                // The order number is compared exactly or as a substring, depending on
                // IsOrderNumberExactMatch.
                formSearchCriteriaBuilder.AddSearchCriteriaItem("order", dashboardInputParameters.IsOrderNumberExactMatch ? SearchCriteriaOperation.Equal : SearchCriteriaOperation.Contains, dashboardInputParameters.OrderNumber);
            }

            if (!string.IsNullOrEmpty(dashboardInputParameters.OwnerId))
            {
                formSearchCriteriaBuilder.AddSearchCriteriaItem("asset.owner.id", SearchCriteriaOperation.Equal, dashboardInputParameters.OwnerId);
            }

            if (dashboardInputParameters.LocationIds != null && dashboardInputParameters.LocationIds.Any())
            {
                var locationsToFilter = dashboardInputParameters.LocationIds.ToList();

                // With IncludeSublocations set, the children of every selected location are added
                // to the selected ids.
                if (dashboardInputParameters.IncludeSublocations)
                {
                    var sublocations = await _locationDomainService.GetAllChildrenByMultipleIds(tenantId, dashboardInputParameters.LocationIds);

                    locationsToFilter.AddRange(sublocations.Select(n => n.Id));
                }

                // Distinct removes ids that appear both as a selection and as a child of another
                // selected location.
                formSearchCriteriaBuilder.AddSearchCriteriaItem("asset.location.id", SearchCriteriaOperation.In, locationsToFilter.Distinct().ToArray());
            }

            var forms = await _formDomainService.Search(tenantId, formSearchCriteriaBuilder.SearchCriteria, recursive: true, false);

            // Forms with any status other than Pass or Fail are counted in neither series, but
            // they still count toward TotalCount.
            var passedForms = forms.Where(x => x.Status == FormStatus.Pass).Count();
            var failedForms = forms.Where(x => x.Status == FormStatus.Fail).Count();

            var formsData = new[]
            {
                new DashboardWidgetData<int> {Series = "Passed Forms", Value = passedForms, SerieColor = "green"},
                new DashboardWidgetData<int> {Series = "Failed Forms", Value = failedForms, SerieColor = "red"},
            };

            // Returns resume widget.
            var failedAssetsByAssetTemplateWidget = new DashboardWidgetResult<int>()
            {
                DashboardWidgetData = formsData,
                TotalCount = forms.GroupBy(n => n.Asset?.Number).Count(),
            };

            return failedAssetsByAssetTemplateWidget;
        }

        /// <summary>The CheckPermissions.</summary>
        /// <param name="widget">The widget<see cref="DashboardWidget" />.</param>
        /// <returns>The <see cref="bool" />.</returns>
        private bool CheckPermissions(DashboardWidget widget)
        {
            // The widget's own Permission scope is required first.
            if (!CurrentUser.HasScope(widget.Permission))
            {
                return false;
            }

            // Every scope in DependsOn must also be held; an empty list adds no requirement.
            foreach (var item in widget.DependsOn)
            {
                if (!CurrentUser.HasScope(item))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
