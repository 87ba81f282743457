namespace MivoRia.Agent.Monitor.Domain.DataTypes;

/// <summary>
/// The test mode type to execute.
/// </summary>
public enum TestMode {
	/// <summary>
	/// Test will be run manually.
	/// </summary>
	Manual,

	/// <summary>
	/// Test will be run as soon as possible.
	/// </summary>
	Instantaneous,

	/// <summary>
	/// Test will be run regularly at a set interval.
	/// </summary>
	Scheduled
}
