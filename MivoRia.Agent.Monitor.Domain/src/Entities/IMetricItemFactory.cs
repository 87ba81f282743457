/*
 * Creates a metric item from an existing metric item.
 */
namespace MivoRia.Agent.Monitor.Domain.Entities;
public interface IMetricItemFactory {
	IMetricItem Create(IMetricItem otherMetricItem);
	}
