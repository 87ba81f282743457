namespace MivoRia.Agent.Monitor.Plugins.ProcessHandler.Enumerations;

/// <summary>
/// The killed processes might have exit code none of the listed values.
/// Think of it as a list of known exit codes to identify whether a process is killed.
/// </summary>
public enum ProcessKilledExitErrorCodeLinux
{
    Kill_9 = 137,
    Kill_11 = 139
}

/// <summary>
/// Process.Kill on Windows gives this exit code, so it marks a killed process there.
/// </summary>
public enum ProcessKilledExitErrorCodeWindows
{
    Kill_9 = -1
}
