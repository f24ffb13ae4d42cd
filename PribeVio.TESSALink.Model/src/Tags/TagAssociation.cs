using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Tags
{
    /// <summary>
    /// Links an asset or asset template to a global tag, recording the tenant that applied it.
    /// </summary>
    public class TagAssociation : ValueObject
    {
        private string _tagId;
        private string _tenantId;

        public TagAssociation()
        {
        }

        [JsonProperty("tagId")]
        [ReferencedDomainEntity(typeof(Tag))]
        public string TagId
        {
            get { return _tagId; }
            set { SetProperty(ref _tagId, value); }
        }

        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenants.Tenant))]
        public string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }
    }
}
