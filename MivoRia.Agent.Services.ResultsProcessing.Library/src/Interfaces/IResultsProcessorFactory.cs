/*
 * Declares a factory that creates a processor for a given test envelope.
 */
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces
{
	public interface IResultsProcessorFactory
	{
		IResultsProcessor Create(ITestEnvelope testEnvelope);
	}
}
