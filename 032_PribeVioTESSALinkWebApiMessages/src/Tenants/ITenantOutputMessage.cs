using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Tenants;

namespace PribeVio.TESSALink.WebApi.Messages.Tenants
{
    /// <summary>
    /// Response shape of a tenant or customer. It reads as ITenant, so the domain factory can copy
    /// from it; its members all come from the tenant message.
    /// </summary>
    public interface ITenantOutputMessage : ITenantMessage, IOutputMessage, ITenant
    {
    }
}
