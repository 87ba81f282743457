/*
 * Start settings that run the file through the command processor named by the ComSpec variable as
 * /c "file", with no window and with stdout and stderr redirected; the arguments parameter is not
 * used.
 */
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;
using System.Diagnostics;

namespace MivoRia.Agent.Monitor.Plugins.ProcessHandler.Windows;

internal class ProcessInfoWindows : IProcessInfoProvider
{
	private const string WindowsCommandProcessorEnvVarName = "ComSpec";

	public ProcessStartInfo GetProcessInfo(string fileName, string arguments = "")
	{
		return new ProcessStartInfo
		{
			CreateNoWindow = true,
			UseShellExecute = false,
			FileName = Environment.GetEnvironmentVariable(WindowsCommandProcessorEnvVarName)!,
			Arguments = $"/c \"{fileName}\"",
			RedirectStandardOutput = true,
			RedirectStandardError = true
		};
	}
}
