using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.Roles
{
    /// <summary>
    /// A role of a tenant: a name unique within the tenant and the permissions (e.g.
    /// "create:asset") it grants.
    /// </summary>
    [SynchronizationMetadata]
    public class Role : DomainEntity, IRole, IAggregateRoot
    {
        private string _description;
        private string _name;
        private string[] _permissions;
        private string _tenantId;

        internal Role() : base()
        {
            Permissions = new string[0];
        }

        [JsonProperty("description")]
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        [Required]
        [JsonProperty("name")]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        [JsonProperty("permissions")]
        public string[] Permissions
        {
            get { return _permissions; }
            set { SetProperty(ref _permissions, value); }
        }

        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenant))]
        public new string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }

        /// <summary>
        /// Copies a role into the given tenant. The id is given by the repository on add.
        /// </summary>
        public static Role CreateNew(string tenantId, IRole role)
        {
            if (role == null)
            {
                throw new TESSALinkException(nameof(role));
            }

            return new Role() { TenantId = tenantId }.Update(role);
        }

        /// <summary>
        /// Takes name, description and permissions from the given role; null permissions become an
        /// empty list.
        /// </summary>
        public Role Update(IRole role)
        {
            if (role == null)
            {
                throw new TESSALinkException(nameof(role));
            }

            Description = role.Description;
            Name = role.Name;
            Permissions = role.Permissions ?? new string[0];
            return this;
        }
    }
}
