/*
 * Declares a processor that handles one test envelope at a time.
 */
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces
{
	public interface IResultsProcessor
	{
		void Process(ITestEnvelope testEnvelope);
	}
}
