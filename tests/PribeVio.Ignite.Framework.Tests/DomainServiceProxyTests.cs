/*
 * Checks how the domain service proxy chooses among implementations registered for one interface.
 * A class marked ConnectedDomainService is expected when the connected or online flavour is asked
 * for, and an unmarked class when the local or offline flavour is asked for. CreateProxy builds a
 * real ServiceCollection, and each test asks the proxy for an interface by bool, by
 * ApplicationMode or with no argument.
 */
using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Proxies.DependencyInjection.Extensions;
using Xunit;

namespace PribeVio.Ignite.Framework.Tests
{
    public class DomainServiceProxyTests
    {
        public interface IWidgetDomainService : IDomainService
        {
        }

        [ConnectedDomainService]
        public class WidgetHttpDomainService : IWidgetDomainService
        {
        }

        public class WidgetDomainService : IWidgetDomainService
        {
        }

        public interface IMailDomainService : IDomainService
        {
        }

        [ConnectedDomainService]
        public class MailHttpDomainService : IMailDomainService
        {
        }

        /// <summary>
        /// Registered the way ApplicationInitializer does it: HTTP services first, local ones
        /// after, the proxy last.
        /// </summary>
        private static IDomainServiceProxy CreateProxy()
        {
            var services = new ServiceCollection();
            services.AddTransient<IWidgetDomainService, WidgetHttpDomainService>();
            services.AddTransient<IMailDomainService, MailHttpDomainService>();
            // The local widget service is registered after the HTTP one under the same interface,
            // yet the assertions expect the proxy to pick by the attribute rather than by
            // registration order.
            services.AddTransient<IWidgetDomainService, WidgetDomainService>();
            services.AddDependencyInjectionProxy();

            return services.BuildServiceProvider().GetRequiredService<IDomainServiceProxy>();
        }

        [Fact]
        public void Connected_flag_picks_the_http_service_and_otherwise_the_local_one()
        {
            IDomainServiceProxy proxy = CreateProxy();

            Assert.IsType<WidgetHttpDomainService>(proxy.GetServiceProxy<IWidgetDomainService>(true));
            Assert.IsType<WidgetDomainService>(proxy.GetServiceProxy<IWidgetDomainService>(false));
            // With no argument the widget lookup gives the local implementation, the same as
            // passing false.
            Assert.IsType<WidgetDomainService>(proxy.GetServiceProxy<IWidgetDomainService>());
            Assert.IsType<WidgetHttpDomainService>(proxy.GetServiceProxy<IWidgetDomainService>(ApplicationMode.Online));
            Assert.IsType<WidgetDomainService>(proxy.GetServiceProxy<IWidgetDomainService>(ApplicationMode.Offline));
        }

        [Fact]
        public void A_service_registered_only_over_http_has_no_local_proxy()
        {
            IDomainServiceProxy proxy = CreateProxy();

            // The mail interface has only an HTTP implementation, and the call with no argument
            // still returns it.
            Assert.IsType<MailHttpDomainService>(proxy.GetServiceProxy<IMailDomainService>());
            // Asking explicitly for the local flavour gives null instead of falling back to the
            // HTTP service.
            Assert.Null(proxy.GetServiceProxy<IMailDomainService>(false));
        }
    }
}
