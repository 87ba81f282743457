using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.TestEng;

internal class Program
{
    /// <summary>
    /// TestWorkflowEngineMicroservice Entrypoint
    /// </summary>
    /// <param name="args">Command line arguments</param>
    private static void Main(string[] args)
    {
        // Blocking Wait keeps the process alive until the service finishes; failures arrive
        // wrapped in AggregateException.
        MicroserviceApp.Run().Wait();
    }
}
