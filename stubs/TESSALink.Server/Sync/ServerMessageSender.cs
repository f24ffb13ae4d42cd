// Part of the stand-in for the app's backend: the message pipe that carries tracked changes to the
// server's synchronization, run in-process instead of through a queue.
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Messaging;
using PribeVio.Ignite.Synchronization;

namespace TESSALink.Server.Sync
{
    /// <summary>
    /// Delivers the messages the synchronization unit of work sends: a Change goes onto its
    /// tenant's chain, a CustomChange (an entity that changed) goes to the custom synchronization,
    /// which fans it out to the tenants that see it.
    /// </summary>
    public class ServerMessageSender : IMessageSender
    {
        // A fan-out that writes entities again would send custom changes of its own; those are
        // not fanned out a second time.
        private static readonly AsyncLocal<bool> Delivering = new AsyncLocal<bool>();

        private readonly IServiceProvider _serviceProvider;

        public ServerMessageSender(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task Send<T>(T messageBody)
        {
            if (messageBody is Change change)
            {
                var synchronization = _serviceProvider.GetRequiredService<ISynchronizationDomainService>();
                await synchronization.AddChange(change.TenantId, change);
            }
        }

        public async Task SendCustom<T>(T messageBody)
        {
            if (!(messageBody is CustomChange customChange) || Delivering.Value)
            {
                return;
            }

            Delivering.Value = true;
            try
            {
                using IServiceScope scope = _serviceProvider.CreateScope();
                var custom = scope.ServiceProvider.GetRequiredService<ICustomSynchronizationDomainService>();
                if (customChange.MustRemove)
                {
                    await custom.ReportChangeOnMetadata(customChange.TenantId, customChange.EntityId, customChange.Entity);
                }
                else
                {
                    await custom.AddCustomChange(customChange.TenantId, customChange.EntityId, customChange.Entity);
                }
            }
            finally
            {
                Delivering.Value = false;
            }
        }
    }
}
