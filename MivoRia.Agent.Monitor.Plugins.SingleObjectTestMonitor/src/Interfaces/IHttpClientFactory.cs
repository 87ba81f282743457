/*
 * Creates an IHttpClient for a URL from the session policy, monitor context, step results, proxy
 * provider and a cancellation token.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    internal interface IHttpClientFactory
    {
        IHttpClient Create(Uri url, ISnoMonitorTestSessionPolicy policy, IMonitorContext context, IStepResults stepResults, IHttpProxyProvider httpProxyProvider, CancellationToken cancellationToken);
    }
}
