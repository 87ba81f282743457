/*
 * Builds a port client for a given URL.
 */
using System;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Interfaces
{
    internal interface IPortClientFactory
    {
        IPortClient Create(Uri url);
    }
}
