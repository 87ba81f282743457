/*
 * Builds the platform-specific start settings for running a given file.
 */
using System.Diagnostics;

namespace MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;

public interface IProcessInfoProvider
{
    ProcessStartInfo GetProcessInfo(string fileName, string arguments = "");
}
