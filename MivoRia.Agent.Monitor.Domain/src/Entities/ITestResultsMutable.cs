using System.Collections.Generic;


namespace MivoRia.Agent.Monitor.Domain.Entities;
/// <summary>
/// Requires valid "input validation/sanitizing" if to be used.
/// </summary>
public interface ITestResultsMutable {

	/// <summary>
	/// The (multi-start) IMonitorTestResults.
	/// </summary>
	IList<IMonitorTestResults> MonitorResults { get; set; }

	/// <summary>
	/// Both the dictionary and the reference are settable, so the whole map can be swapped out.
	/// </summary>
	IDictionary<string, object> OtherData { get; set; }


	}
