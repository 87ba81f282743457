using System;

namespace MivoRia.Agent.Monitor.Domain.DataKeys;
/// <summary>
/// The WifiTestOptions keys..
/// </summary>
public static class WifiTestOptions {
	/// <summary>
	/// Wait time (in seconds) for a launched process to finish.
	/// </summary>
	[Obsolete("Used with legacy WiFi plug-in monitor. Not to be used with Harmony.")]
	public const string ProcessExitWaitTimeout = "test.common."
		+ "process-exit-wait-timeout";
}
