/*
 * Carries the filters sent when a dashboard is run: a completed-date range, locations with an
 * optional sublocation switch, an order number, and an owner.
 */
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Dashboards
{
	public class DashboardInputParameters : IDashboardInputParameters
	{
		[JsonProperty("endCompletedDate")]
		public DateTime? EndCompletedDate { get; set; }

		[JsonProperty("includeSublocations")]
		public bool IncludeSublocations { get; set; }

		/// <summary>
		/// Controls whether OrderNumber is compared exactly; it is false by default.
		/// </summary>
		[JsonProperty("isOrderNumberExactMatch")]
		public bool IsOrderNumberExactMatch { get; set; }

		[JsonProperty("locationIds")]
		public string[] LocationIds { get; set; }

		[JsonProperty("orderNumber")]
		public string OrderNumber { get; set; }

		[JsonProperty("ownerId")]
		public string OwnerId { get; set; }

		/// <summary>
		/// Either end of the date range may be null, which leaves that side open.
		/// </summary>
		[JsonProperty("startCompletedDate")]
		public DateTime? StartCompletedDate { get; set; } 
	}
}
