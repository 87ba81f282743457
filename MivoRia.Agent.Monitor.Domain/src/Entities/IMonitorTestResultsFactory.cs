/*
 * Creates monitor test results with no input or from existing results.
 */
namespace MivoRia.Agent.Monitor.Domain.Entities;
public interface IMonitorTestResultsFactory {
	IMonitorTestResults Create();
	IMonitorTestResults Create(IMonitorTestResults otherMonitorResults);
	}
