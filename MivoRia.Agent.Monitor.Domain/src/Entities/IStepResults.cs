using System.Collections.Generic;


namespace MivoRia.Agent.Monitor.Domain.Entities;

/// <summary>
/// IStepResults interface.
/// </summary>
public interface IStepResults {
	/// <summary>
	/// The metric items recorded for this step, read-only.
	/// </summary>
	IReadOnlyList<IMetricItem> Metrics { get; }

	/// <summary>
	/// Step values not held in Metrics, keyed by data key strings.
	/// </summary>
	IReadOnlyDictionary<string, object> OtherData { get; }

	/// <summary>
	/// PageResult used atleast by web. Can be null for other protocols.
	/// </summary>
	IPageResult PageResult { get; }


	}
