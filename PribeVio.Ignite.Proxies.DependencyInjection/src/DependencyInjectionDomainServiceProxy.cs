using PribeVio.Ignite.Attributes;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Reflection;

namespace PribeVio.Ignite.Proxies.DependencyInjection
{
    /// <summary>
    /// Proxy implementation of <see cref="IDomainServiceProxy"/> to return proxy service class for the overridden service interface
    /// </summary>
    public class DependencyInjectionDomainServiceProxy : IDomainServiceProxy
    {
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Constructor method to initialize class object using dependency injection
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public DependencyInjectionDomainServiceProxy(IServiceProvider serviceProvider)
        {
            // Fails at construction so later lookups never meet a null provider.
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException("serviceProvider");
        }


        public TDomainServiceInterface GetServiceProxy<TDomainServiceInterface>(string serviceUri = null)
            where TDomainServiceInterface : IDomainService
        {
            // serviceUri is ignored here. GetService returns null when nothing is registered, and
            // the last registration when several are.
            return _serviceProvider.GetService<TDomainServiceInterface>();
        }

        public TDomainServiceInterface GetServiceProxy<TDomainServiceInterface>(bool useConnectedServices,
            string serviceUri = null) where TDomainServiceInterface : IDomainService
        {
            // Picks the first registered implementation whose class does or does not carry
            // ConnectedDomainServiceAttribute, in registration order. Returns default (null) when
            // none matches or none is registered.
            return _serviceProvider.GetServices<TDomainServiceInterface>().FirstOrDefault(n =>
                (useConnectedServices && n.GetType().GetCustomAttribute<ConnectedDomainServiceAttribute>() != null) ||
                (!useConnectedServices && n.GetType().GetCustomAttribute<ConnectedDomainServiceAttribute>() == null));

        }

        public TDomainServiceInterface GetServiceProxy<TDomainServiceInterface>(ApplicationMode applicationMode,
            string serviceUri = null) where TDomainServiceInterface : IDomainService
        {
            // Every mode other than Online selects the implementations without the attribute.
            return GetServiceProxy<TDomainServiceInterface>(applicationMode == ApplicationMode.Online ? true : false,
                serviceUri);
        }
    }
}
