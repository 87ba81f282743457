/*
 * Holds the seven services a hosted test monitor can read: policy, execution environment, a
 * string-to-string store, logging, metrics, timing and data cache. Each is set once by the
 * constructor and only readable from outside.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;

using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Hosting.Support
{
   public class HostContext : ITestMonitorHostContext2
   {
      public ITestMonitorPolicy Configuration { get; private set; }

      public IExecutionEnvironment ExecEnvironment { get; private set; }

      public IDictionary<string, string> GenericRepository { get; private set; }

      public ILoggerServices Logger { get; private set; }

      public IMetricsPublisher MetricsPublisher { get; private set; }

      public ITimingProvider TimingProvider { get; private set; }

      public IDataCacheProvider DataCacheProvider { get; private set; }

      /// <summary>
      /// No argument is checked, so a null service is stored as given and shows up only when a
      /// monitor reads that property.
      /// </summary>
      public HostContext(
         ITestMonitorPolicy configuration,
         IExecutionEnvironment execEnvironment,
         IDictionary<string, string> genericRepository,
         ILoggerServices logger,
         IMetricsPublisher metricsPublisher,
         ITimingProvider timingProvider,
         IDataCacheProvider dataCacheProvider)
      {
         this.Configuration = configuration;
         this.ExecEnvironment = execEnvironment;
         this.GenericRepository = genericRepository;
         this.Logger = logger;
         this.MetricsPublisher = metricsPublisher;
         this.TimingProvider = timingProvider;
         this.DataCacheProvider = dataCacheProvider;
      }
   }
}
