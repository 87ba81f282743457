using System.Collections.Generic;


namespace MivoRia.Agent.Monitor.Domain.Entities;
/// <summary>
/// Web test IMonitorTestResults.
/// </summary>
public interface IMonitorTestResults {

	/// <summary>
	/// The steps results.
	/// </summary>
	IReadOnlyList<IStepResults> StepResults { get; }

	/// <summary>
	/// Extra values keyed by data key strings that do not belong to any one step.
	/// </summary>
	IReadOnlyDictionary<string, object> OtherData { get; }


	}
