using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Tenants
{
    /// <summary>
    /// Fields of the tenant projection message, shared by its input and output forms.
    /// </summary>
    public interface ITenantProjectionMessage : IMessage
    {
    }
}
