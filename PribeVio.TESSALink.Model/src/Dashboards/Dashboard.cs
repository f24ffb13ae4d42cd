/*
 * Describes a tenant's dashboard layout as an array of widgets, plus a name, a permission and
 * display flags. The grid size is derived from the widgets rather than stored. The factories build
 * either an empty dashboard or one with widgets supplied by the caller.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace PribeVio.TESSALink.Model.Dashboards
{
	[NotSynchronizable]
	public class Dashboard : DomainEntity, IDashboard, IAggregateRoot
	{
		internal Dashboard() { }

		private bool _hideFilters;

		[JsonProperty("hideFilters")]
		public bool HideFilters
		{
			get { return _hideFilters; }
			set { SetProperty(ref _hideFilters, value, nameof(HideFilters)); }
		}



		/// <summary>
		/// IsCached defaults to false and is never set by the factories here.
		/// </summary>
		private bool _isCached;

		[JsonProperty("isCached")]
		public bool IsCached
		{
			get { return _isCached; }
			set
			{
				SetProperty(ref _isCached, value, nameof(IsCached));
			}
		}

		private string _name;

		[JsonProperty("name"), Required()]
		public string Name
		{
			get { return _name; }
			set { SetProperty(ref _name, value, nameof(Name)); }
		}



		private string _permission;

		[JsonProperty("permission")]
		public string Permission
		{
			get { return _permission; }
			set { SetProperty(ref _permission, value, nameof(Permission)); }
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
		/// Returns the largest Column among the widgets, hidden ones included. For columns 0, 2 and
		/// 1 the result is 2. A null or empty array gives 0, the same as a single widget in column
		/// 0.
		/// </summary>
		[JsonIgnore]
		public int TotalColumns
		{ 
			get
			{
				// Widgets can be null after the second factory or after deserialization, and Max
				// would throw on an empty sequence, so both cases are guarded.
				if (this.Widgets != null && this.Widgets.Any())
				{
					return this.Widgets.Max(x => x.Column);
				}

				return 0;
			}
		}

		/// <summary>
		/// Same calculation as TotalColumns, but over Row. For rows 3 and 1 the result is 3.
		/// </summary>
		[JsonIgnore]
		public int TotalRows
		{
			get
			{
				if (this.Widgets != null && this.Widgets.Any())
				{
					return this.Widgets.Max(x => x.Row);
				}

				return 0;
			}
		}

	
		private DashboardWidget[] _widgets;

		[JsonProperty("widgets"), Required()]
		public DashboardWidget[] Widgets
		{
			get { return _widgets; }
			set { SetProperty(ref _widgets, value, nameof(Widgets)); }
		}

		/// <summary>
		/// Starts with an empty widget array, so TotalColumns and TotalRows return 0 until widgets
		/// are added.
		/// </summary>
		public static Dashboard CreateNew(string tenantId, string name, string permission)
		{
			Dashboard dashboard = new Dashboard();			
			dashboard.Name = name;
			dashboard.TenantId = tenantId;
			dashboard.Permission = permission;
			dashboard.Widgets = new DashboardWidget[] { };
			return dashboard;
		}

		/// <summary>
		/// Widgets is stored as given, so a null array passes through even though the property is
		/// marked Required.
		/// </summary>
		public static Dashboard CreateNew(string tenantId, string name, string permission, DashboardWidget[] widgets)
		{
			return new Dashboard
			{				
				Name = name,
				TenantId = tenantId,
				Permission = permission,
				Widgets = widgets,
			};
		}		
	}
}
