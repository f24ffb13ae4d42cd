/*
 * Pairs one widget's id with its computed data, which is typed as object so any JSON shape can be
 * stored.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Dashboards
{
	public class DashboardWidgetResult : ValueObject
	{
		private object _data;

		[JsonProperty("data")]
		public object Data
		{
			get { return _data; }
			set
			{
				SetProperty(ref _data, value, nameof(Data));
			}
		}


		private string _widgetId;

		[JsonProperty("widgetId")]
		public string WidgetId
		{
			get { return _widgetId; }
			set { SetProperty(ref _widgetId, value, nameof(WidgetId)); }
		}
		
	}
}
