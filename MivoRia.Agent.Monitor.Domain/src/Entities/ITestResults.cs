using System.Collections.Generic;


namespace MivoRia.Agent.Monitor.Domain.Entities;
/// <summary>
/// ITestResults interface. wrapper for TestResults class.
/// </summary>
public interface ITestResults {

	/// <summary>
	/// The (multi-start) IMonitorTestResults.
	/// </summary>
	IReadOnlyList<IMonitorTestResults> MonitorResults { get; }

	/// <summary>
	/// Values for the whole test, outside any single monitor result.
	/// </summary>
	IReadOnlyDictionary<string, object> OtherData { get; }


	}
