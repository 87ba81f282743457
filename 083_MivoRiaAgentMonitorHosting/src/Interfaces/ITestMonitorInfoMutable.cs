/*
 * A writable view of a test monitor description, with settable location, key and type name.
 */
using System;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
   public interface ITestMonitorInfoMutable
   {
      String AssemblyLocation { get; set; }

      String Key { get; set; }

      String TypeName { get; set; }
   }
}
