using Autofac;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;

namespace MivoRia.Agent.Services.CommEng.Internal.Temporary
{
    /// <summary>
    /// Startup class of the Kestrel web host: the request pipeline is the forwarder resolved from
    /// the service's container (which KestrelWebHost puts into the web host's services).
    /// </summary>
    internal class SimpleHttpsForwarderFactory
    {
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, ILifetimeScope scope)
            => scope.Resolve<ISimpleHttpsForwarder>().Configure(app, env);
    }
}
