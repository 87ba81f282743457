using System.Collections.Generic;


namespace MivoRia.Agent.Monitor.Domain.Entities;
/// <summary>
/// Mutable IMonitorTestResults interface.
/// </summary>
public interface IMonitorTestResultsMutable {

	/// <summary>
	/// The steps results.
	/// </summary>
	IList<IStepResults> StepResults { get; set; }

	/// <summary>
	/// Both the dictionary and the reference are settable, so the whole map can be swapped out.
	/// </summary>
	IDictionary<string, object> OtherData { get; set; }


	}
