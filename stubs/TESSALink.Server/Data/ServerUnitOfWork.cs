// Part of the stand-in for the app's backend: the unit of work of the server's domain services.
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Messaging;
using PribeVio.Ignite.Synchronization;
using File = PribeVio.Ignite.Domain.Files.File;

namespace TESSALink.Server.Data
{
    /// <summary>
    /// The synchronization unit of work over every server repository. Each repository is tied back
    /// to this unit of work, so that what the domain services write is versioned and put on the
    /// change chains (Repository.AddChange tracks changes only through its UnitOfWork).
    /// </summary>
    public class ServerUnitOfWork : SynchronizationUnitOfWork
    {
        public ServerUnitOfWork(IOptions<ApplicationOptions> applicationOptions, ILogger<SynchronizationUnitOfWork> logger, IRepositoryContext repositoryContext,
            IFileRepository<File> fileRepository, IRepository<ServerBranch> serverBranchRepository, IRepository<ClientBranch> clientBranchRepository,
            IRepository<Change> changeRepository, IServiceProvider serviceProvider, IMessageSender messageSender, IInstrumentation instrumentation)
            : base(applicationOptions, logger, repositoryContext, fileRepository, serverBranchRepository, clientBranchRepository, changeRepository, serviceProvider, messageSender, instrumentation)
        {
            foreach ((Type entity, Type projection) in ServerRepositories.Registered)
            {
                Type serviceType = entity == projection
                    ? typeof(IRepository<>).MakeGenericType(entity)
                    : typeof(IRepository<,>).MakeGenericType(entity, projection);
                object repository = serviceProvider.GetRequiredService(serviceType);
                Repositories[entity] = repository;
                repository.GetType().GetProperty(nameof(Repository.UnitOfWork))?.SetValue(repository, this);
            }
        }
    }
}
