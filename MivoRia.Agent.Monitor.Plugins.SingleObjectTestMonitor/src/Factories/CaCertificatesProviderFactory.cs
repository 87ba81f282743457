/*
 * Picks the CA certificate provider for the operating system the process is running on. Windows
 * gets the Windows implementation and Linux gets the Linux one, each built with the same logger
 * services. Any other platform throws PlatformNotSupportedException.
 */
using System;
using System.Runtime.InteropServices;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Linux;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Windows;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;

internal class CaCertificatesProviderFactory
{
    public static ICaCertificatesProvider Create(ILoggerServices loggerServices)
    {
        if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) 
        {
            return new CaCertificatesProviderWindows(loggerServices);
        }

        if(RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            return new CaCertificatesProviderLinux(loggerServices);
        }

        throw new PlatformNotSupportedException();
    }
}
