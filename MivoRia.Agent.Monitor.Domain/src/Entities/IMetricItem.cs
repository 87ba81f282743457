/*
 * Exposes one metric's data as a read-only string-keyed dictionary.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Domain.Entities;

public interface IMetricItem {

	IReadOnlyDictionary<string, object> MetricData { get; }

	}
