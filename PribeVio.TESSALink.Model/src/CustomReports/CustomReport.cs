/*
 * Stores a tenant's custom report definition: a code, a display name, free-form options, and the
 * permission a user needs. Each setter routes through SetProperty with the property name, so all
 * changes go through the base entity. The constructor is internal, so instances are built inside
 * this assembly or by deserialization.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.CustomReports
{
	[NotSynchronizable()]
	public class CustomReport : DomainEntity, ICustomReport, IAggregateRoot
	{
		/// <summary>
		/// Internal so that code outside the model assembly cannot construct a report directly.
		/// </summary>
		internal CustomReport () { }

		private string _code;

		[JsonProperty("code"), Required()]
		public string Code
		{
			get { return _code; }
			set { SetProperty(ref _code, value, nameof(Code)); }
		}



		private string _name;

		[JsonProperty("name"), Required()]
		public string Name
		{
			get { return _name; }
			set { SetProperty(ref _name, value, nameof(Name)); }
		}



		private object _options;

		/// <summary>
		/// Options is typed as object, so its shape is not checked here and any JSON value
		/// deserializes into it.
		/// </summary>
		[JsonProperty("options"), Required()]
		public object Options
		{
			get { return _options; }
			set { SetProperty(ref _options, value, nameof(Options)); }
		}



		private string _permission;

		[JsonProperty("permission"), Required()]
		public string Permission
		{
			get { return _permission; }
			set { SetProperty(ref _permission, value, nameof(Permission)); }
		}



		private string _tenantId;

		/// <summary>
		/// TenantId is the one property here without Required, so a report with no tenant passes
		/// these annotations; ReferencedDomainEntity links it to Tenant.
		/// </summary>
		[JsonProperty("tenantId")]
		[ReferencedDomainEntity(typeof(Tenant))]
		public string TenantId
		{
			get { return _tenantId; }
			set { SetProperty(ref _tenantId, value, nameof(TenantId)); }
		}
	}
}
