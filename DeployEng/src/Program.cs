/*
 * Entry point that blocks until the microservice app finishes, then returns exit code 0.
 */
using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.DeployEng
{
    class Program
    {
        static int Main(string[] args)
        {
            MicroserviceApp.Run().Wait();

            return 0;
        }
    }
}
