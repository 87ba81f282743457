/*
 * Resolves the proxy to use for a destination from a PAC file URL.
 */
using System;

namespace MivoRia.Agent.Foundation.Proxy
{
    public interface IPacProcessor
    {
        Uri GetProxy(Uri destination, Uri pacUrl);
    }
}
