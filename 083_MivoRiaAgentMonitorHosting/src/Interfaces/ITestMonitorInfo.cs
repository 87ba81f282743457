/*
 * A read-only description of one test monitor: assembly location, key and type name.
 */
using System;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
   public interface ITestMonitorInfo
   {
      String AssemblyLocation { get; }

      String Key { get; }

      String TypeName { get; }
   }
}
