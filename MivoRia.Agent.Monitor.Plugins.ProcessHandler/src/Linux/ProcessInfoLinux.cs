/*
 * Start settings that run the file directly, without a shell, with no window and with stdout and
 * stderr redirected; arguments pass through unchanged.
 */
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;
using System.Diagnostics;

namespace MivoRia.Agent.Monitor.Plugins.ProcessHandler.Linux;

internal class ProcessInfoLinux : IProcessInfoProvider
{
	public ProcessStartInfo GetProcessInfo(string fileName, string arguments = "")
	{
		return new ProcessStartInfo
		{
			CreateNoWindow = true,
			UseShellExecute = false,
			FileName = fileName,
			Arguments = arguments,
			RedirectStandardOutput = true,
			RedirectStandardError = true
		};
	}
}
