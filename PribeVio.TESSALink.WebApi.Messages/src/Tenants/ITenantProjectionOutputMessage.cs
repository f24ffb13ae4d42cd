using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Tenants;

namespace PribeVio.TESSALink.WebApi.Messages.Tenants
{
    /// <summary>
    /// Response shape of a tenant or customer projection. It reads as ITenantProjection, so the
    /// domain factory can copy from it.
    /// </summary>
    public interface ITenantProjectionOutputMessage : ITenantProjectionMessage, IOutputMessage, ITenantProjection
    {
    }
}
