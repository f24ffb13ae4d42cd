/*
 * Produces the account activity widget rows, either computing them live from asset and form arrays
 * or reading a previously stored copy. The live path hands both arrays to BuildAccountActivity,
 * which returns four fixed rows, each pairing a current-month count with last year's monthly
 * average. The stored path asks the dashboard result service for the dashboard's saved result,
 * picks the widget by id and deserializes its Data as JSON into the same row type, so the saved
 * data has to be in that shape.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.DashboardWidgets;
using PribeVio.TESSALink.Model.Dashboards;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.DashboardWidgets
{
    public class AccountActivityDomainService : DomainService, IAccountActivityDomainService
    {
        #region Fields

        private readonly IDashboardResultDomainService _dashboardResultDomainService;

        #endregion Fields

        #region Constructor

        public AccountActivityDomainService(
            IApplicationContext applicationContext,
            IDashboardResultDomainService dashboardResultDomainService)
            : base(applicationContext)
        {
            // A missing dependency fails at construction with TESSALinkException carrying the
            // parameter name, so the stored-data path can rely on the field being set.
            this._dashboardResultDomainService = dashboardResultDomainService ?? throw new TESSALinkException(nameof(dashboardResultDomainService));
        }

        #endregion Constructors

        #region Methods

        public AccountActivity[] Generate(IAsset[] assets, IForm[] forms)
        {
            // The rows are computed fresh on each call from the arrays passed in, and nothing is
            // kept in the service between calls.
            var accountActivityList = BuildAccountActivity(assets, forms);
            return accountActivityList.ToArray();
        }

        public async Task<AccountActivity[]> Generate(string tenantId, string dashboardId, string widgetId)
        {
            // get the widget
            IDashboardResult dashboardResult = await _dashboardResultDomainService.GetByDashboardId(tenantId, dashboardId);

            if (dashboardResult != null)
            {
                // Widgets are matched by exact WidgetId, and if several share an id only the first
                // in WidgetsResult is used.
                var widget = dashboardResult.WidgetsResult.FirstOrDefault(n => n.WidgetId == widgetId);
                if (widget != null)
                {
                    // Data is turned into text with ToString and parsed back, so it has to render
                    // as the JSON of an AccountActivity array.
                    var widgetData = JsonConvert.DeserializeObject<AccountActivity[]>(widget.Data.ToString());

                    return widgetData;
                }
            }

            // A missing dashboard result or widget gives an empty array rather than null, so
            // callers can enumerate the result without a check.
            return new AccountActivity[] { };
        }

        #endregion Methods

        #region Private Methods 

        /// <summary>
        /// Each row compares the count for the current UTC month with last year's total divided by
        /// 12, e.g. 30 assets created last year gives 2.5. CreationDate is read with .Value, so a
        /// null creation date throws InvalidOperationException; forms with no CompletedDate are skipped.
        /// </summary>
        private static List<AccountActivity> BuildAccountActivity(IAsset[] assets, IForm[] forms)
        {
            var accountActivity = new List<AccountActivity>
            {
                new AccountActivity
                {
                    // Windows compare year and month parts with DateTime.UtcNow. An asset counts
                    // as without certification only when no form's Asset.Id equals its Id, and
                    // forms with a null Asset drop out through the ?. lookup. A scrapped asset
                    // needs Scrapped as its current status and at least one Scrapped log entry
                    // dated in the window, and it still counts once if it has several such
                    // entries.
                    Type = "New Equipment",
                    CurrentMonth = assets.Where(n => n.CreationDate.Value.Year == DateTime.UtcNow.Year && n.CreationDate.Value.Month == DateTime.UtcNow.Month ).Count(),
                    LastYearMonthlyAvg = assets.Where(n => n.CreationDate.Value.Year == DateTime.UtcNow.Year - 1).Count() / 12m
                },
                new AccountActivity
                {
                    Type = "Certifications",
                    CurrentMonth = forms.Where(n => n.CompletedDate.HasValue && n.CompletedDate.Value.Year == DateTime.UtcNow.Year && n.CompletedDate.Value.Month == DateTime.UtcNow.Month).Count(),
                    LastYearMonthlyAvg = forms.Where(n => n.CompletedDate.HasValue && n.CompletedDate.Value.Year == DateTime.UtcNow.Year - 1).Count() / 12m
                },
                new AccountActivity
                {
                    Type = "Equipments without Certification",
                    CurrentMonth = assets.Where(n => n.CreationDate.Value.Year == DateTime.UtcNow.Year && n.CreationDate.Value.Month == DateTime.UtcNow.Month && !forms.Any(x => x.Asset?.Id == n.Id)).Count(),
                    LastYearMonthlyAvg = assets.Where(n => n.CreationDate.Value.Year == DateTime.UtcNow.Year - 1  && !forms.Any(x => x.Asset?.Id == n.Id)).Count() / 12m
                },
                new AccountActivity
                {
                    Type = "Scrapped Equipment",
                    CurrentMonth = assets.Where(n => n.CurrentStatus ==  AssetStatusType.Scrapped && n.StatusLog != null && n.StatusLog.Any(x=> x.Status == AssetStatusType.Scrapped && x.Date.HasValue && x.Date.Value.Year == DateTime.UtcNow.Year && x.Date.Value.Month == DateTime.UtcNow.Month)).Count(),
                    LastYearMonthlyAvg = assets.Where(n => n.CurrentStatus == AssetStatusType.Scrapped && n.StatusLog != null && n.StatusLog.Any(x => x.Status == AssetStatusType.Scrapped && x.Date.HasValue && x.Date.Value.Year == DateTime.UtcNow.Year - 1)).Count() / 12m
                }
            };

            return accountActivity;
        }

        #endregion
    }
}
