/*
 * Named circle of asset ids with two tenant association arrays, one of
 * EcoCircleTenantIdAssociation items and one of EcoCircleTenantAssociation items.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.EcoCircles
{
    public interface IEcoCircle : IAggregateRoot
    {
        string[] AssetIds { get; }
        string Name { get; }
        EcoCircleTenantIdAssociation[] TenantAssociations { get; }
        EcoCircleTenantAssociation[] TenantNameAssociations { get; }
    }
}
