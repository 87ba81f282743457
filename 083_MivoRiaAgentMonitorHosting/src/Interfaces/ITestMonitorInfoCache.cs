/*
 * Maps an assembly key to a list of test monitor descriptions, with an indexer and a try-get
 * lookup.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
   public interface ITestMonitorInfoCache
   {
      IList<ITestMonitorInfo> this[String assemblyKey] { get; set; }

      Boolean TryGetInfo(String assemblyKey, out IList<ITestMonitorInfo> monitorInfoList);
   }
}
