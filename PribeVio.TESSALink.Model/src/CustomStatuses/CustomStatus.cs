/*
 * Defines a named custom asset status that maps onto one built-in AssetStatusType. Factories build
 * it through the chained SetName and SetBasedOn methods, which return the same instance. Update
 * reuses that chain to copy another status's values onto this one.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.CustomStatuses
{
	[SynchronizationMetadata()]
	public class CustomStatus : DomainEntity, ICustomStatus, IAggregateRoot
	{
		internal CustomStatus() { }

		private AssetStatusType _basedOn;

		[JsonProperty("basedOn")]
		public AssetStatusType BasedOn
		{
			get { return this._basedOn; }
			set { this.SetProperty(ref this._basedOn, value, nameof(BasedOn)); }
		}



		private string _name;

		/// <summary>
		/// The name is required and limited to 100 characters by the data annotations.
		/// </summary>
		[JsonProperty("name"), Required(), StringLength(100)]
		public string Name
		{
			get { return this._name; }
			set { this.SetProperty(ref this._name, value, nameof(Name)); }
		}


		public static CustomStatus CreateNew(string name, AssetStatusType basedOn)
		{
			return new CustomStatus()
				.SetName(name)
				.SetBasedOn(basedOn);
		}


		/// <summary>
		/// Id is assigned after construction, so this overload keeps an existing identifier instead
		/// of leaving the default one.
		/// </summary>
		public static CustomStatus CreateNew(string id, string name, AssetStatusType basedOn)
		{
			CustomStatus customStatus = new CustomStatus()
				.SetName(name)
				.SetBasedOn(basedOn);
			customStatus.Id = id;
			return customStatus;
		}

		/// <summary>
		/// Copies only Name and BasedOn from the source, so the result does not keep the source's
		/// Id.
		/// </summary>
		public static CustomStatus CreateNew(ICustomStatus customStatus)
		{
			return CreateNew(customStatus.Name, customStatus.BasedOn);
		}

		public CustomStatus SetBasedOn(AssetStatusType basedOn)
		{
			this.BasedOn = basedOn;
			return this;
		}

		public CustomStatus SetName(string name)
		{
			this.Name = name;
			return this;
		}

		/// <summary>
		/// Overwrites Name and BasedOn but leaves Id untouched, so the entity keeps its identity.
		/// </summary>
		public CustomStatus Update(ICustomStatus customStatus)
		{
			return SetName(customStatus.Name)
				.SetBasedOn(customStatus.BasedOn);
		}

		/// <summary>
		/// Returns Name, which is null when no name has been set.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}
	}
}
