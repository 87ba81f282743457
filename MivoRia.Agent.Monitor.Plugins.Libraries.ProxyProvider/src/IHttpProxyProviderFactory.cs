/*
 * Contract for building an HTTP proxy provider from a PAC location, fixed https and http proxies,
 * bypass patterns, a regex timeout, logging and cancellation. HttpProxyProviderFactory returns a
 * new provider per call.
 */
using MivoRia.Agent.Foundation.Proxy;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider
{
    public interface IHttpProxyProviderFactory
    {
        IHttpProxyProvider Create(
            Uri pacUrl,
            Uri fixedProxyHttps,
            Uri fixedProxyHttp,
            IReadOnlyList<string> bypassList,
            IPacProcessor pacProcessor,
            MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds regexTimeout,
            ILog log,
            CancellationToken cancellationToken);
    }
}
