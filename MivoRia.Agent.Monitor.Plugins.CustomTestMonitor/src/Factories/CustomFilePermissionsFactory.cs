/*
 * Chooses the file permission checker for the running operating system, testing Windows first and
 * then Linux, each over a new real file system. On any other platform Create throws
 * PlatformNotSupportedException.
 */
using System;
using System.IO.Abstractions;
using System.Runtime.InteropServices;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Linux;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Windows;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Factories
{
    internal class CustomFilePermissionsFactory : ICustomFilePermissionsFactory
    {
        public IFilePermissions Create()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new FilePermissionsWindows(new FileSystem());
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return new FilePermissionsLinux(new FileSystem());
            }

            throw new PlatformNotSupportedException();
        }
    }
}
