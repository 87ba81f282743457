/*
 * Exposes a sequence of test monitor descriptions as ITestMonitorInfo items.
 */
using System.Collections;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
   public interface ITestMonitorCollection
   {
      IEnumerable<ITestMonitorInfo> MonitorsCollection { get; }
   }
}
