/*
 * Entry point that starts the microservice host and blocks until it finishes.
 */
using System;
using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.Tools.EngTool
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                MicroserviceApp.Run().Wait();
            }
            catch (Exception ex)
            {
                // Task.Wait wraps a failure from Run in an AggregateException, so this prints that
                // wrapper's message.
                Console.WriteLine(ex.Message);
            }
        }
    }
}
