using System.Collections.Generic;


namespace MivoRia.Agent.Monitor.Domain.Entities;

/// <summary>
/// Mutable IStepResults interface.
/// </summary>
public interface IStepResultsMutable {
	/// <summary>
	/// The list has no setter, so callers add and remove items but cannot replace the list.
	/// </summary>
	IList<IMetricItem> Metrics { get; }

	/// <summary>
	/// The dictionary has no setter; entries change in place.
	/// </summary>
	IDictionary<string, object> OtherData { get; }

	/// <summary>
	/// PageResult used atleast by web. Can be null for other protocols.
	/// </summary>
	IPageResult PageResult { get; set; }


	}
