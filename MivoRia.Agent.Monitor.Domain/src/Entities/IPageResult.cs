/*
 * Exposes a page result's metrics as a read-only string-keyed dictionary.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Domain.Entities;

public interface IPageResult {

	IReadOnlyDictionary<string, object> PageMetrics { get; }

	}
