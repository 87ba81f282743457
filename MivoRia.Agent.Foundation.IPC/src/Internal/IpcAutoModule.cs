using System;
using System.Reflection;
using Autofac;
using MivoRia.Agent.Foundation.Container;

namespace MivoRia.Agent.Foundation.IPC.Internal;

/// <summary>
/// Registers a per-service local-domain-socket control server endpoint.
/// </summary>
/// <remarks>
/// Passing an endpoint name registers that exact socket. The parameterless constructor registers the
/// calling service endpoint, so services can import the module without supplying their name.
/// </remarks>
internal class IpcAutoModule : AutoRegisterModule
{
    private readonly string? _endpointName;

    /// <summary>
    /// Initializes a new instance of the <see cref="IpcAutoModule"/> class that registers the entry assembly
    /// name as the local-domain-socket control service endpoint.
    /// </summary>
    public IpcAutoModule()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="IpcAutoModule"/> class.
    /// </summary>
    /// <param name="endpointName">The service endpoint name to register.</param>
    public IpcAutoModule(string endpointName)
    {
        _endpointName = endpointName;
    }

    /// <inheritdoc />
    protected override void Load(ContainerBuilder builder)
    {
        // The given name is used unchanged as the socket path.
        if (_endpointName != null)
        {
            builder.RegisterInstance(new LocalDomainSocketEndpoint(_endpointName));
        }
        else
        {
            // The name is resolved lazily when first requested. Entry assembly "Collector" gives
            // "/run/mivoria/collector-ctl.sock".
            builder.Register(_ => LocalDomainSocketEndpoint.ForService(GetServiceName()))
                .SingleInstance();
        }

        // A single instance means one listener, and one bound socket, per container.
        builder.RegisterType<LocalDomainSocketServer>()
            .As<ILocalDomainSocketServer>()
            .SingleInstance();
    }

    private static string GetServiceName()
    {
        // Assembly.GetEntryAssembly can return null, so this fails loudly rather than building a
        // path from nothing.
        return Assembly.GetEntryAssembly()?.GetName().Name?.ToLowerInvariant()
               ?? throw new InvalidOperationException("The entry assembly is required to name the IPC endpoint.");
    }
}
