/*
 * Groups the payload types for dashboard widgets. A widget result holds a flat series array, a
 * detailed array whose rows also carry location and owner ids, and a total count. Other classes
 * here are parameter objects and per-owner activity and participation figures.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.DashboardWidgets
{
	public class AccountActivity
	{		
		[JsonProperty("currentMonth")]
		public int CurrentMonth { get; set; }

		[JsonProperty("lastYearMonthlyAvg")]
		public decimal LastYearMonthlyAvg { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }
	}

	/// <summary>
	/// T is the type of the plotted value, such as int for counts or decimal for averages.
	/// </summary>
	public class DashboardWidgetData<T>
	{
		[JsonProperty("serieColor")]
		public string SerieColor { get; set; }

		[JsonProperty("series")]
		public string Series { get; set; }

		[JsonProperty("value")]
		public T Value { get; set; }
	}

	/// <summary>
	/// Adds location and owner ids so a data point can be tied back to where and whose it is.
	/// </summary>
	public class DashboardWidgetDataDetailed<T> : DashboardWidgetData<T>
	{
		[JsonProperty("locationId")]
		public string LocationId { get; set; }

		[JsonProperty("ownerId")]
		public string OwnerId { get; set; }
	}

	/// <summary>
	/// Both arrays can be sent together; TotalCount is a separate field and is not computed from
	/// either array.
	/// </summary>
	public class DashboardWidgetResult<T>
	{		
		[JsonProperty("dashboardWidgetData")]
		public DashboardWidgetData<T>[] DashboardWidgetData { get; set; }

		[JsonProperty("dashboardWidgetDataDetailed")]
		public DashboardWidgetDataDetailed<T>[] DashboardWidgetDataDetailed { get; set; }

		[JsonProperty("totalCount")]
		public int TotalCount { get; set; }
	}

	/// <summary>
	/// The two parameter classes are identical in shape, each carrying only a list of form template
	/// ids.
	/// </summary>
	public class FailedAssetsByAssetTemplateAndLocationParameters
	{
		[JsonProperty("formTemplateIds")]
		public string[] FormTemplateIds { get; set; }
	}

	public class FailedAssetsByAssetTemplateParameters
	{
		[JsonProperty("formTemplateIds")]
		public string[] FormTemplateIds { get; set; }
	}

	/// <summary>
	/// Unlike the other payload classes here, this one derives from ValueObject.
	/// </summary>
	public class VendorParticipation : ValueObject
	{
		[JsonProperty("assetCount")]
		public int AssetCount { get; set; }

		[JsonProperty("complianceEfficience")]
		public decimal ComplianceEfficience { get; set; }

		[JsonProperty("formCount")]
		public int FormCount { get; set; }

		[JsonProperty("owner")]
		public string Owner { get; set; }
	}
}
