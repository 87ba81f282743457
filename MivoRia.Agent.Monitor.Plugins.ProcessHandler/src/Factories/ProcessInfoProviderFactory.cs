/*
 * Returns the start-info provider for the current OS, Windows or Linux, and throws
 * PlatformNotSupportedException on any other platform.
 */
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;
using System.Runtime.InteropServices;

namespace MivoRia.Agent.Monitor.Plugins.ProcessHandler.Factories;

public class ProcessInfoProviderFactory
{
	public static IProcessInfoProvider Create()
	{
		if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			return new Windows.ProcessInfoWindows();
		else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			return new Linux.ProcessInfoLinux();
		else
			throw new PlatformNotSupportedException();
	}
}
