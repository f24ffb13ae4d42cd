/*
 * Carries one entity with its tenant and id as a change record typed "customChange". The optional
 * flag, false by default, marks the change as a removal.
 */
using System;


namespace PribeVio.Ignite.Synchronization
{
    public class CustomChange : DomainEntity, IAggregateRoot
    {
        public CustomChange(string tenantId, string entityId, object entity, bool mustRemove = false)
        {
            TenantId = tenantId;
            EntityId = entityId;
            Entity = entity;
            Type = "customChange";
            MustRemove = mustRemove;
        }

        public object Entity { get; set; }

        public string EntityId { get; set; }

        public bool MustRemove { get; set; }
    }
}
