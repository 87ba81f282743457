/*
 * Entry point that starts the microservice host and blocks until it finishes.
 */
using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.TestEng {
    class Program {
        static void Main(string[] args) {
            MicroserviceApp.Run().Wait();
        }
    }
}
