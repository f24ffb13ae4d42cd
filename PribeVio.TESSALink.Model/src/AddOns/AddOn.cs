using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.AddOns
{
    /// <summary>
    /// Add-on entity; no id is generated in CreateNew, unlike AssetList and AssetCheckInOut.
    /// </summary>
    public class AddOn : DomainEntity, IAddOn
    {
        private string _name;
        private string _permission;

        /// <summary>
        /// Prevents a default instance of the <see cref="AddOn"/> class from being created.
        /// </summary>
        internal AddOn() { }

        #region Properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [JsonProperty("name")]
        public string Name
        {
            get { return this._name; }
            set { this.SetProperty(ref this._name, value); }
        }

        /// <summary>
        /// Gets or sets the permission.
        /// </summary>
        /// <value>
        /// The permission.
        /// </value>
        [JsonProperty("permission")]
        public string Permission
        {
            get { return this._permission; }
            set { this.SetProperty(ref this._permission, value); }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Creates the new add-on entity.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="permission">The permission.</param>
        /// <returns>
        /// The add-on entity.
        /// </returns>
        public static AddOn CreateNew(string name, string permission)
        {
            // Built with an object initialiser, so both setters raise change notification.
            return new AddOn()
            {
                Name = name,
                Permission = permission
            };
        }

        /// <summary>
        /// Creates a new add-on entity from another add-on entity.
        /// </summary>
        /// <param name="addOn">The add-on.</param>
        /// <returns>
        /// The add-on entity.
        /// </returns>
        public static AddOn CreateNew(IAddOn addOn)
        {
            // A null addOn throws NullReferenceException here.
            return AddOn.CreateNew(addOn.Name, addOn.Permission);
        }

        #endregion
    }
}
