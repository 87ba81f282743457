/*
 * Builds FtpProxyProvider instances, passing every argument through unchanged. Each call returns a
 * new provider with its own empty proxy table, so cached answers are never shared between
 * providers made here.
 */
using MivoRia.Agent.Foundation.Proxy;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider
{
    public class FtpProxyProviderFactory : IFtpProxyProviderFactory
    {
        public IFtpProxyProvider Create(
            Uri pacUrl,
            Uri fixedProxyFtp,
            IReadOnlyList<string> bypassList,
            IPacProcessor pacProcessor,
            MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds regexTimeout,
            ILog log,
            CancellationToken cancellationToken)
        {
            return new FtpProxyProvider(pacUrl, fixedProxyFtp, bypassList, pacProcessor, regexTimeout, log, cancellationToken);
        }
    }
}
