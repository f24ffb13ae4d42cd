/*
 * Stores the computed widget output for one dashboard and tenant, along with the time it was
 * produced. Both factories and Update stamp LastUpdatedDate with the current UTC time, so the
 * value records the last write rather than a time from the caller.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.Dashboards
{
	[NotSynchronizable]
	public class DashboardResult : DomainEntity, IDashboardResult, IAggregateRoot
	{
		internal DashboardResult() { }

		private string _dashboardId;

		/// <summary>
		/// ReferencedDomainEntity links this id to Dashboard, and TenantId below is linked to
		/// Tenant the same way.
		/// </summary>
		[JsonProperty("dashboardId"), Required()]
		[ReferencedDomainEntity(typeof(Dashboard))]
		public string DashboardId
		{
			get { return _dashboardId; }
			set
			{
				SetProperty(ref _dashboardId, value, nameof(DashboardId));
			}
		}

		private DateTime _lastUpdatedDate;

		[JsonProperty("lastUpdatedDate")]
		public DateTime LastUpdatedDate
		{
			get { return _lastUpdatedDate; }
			set
			{
				SetProperty(ref _lastUpdatedDate, value, nameof(LastUpdatedDate));
			}
		}



		private string _tenantId;

		[JsonProperty("tenantId"), Required()]
		[ReferencedDomainEntity(typeof(Tenant))]
		public string TenantId
		{
			get { return _tenantId; }
			set { SetProperty(ref _tenantId, value, nameof(TenantId)); }
		}

		/// <summary>
		/// Each entry holds one widget's data, matched to that widget by WidgetId.
		/// </summary>
		private DashboardWidgetResult[] _widgetsResult;

		[JsonProperty("widgetsResult"), Required()]
		public DashboardWidgetResult[] WidgetsResult
		{
			get { return _widgetsResult; }
			set { SetProperty(ref _widgetsResult, value, nameof(WidgetsResult)); }
		}

		/// <summary>
		/// DashboardId and WidgetsResult come from the source object, but the tenant comes from the
		/// tenantId argument, so any tenant on the source is ignored.
		/// </summary>
		public static DashboardResult CreateNew(string tenantId, IDashboardResult dashboardResul)
		{
			return new DashboardResult
			{
				DashboardId = dashboardResul.DashboardId,
				TenantId = tenantId,
				WidgetsResult = dashboardResul.WidgetsResult,
				LastUpdatedDate = DateTime.UtcNow
			};
		}

		public static DashboardResult CreateNew(string tenantId, string dashboardId, DashboardWidgetResult[] widgetResults)
		{
			return new DashboardResult
			{
				DashboardId = dashboardId,
				TenantId = tenantId,
				WidgetsResult = widgetResults,
				LastUpdatedDate = DateTime.UtcNow
			};
		}

		/// <summary>
		/// Replaces the dashboard id and widget results and refreshes the timestamp. TenantId is
		/// left as it was, so an update cannot move a result to another tenant.
		/// </summary>
		public DashboardResult Update(IDashboardResult dashboardResult)
		{
			this.DashboardId = dashboardResult.DashboardId;			
			this.WidgetsResult = dashboardResult.WidgetsResult;
			this.LastUpdatedDate = DateTime.UtcNow;
			return this;
		}
	}
}
