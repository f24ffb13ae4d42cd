/*
 * Produces certification counts for a dashboard widget, either computed from forms or read back
 * from a stored dashboard result. The synchronous Generate buckets completed forms by calendar
 * quarter and counts distinct asset numbers. The async Generate asks the injected dashboard result
 * service for the dashboard's stored results and deserializes the entry for the requested widget.
 * When no entry is found, it reports the elapsed time through Instrumentation and returns an empty
 * result.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using PribeVio.Ignite;
using Newtonsoft.Json;

using PribeVio.TESSALink.Model.DashboardWidgets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Dashboards;

namespace PribeVio.TESSALink.Domain.DashboardWidgets
{
    public class CompletedCertificationsDomainService : DomainService, ICompletedCertificationsDomainService
    {
        private readonly IDashboardResultDomainService _dashboardResultDomainService;

        public CompletedCertificationsDomainService(IApplicationContext applicationContext, IDashboardResultDomainService dashboardResultDomainService)
            : base(applicationContext)
        {
            _dashboardResultDomainService = dashboardResultDomainService ?? throw new TESSALinkException("dashboardResultDomainService");
        }

        /// <summary>
        /// Groups forms by calendar quarter of CompletedDate and labels each group. Forms with no
        /// CompletedDate are skipped.
        /// </summary>
        public DashboardWidgetResult<int> Generate(IForm[] forms)
        {
            // The quarter key is (Month - 1) / 3 with integer division, so May gives 4 / 3 = 1 and
            // the label "Q2". The group matching the current UTC quarter and year is labelled
            // "Current Qtr" instead. Groups are sorted by year, then by quarter.
            DashboardWidgetData<int>[] data = forms
                .Where(o => o.CompletedDate.HasValue)
                .Select(o => new DateTime(o.CompletedDate.Value.Year, o.CompletedDate.Value.Month, 1))
                .GroupBy(o => new { Months = ((o.Month - 1) / 3), Years = o.Year })
                .OrderBy(n => n.Key.Years)
                .ThenBy(n => n.Key.Months)
                .Select(n => new DashboardWidgetData<int>
                {
                    Series = n.Key.Months != ((DateTime.UtcNow.Month - 1) / 3) || n.Key.Years != DateTime.UtcNow.Year ? $"Q{n.Key.Months + 1} {n.Key.Years}" : $"Current Qtr",
                    Value = n.Count(),
                    SerieColor = "#3276b1"
                })
                .ToArray();

            // TotalCount also includes forms without a CompletedDate. Forms whose Asset is null
            // fall into one group and count once.
            return new DashboardWidgetResult<int>
            {
                DashboardWidgetData = data,
                TotalCount = forms.GroupBy(n => n.Asset?.Number).Count()
            };
        }

        /// <summary>
        /// Returns the stored widget result when one exists for this dashboard and widget.
        /// Otherwise it records timing and returns an empty result.
        /// </summary>
        public async Task<DashboardWidgetResult<int>> Generate(string tenantId, string dashboardId, string widgetId)
        {
            // The start time is taken before the lookup, so the reported duration includes it.
            DateTime processStart = DateTime.UtcNow;

            IDashboardResult dashboardResult = await _dashboardResultDomainService.GetByDashboardId(tenantId, dashboardId);
            if (dashboardResult != null)
            {
                var data = dashboardResult.WidgetsResult.FirstOrDefault(n => n.WidgetId == widgetId);
                if (data != null)
                {
                    // Only the first widget result with a matching id is used. Its Data is turned
                    // back into text and parsed as the result type.
                    return JsonConvert.DeserializeObject<DashboardWidgetResult<int>>(data.Data.ToString());
                }
            }

            // The duration event is only tracked when no stored result was found.
            InstrumentApplyAttachments("DashboardCertBoard", tenantId, processStart);
            return new DashboardWidgetResult<int>();
        }

        private void InstrumentApplyAttachments(string eventName, string tenantId, DateTime processStart)
        {
            IDictionary<string, string> properties = new Dictionary<string, string>
            {
                { "Tenant Id", tenantId }
            };

            // The duration is rounded to two decimals, so 1.234 seconds is reported as 1.23.
            IDictionary<string, double> metrics = new Dictionary<string, double>
            {
                { $@"{eventName} - Duration In Seconds", Math.Round(DateTime.UtcNow.Subtract(processStart).TotalSeconds, 2) }
            };

            Instrumentation.TrackEvent(eventName, properties, metrics);
        }
    }
}
