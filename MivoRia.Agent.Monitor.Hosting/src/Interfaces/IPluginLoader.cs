/*
 * Loads a plugin assembly from a file path; loaders are disposable.
 */
using System;
using System.Reflection;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface IPluginLoader : IDisposable
    {
        Assembly LoadPlugin(string pluginFilePath);
    }
}
