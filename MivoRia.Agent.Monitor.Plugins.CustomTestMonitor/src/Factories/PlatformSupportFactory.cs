/*
 * Returns the Windows or Linux platform support object for the running system and throws
 * PlatformNotSupportedException elsewhere. TestSessionBase.Initialize calls it to give the session
 * policy its fallback sandbox path.
 */
using System;
using System.Runtime.InteropServices;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Linux;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Windows;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Factories
{
    internal class PlatformSupportFactory
    {
        public static IPlatformSupport Create()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new PlatformSupportWindows();
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return new PlatformSupportLinux();
            }

            throw new PlatformNotSupportedException();
        }
    }
}
