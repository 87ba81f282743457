/*
 * Contract for building an FTP proxy provider from a PAC location, a fixed FTP proxy, bypass
 * patterns, a regex timeout, logging and cancellation. FtpProxyProviderFactory returns a new
 * provider per call.
 */
using MivoRia.Agent.Foundation.Proxy;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider
{
    public interface IFtpProxyProviderFactory
    {
        IFtpProxyProvider Create(
           Uri pacUrl,
           Uri fixedProxyFtp,
           IReadOnlyList<string> bypassList,
           IPacProcessor pacProcessor,
           MivoRia.Agent.Domain.ValueTypes.Time.Milliseconds regexTimeout,
           ILog log,
           CancellationToken cancellationToken);
    }
}
