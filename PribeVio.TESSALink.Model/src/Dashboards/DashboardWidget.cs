/*
 * Describes one widget on a dashboard: its grid position and size, minimum size, title, route,
 * service URL, permission, display flags, filter type, the ids it depends on, and free-form
 * parameters. Every property is set through SetProperty with its name. Dashboard reads Column and
 * Row to work out its grid size, so changing how they are counted changes TotalColumns and
 * TotalRows.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Dashboards
{
	public class DashboardWidget : ValueObject
	{
		private int _column;

		/// <summary>
		/// Column and Row are plain integers with no range check, so negative or gapped positions
		/// are stored as given.
		/// </summary>
		[JsonProperty("column")]
		public int Column
		{
			get { return _column; }
			set { SetProperty(ref _column, value, nameof(Column)); }
		}



		private string[] _dependsOn;

		/// <summary>
		/// A list of string ids; this class does not resolve them or check for cycles.
		/// </summary>
		[JsonProperty("dependsOn")]
		public string[] DependsOn
		{
			get { return _dependsOn; }
			set { SetProperty(ref _dependsOn, value, nameof(DependsOn)); }
		}

		private FilterType _filterType;

		[JsonProperty("filterType")]
		public FilterType FilterType
		{
			get { return _filterType; }
			set { SetProperty(ref _filterType, value, nameof(FilterType)); }
		}



		/// <summary>
		/// Height and Width are not compared with MinHeight and MinWidth in this class.
		/// </summary>
		private int _height;

		[JsonProperty("height")]
		public int Height
		{
			get { return _height; }
			set { SetProperty(ref _height, value, nameof(Height)); }
		}

		private bool _hidden;

		/// <summary>
		/// Hidden widgets still count when Dashboard computes TotalColumns and TotalRows.
		/// </summary>
		[JsonProperty("hidden")]
		public bool Hidden
		{
			get { return _hidden; }
			set { SetProperty(ref _hidden, value, nameof(Hidden)); }
		}



		private bool _hideFilters;

		[JsonProperty("hideFilters")]
		public bool HideFilters
		{
			get { return _hideFilters; }
			set { SetProperty(ref _hideFilters, value, nameof(HideFilters)); }
		}


		private string _id;

		[JsonProperty("id")]
		public string Id
		{
			get { return _id; }
			set { SetProperty(ref _id, value, nameof(Id)); }
		}


		private int _minHeight;

		[JsonProperty("minHeight")]
		public int MinHeight
		{
			get { return _minHeight; }
			set { SetProperty(ref _minHeight, value, nameof(MinHeight)); }
		}


		private int _minWidth;

		[JsonProperty("minWidth")]
		public int MinWidth
		{
			get { return _minWidth; }
			set { SetProperty(ref _minWidth, value, nameof(MinWidth)); }
		}



		/// <summary>
		/// Typed as object, so any JSON value deserializes here unchecked.
		/// </summary>
		private object _parameters;

		[JsonProperty("parameters")]
		public object Parameters
		{
			get { return _parameters; }
			set { SetProperty(ref _parameters, value, nameof(Parameters)); }
		}



		private string _permission;

		[JsonProperty("permission")]
		public string Permission
		{
			get { return _permission; }
			set { SetProperty(ref _permission, value, nameof(Permission)); }
		}

		

		private string _route;

		[JsonProperty("route")]
		public string Route
		{
			get { return _route; }
			set { SetProperty(ref _route, value, nameof(Route)); }
		}



		private int _row;

		[JsonProperty("row")]
		public int Row
		{
			get { return _row; }
			set { SetProperty(ref _row, value, nameof(Row)); }
		}

		

		/// <summary>
		/// Stored as an opaque string; nothing in this class calls or validates it.
		/// </summary>
		private string _serviceUrl;

		[JsonProperty("serviceUrl")]
		public string ServiceUrl
		{
			get { return _serviceUrl; }
			set
			{
				SetProperty(ref _serviceUrl, value, nameof(ServiceUrl));
			}
		}



		private bool _showTableData;

		[JsonProperty("showTableData")]
		public bool ShowTableData
		{
			get { return _showTableData; }
			set { SetProperty(ref _showTableData, value, nameof(ShowTableData)); }
		}



		private string _title;

		[JsonProperty("title")]
		public string Title
		{
			get { return _title; }
			set { SetProperty(ref _title, value, nameof(Title)); }
		}



		private int _width;

		[JsonProperty("width")]
		public int Width
		{
			get { return _width; }
			set { SetProperty(ref _width, value, nameof(Width)); }
		}
	}
}
