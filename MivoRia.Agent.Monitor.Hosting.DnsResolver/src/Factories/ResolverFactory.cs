/*
 * Creates an IResolver for a DNS server endpoint by resolving it from the injected Autofac
 * lifetime scope, passing the endpoint as a typed constructor parameter.
 */
using System.Net;
using Autofac;
using MivoRia.Agent.Monitor.Hosting.DnsResolver.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.DnsResolver.Factories
{
    public class ResolverFactory : IResolverFactory
    {
        protected ILifetimeScope Container { get; }
        public ResolverFactory(ILifetimeScope globalScope)
        {
            Container = globalScope;
        }

        public IResolver Create(IPEndPoint dnsServer)
        {
            // IResolver is registered with no lifetime, so each call yields a new resolver.
            return Container.Resolve<IResolver>(new TypedParameter(typeof(IPEndPoint), dnsServer));
        }
    }
}
