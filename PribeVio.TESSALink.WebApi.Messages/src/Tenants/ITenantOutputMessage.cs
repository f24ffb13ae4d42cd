using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Tenants
{
    /// <summary>
    /// Response shape of a tenant or customer; its members all come from the tenant message.
    /// </summary>
    public interface ITenantOutputMessage : ITenantMessage, IOutputMessage
    {
    }
}
