/*
 * Creates step results with no input or from existing step results.
 */
namespace MivoRia.Agent.Monitor.Domain.Entities;
public interface IStepResultsFactory {
	IStepResults Create();
	IStepResults Create(IStepResults otherStepResults);
	}
