/*
 * Contract for looking up a destination's HTTP proxy, or whether one exists.
 */
using System;

namespace MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider
{
    public interface IHttpProxyProvider
    {
        bool IsProxyConfigured(Uri destination);
        Uri GetProxy(Uri destination);
    }
}
