/*
 * Contract for looking up a destination's FTP proxy, or whether one exists.
 */
using System;

namespace MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider
{
    public interface IFtpProxyProvider
    {
        bool IsProxyConfigured(Uri destination);
        Uri GetProxy(Uri destination);
    }
}
