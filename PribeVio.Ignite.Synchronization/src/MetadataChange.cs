/*
 * Wraps an entity with its tenant and id as a change record typed "metadataChange", filling the
 * inherited TenantId and Type.
 */
using System;


namespace PribeVio.Ignite.Synchronization
{
    public class MetadataChange : DomainEntity, IAggregateRoot
    {
        public MetadataChange(string tenantId, string entityId, object entity)
        {
            TenantId = tenantId;
            EntityId = entityId;
            Entity = entity;
            Type = "metadataChange";
        }

        public object Entity { get; set; }

        public string EntityId { get; set; }
    }
}
