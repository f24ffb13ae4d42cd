/*
 * Collects synchronization changes for one unit of work and passes them on, either at once or
 * grouped per tenant when the GroupChanges option is set. TrackChanges either adds a Change to the
 * concurrent Changes bag or hands it straight to the synchronization domain service. Flush later
 * merges the stored changes per tenant and either sends them through the message sender in pieces
 * or stores them through the domain service. The domain service is resolved from the service
 * provider into a field shared by all methods, so Flush uses whatever an earlier tracking call
 * stored there. Dispose runs Flush with dispose set, which also saves the repository context.
 */
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Synchronization
{
    public class SynchronizationUnitOfWork : UnitOfWork, ISynchronizationUnitOfWork
    {
        private readonly ILogger<SynchronizationUnitOfWork> _logger;
        private readonly IRepositoryContext _repositoryContext;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Opened once in the constructor; GetOrCreateBranch, ReportChangeOnMetadata and the
        /// non-generic TrackChanges dispose it in their finally blocks, and the generic
        /// TrackChanges falls back to its provider.
        /// </summary>
        private readonly IServiceScope _serviceScope;
        private IInstrumentation _instrumentation;
        private IMessageSender _messageSender;
        private ISynchronizationDomainService _synchronizationDomainService;

        public SynchronizationUnitOfWork(IOptions<ApplicationOptions> applicationOptions, ILogger<SynchronizationUnitOfWork> logger, IRepositoryContext repositoryContext,
            IFileRepository<File> fileRepository, IRepository<ServerBranch> serverBranchRepository, IRepository<ClientBranch> clientBranchRepository,
            IRepository<Change> changeRepository, IServiceProvider serviceProvider, IMessageSender messageSender, IInstrumentation instrumentation)
            : base(applicationOptions)
        {
            // A ConcurrentBag lets concurrent TrackChanges calls add without locking; it only
            // fills while GroupChanges is on.
            Changes = new ConcurrentBag<Change>();
            // A null dependency throws IgniteException carrying the parameter name.
            _repositoryContext = repositoryContext ?? throw new IgniteException(nameof(repositoryContext));
            _serviceProvider = serviceProvider ?? throw new IgniteException(nameof(serviceProvider));
            _messageSender = messageSender ?? throw new IgniteException(nameof(messageSender));
            _instrumentation = instrumentation ?? throw new IgniteException(nameof(instrumentation));
            _logger = logger ?? throw new IgniteException(nameof(logger));

            // Registers the four repositories by entity type in the inherited Repositories map;
            // GetOrAdd keeps any entry already present for a type.
            Repositories.GetOrAdd(typeof(File), fileRepository);
            Repositories.GetOrAdd(typeof(ServerBranch), serverBranchRepository);
            Repositories.GetOrAdd(typeof(ClientBranch), clientBranchRepository);
            Repositories.GetOrAdd(typeof(Change), changeRepository);

            _serviceScope = _serviceProvider.CreateScope();
        }

        public override IHttpRepository AuthenticationRepository { get; }

        protected ConcurrentBag<Change> Changes { get; }

        /// <summary>
        /// Persists everything pending in the repository context; Flush calls this last when
        /// dispose is true.
        /// </summary>
        public override void Complete()
        {
            _repositoryContext.SaveChanges();
        }

        /// <summary>
        /// Blocks until Flush and Complete end, so exceptions from them reach the caller.
        /// </summary>
        public void Dispose()
        {
            // Passing true makes pending grouped changes go out before the context is saved.
            Flush(true).GetAwaiter().GetResult();
        }

        /// <summary>
        /// With GroupChanges off, only the dispose step runs, since TrackChanges then delivers
        /// every change immediately.
        /// </summary>
        public async Task Flush(bool dispose = false)
        {
            if (ApplicationOptions.GroupChanges)
            {
                if (Changes != null && !Changes.IsEmpty)
                {
                    // Example: stored changes from tenants A, A, B give [A, B], so two merged
                    // changes are built.
                    string[] tenants = Changes.Select(x => x.TenantId).Distinct().ToArray();
                    foreach (string tenant in tenants)
                    {
                        // The tenant's document revisions and file internal names from all its
                        // stored changes are concatenated into one new Change; changes whose lists
                        // are null or empty add nothing.
                        Change change =
                            Change.CreateNew(tenant, Changes.Where(x => x.TenantId == tenant && x.DocumentRevisions != null && x.DocumentRevisions.Any())
                                        .SelectMany(x => x.DocumentRevisions).ToList(),
                                Changes.Where(x => x.TenantId == tenant && x.FileInternalNames != null && x.FileInternalNames.Any())
                                        .SelectMany(x => x.FileInternalNames).ToList());

                        if (ApplicationOptions.UseMessagingService)
                        {
                            // Each piece returned by Split(100) is sent separately, so one failed
                            // send does not affect the others.
                            var changes = change.Split(100);
                            if (changes != null && changes.Any())
                            {
                                foreach (var currentChange in changes)
                                {
                                    try
                                    {
                                        await _messageSender.Send(currentChange);
                                    }
                                    catch (Exception exception)
                                    {
                                        // A failed send is logged and only that piece is stored
                                        // through the domain service; the loop then goes on, but
                                        // an exception from AddChange itself ends the flush.
                                        _logger.LogError(exception.ToString());
                                        await _synchronizationDomainService.AddChange(tenant, currentChange);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without messaging, the whole merged change is stored in one call.
                            await _synchronizationDomainService.AddChange(tenant, change);
                        }
                    }
                }

                if (dispose)
                {
                    // Instrumentation is flushed only when disposing with GroupChanges on.
                    _instrumentation.Flush();
                }

                // Clearing comes after the loop, so an exception thrown while sending or storing
                // leaves the bag filled and a later Flush would handle the same changes again.
                Changes.Clear();
            }

            if (dispose)
            {
                // Saving runs whether or not GroupChanges is on, always after the grouped changes
                // were handled.
                Complete();
            }
        }

        public async Task<IBranch> GetOrCreateBranch(string tenantId)
        {
            try
            {
                // Keeps a service stored by an earlier call; only a null field is resolved from
                // the root provider.
                if (_synchronizationDomainService == null)
                {
                    _synchronizationDomainService = (ISynchronizationDomainService)_serviceProvider.GetService(typeof(ISynchronizationDomainService));
                }

                // The branch type follows the generic interface the service implements, client
                // checked before server; a service implementing neither yields null.
                if (_synchronizationDomainService is ISynchronizationDomainService<ClientBranch> clientSynchronizationDomainService)
                {
                    return await clientSynchronizationDomainService.GetOrCreateBranch(tenantId, true);
                }
                else if (_synchronizationDomainService is ISynchronizationDomainService<ServerBranch> serverSynchronizationDomainService)
                {
                    return await serverSynchronizationDomainService.GetOrCreateBranch(tenantId, true);
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                // Runs on every exit, including the null return and exceptions.
                _serviceScope.Dispose();
            }
        }

        public async Task ReportChangeOnMetadata(string tenantId, string entityId, object domainEntityBeforeChange)
        {
            try
            {
                // Unlike GetOrCreateBranch, this always resolves the service again and overwrites
                // the shared field.
                _synchronizationDomainService = (ISynchronizationDomainService)_serviceProvider.GetService(typeof(ISynchronizationDomainService));
                // For a service that is not custom, the method only disposes the scope.
                if (_synchronizationDomainService is ICustomSynchronizationDomainService customSynchronizationDomainService)
                {
                    if (ApplicationOptions.UseMessagingService && ApplicationOptions.UseMessagingServiceForCustomMessages)
                    {
                        try
                        {
                            // The message carries the passed entity with MustRemove set to true.
                            await _messageSender.SendCustom(new CustomChange(tenantId, entityId, domainEntityBeforeChange, true));
                        }
                        catch (Exception)
                        {
                            // When sending throws, the report falls back to the domain service
                            // without logging the exception.
                            await customSynchronizationDomainService.ReportChangeOnMetadata(tenantId, entityId, domainEntityBeforeChange);
                        }
                    }
                    else
                    {
                        await customSynchronizationDomainService.ReportChangeOnMetadata(tenantId, entityId, domainEntityBeforeChange);
                    }
                }
            }
            finally
            {
                _serviceScope.Dispose();
            }
        }

        public async Task TrackChanges(Change change)
        {
            try
            {
                if (change != null)
                {
                    // With grouping on, each change is collected in Changes and sent by Flush.
                    _synchronizationDomainService = (ISynchronizationDomainService)_serviceProvider.GetService(typeof(ISynchronizationDomainService));
                    if (ApplicationOptions.GroupChanges)
                    {
                        Changes.Add(change);
                    }
                    else
                    {
                        // Ungrouped changes go to the domain service at once, under the change's
                        // own TenantId.
                        await _synchronizationDomainService.AddChange(change.TenantId, change);
                    }
                }
            }
            finally
            {
                _serviceScope.Dispose();
            }
        }

        /// <summary>
        /// Applies the same grouping rule as the other overload; tenantId and entityId only label
        /// the CustomChange, while AddChange uses change.TenantId, and this overload never disposes
        /// the scope.
        /// </summary>
        public async Task TrackChanges<T>(Change change, string tenantId, string entityId, T entity) where T : DomainEntity, IAggregateRoot
        {
            if (change != null)
            {
                if (_synchronizationDomainService == null)
                {
                    try
                    {
                        _synchronizationDomainService = (ISynchronizationDomainService)_serviceProvider.GetService(typeof(ISynchronizationDomainService));
                    }
                    catch (ObjectDisposedException)
                    {
                        // Once the root provider is disposed, the service comes from the scope
                        // instead; Single throws unless exactly one registration exists.
                        _synchronizationDomainService = _serviceScope.ServiceProvider.GetServices<ISynchronizationDomainService>().Single();
                    }
                }

                if (ApplicationOptions.GroupChanges)
                {
                    Changes.Add(change);
                }
                else
                {
                    await _synchronizationDomainService.AddChange(change.TenantId, change);
                }

                if (_synchronizationDomainService is ICustomSynchronizationDomainService)
                {
                    // Sent with MustRemove false; an exception here is not caught and reaches the
                    // caller after the change was already queued or stored.
                    await _messageSender.SendCustom(new CustomChange(tenantId, entityId, entity));
                }
            }
        }
    }
}
