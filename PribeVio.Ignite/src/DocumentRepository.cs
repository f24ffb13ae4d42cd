/*
 * Provides id-prefixing helpers for document repositories. Two abstract bases, one over a single
 * entity type and one that also carries a projection type, pass options, memory cache and current
 * user straight to the matching Repository base. Each defines the same three helpers. Keys take
 * the form name::id, and a value already containing "::" anywhere is treated as prefixed and
 * returned as is.
 */
using System;


using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

namespace PribeVio.Ignite
{
    public abstract class DocumentRepository<TEntity> : Repository<TEntity>
                                where TEntity : DomainEntity, IAggregateRoot
    {
        public DocumentRepository(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, ICurrentUser currentUser)
            : base(applicationOptions, memoryCache, currentUser)
        {
        }

        /// <summary>
        /// Prefixes using DomainEntityType from the base repository.
        /// </summary>
        protected internal string GetDocumentId(string entityId)
        {
            return GetDocumentId(DomainEntityType, entityId);
        }

        /// <summary>
        /// For entityId "42", the result is the name GetDomainEntityName gives for documentType
        /// followed by "::42". A value such as "x::42" comes back unchanged. Null or empty ids
        /// throw IgniteException.
        /// </summary>
        protected internal string GetDocumentId(Type documentType, string entityId)
        {
            if (string.IsNullOrEmpty(entityId))
            {
                throw new IgniteException("entityId must have a value.");
            }

            if (!entityId.Contains("::"))
            {
                return GetDomainEntityName(documentType) + "::" + entityId;
            }

            return entityId;
        }

        /// <summary>
        /// "abc" becomes "tenant::abc". Any value already containing "::" is returned unchanged,
        /// even with a different prefix, and null or empty values throw IgniteException.
        /// </summary>
        protected internal string GetTenantId(string tenantId)
        {
            if (string.IsNullOrEmpty(tenantId))
            {
                throw new IgniteException("tenantId must have a value.");
            }

            if (!tenantId.Contains("::"))
            {
                return "tenant::" + tenantId;
            }

            return tenantId;
        }
    }

    /// <summary>
    /// Same helpers as the single-type repository, for repositories that also carry a projection
    /// type.
    /// </summary>
    public abstract class DocumentRepository<TEntity, TProjection> : Repository<TEntity, TProjection>
                                    where TEntity : DomainEntity, IAggregateRoot
                                    where TProjection : DomainEntity, IAggregateRoot
    {
        public DocumentRepository(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, ICurrentUser currentUser)
            : base(applicationOptions, memoryCache, currentUser)
        {
        }

        protected internal string GetDocumentId(string entityId)
        {
            return GetDocumentId(DomainEntityType, entityId);
        }

        protected internal string GetDocumentId(Type documentType, string entityId)
        {
            if (string.IsNullOrEmpty(entityId))
            {
                throw new IgniteException("entityId must have a value.");
            }

            if (!entityId.Contains("::"))
            {
                return GetDomainEntityName(documentType) + "::" + entityId;
            }

            return entityId;
        }

        protected internal string GetTenantId(string tenantId)
        {
            if (string.IsNullOrEmpty(tenantId))
            {
                throw new IgniteException("tenantId must have a value.");
            }

            if (!tenantId.Contains("::"))
            {
                return "tenant::" + tenantId;
            }

            return tenantId;
        }
    }
}
