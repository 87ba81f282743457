/*
 * Builds HttpProxyProvider instances, each with its own empty proxy table. Both fixed proxies are
 * of type Uri, so their order, https before http, must match the constructor's, or they swap
 * silently.
 */
using MivoRia.Agent.Foundation.Proxy;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider
{
    public class HttpProxyProviderFactory : IHttpProxyProviderFactory
    {
        public IHttpProxyProvider Create(
            Uri pacUrl, 
            Uri fixedProxyHttps, 
            Uri fixedProxyHttp,
            IReadOnlyList<string> bypassList, 
            IPacProcessor pacProcessor, 
            MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds regexTimeout, 
            ILog log, 
            CancellationToken cancellationToken)
        {
            return new HttpProxyProvider(pacUrl, fixedProxyHttps, fixedProxyHttp, bypassList, pacProcessor, regexTimeout, log, cancellationToken);
        }
    }
}
