/*
 * Runs the microservice host and blocks until it finishes.
 */
using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.TxEng
{
  class Program
  {
    static int Main(string[] args)
    {
      MicroserviceApp.Run().Wait();
      // Reached only if the run task did not fault.
      return 0;
    }
  }
}
