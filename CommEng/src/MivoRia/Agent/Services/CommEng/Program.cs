/*
 * Starts the shared microservice host and blocks the process until it finishes.
 */
using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.CommEng
{
	internal class Program
	{
		private static void Main(string[] args)
		{
            MicroserviceApp.Run().Wait();
		}
    }
}
