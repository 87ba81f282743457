/*
 * Creates test results with no input or from existing test results.
 */
namespace MivoRia.Agent.Monitor.Domain.Entities;
public interface ITestResultsFactory {
	ITestResults Create();
	ITestResults Create(ITestResults otherResults);
	}
