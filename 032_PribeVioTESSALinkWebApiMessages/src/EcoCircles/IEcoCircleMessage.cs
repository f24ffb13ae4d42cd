using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.EcoCircles;

namespace PribeVio.TESSALink.WebApi.Messages.EcoCircles
{
    /// <summary>
    /// Fields of the eco circle message, shared by its input and output forms.
    /// </summary>
    public interface IEcoCircleMessage : IMessage
    {
        string[] AssetIds { get; set; }
        string Name { get; set; }
        EcoCircleTenantIdAssociation[] TenantAssociations { get; set; }
        EcoCircleTenantAssociation[] TenantNameAssociations { get; set; }
    }
}
