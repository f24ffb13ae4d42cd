/*
 * Base class for a unit of work that looks repositories up by entity type in a dictionary that
 * subclasses fill. The generic getters all go through GetRegisteredRepository, which turns a
 * missing or null entry, or an entry of the wrong interface, into an IgniteException that names
 * the entity. Both repository shapes for T share the key typeof(T), so only one object can be
 * registered per entity, and it must implement whichever interface a caller asks for.
 */
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;

namespace PribeVio.Ignite
{
    /// <summary>
    /// Hands out the repositories registered for each entity type. Subclasses register them in
    /// Repositories, keyed by the entity type (never the projection type).
    /// </summary>
    public abstract class UnitOfWork : IUnitOfWork
    {
        protected UnitOfWork(IOptions<ApplicationOptions> applicationOptions)
        {
            // Construction fails when no options wrapper is supplied. Value is read once here and
            // kept.
            ApplicationOptions = (applicationOptions ?? throw new IgniteException(nameof(applicationOptions))).Value;
            Repositories = new ConcurrentDictionary<Type, object>();
        }

        public abstract IHttpRepository AuthenticationRepository { get; }

        protected ApplicationOptions ApplicationOptions { get; }

        /// <summary>
        /// Repository instances keyed by the entity type they store.
        /// </summary>
        protected ConcurrentDictionary<Type, object> Repositories { get; }

        public abstract void Complete();

        public IFileRepository<T> GetFileRepository<T>() where T : DomainEntityFile, IAggregateRoot
        {
            return GetRegisteredRepository<IFileRepository<T>>(typeof(T));
        }

        public IRepository<T> GetRepository<T>() where T : DomainEntity, IAggregateRoot
        {
            return GetRegisteredRepository<IRepository<T>>(typeof(T));
        }

        public IRepository<T, TProjection> GetRepository<T, TProjection>() where T : DomainEntity, IAggregateRoot
                                                                         where TProjection : DomainEntity, IAggregateRoot
        {
            // The lookup uses T alone, so the instance registered for T must also implement the
            // projection interface for this TProjection.
            return GetRegisteredRepository<IRepository<T, TProjection>>(typeof(T));
        }

        private TRepository GetRegisteredRepository<TRepository>(Type entityType) where TRepository : class
        {
            if (!Repositories.TryGetValue(entityType, out var repository) || repository == null)
            {
                throw new IgniteException($"No repository is registered for {entityType.Name}.");
            }

            // as returns null for a mismatched type instead of throwing, and the ?? turns that
            // null into the descriptive exception.
            return repository as TRepository
                ?? throw new IgniteException($"The repository registered for {entityType.Name} is not a {typeof(TRepository).Name}.");
        }
    }
}
