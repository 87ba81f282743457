/*
 * Builds one test monitor description from its assembly location, key and type name.
 */
using System;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
   public interface ITestMonitorInfoFactory
   {
      ITestMonitorInfo Create(String assemblyLocation, String key, String typeName);
   }
}
