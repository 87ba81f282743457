/*
 * Entry point that blocks until the microservice host finishes, then prints any failure's message
 * to the console.
 */
using MivoRia.Agent.Services.MicroserviceProcess;
using System;

namespace MivoRia.Agent.Services.Tools.EngTool;

internal class Program
{
  private static void Main(string[] args)
  {
    try
    {
      MicroserviceApp.Run().Wait();
    }
    catch (Exception ex)
    {
      Console.WriteLine(ex.Message);
    }
  }
}
