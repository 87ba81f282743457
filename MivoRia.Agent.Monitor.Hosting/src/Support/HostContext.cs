/*
 * Bundles the seven services a hosted monitor can draw on (policy, execution environment, a string
 * key/value store, logging, metrics, timing and data cache) behind the host context interface.
 * Every value is set once by the constructor and then only read, since each setter is private.
 */
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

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
        /// Arguments are stored as given, with no null checks, so a null argument surfaces only
        /// when a consumer uses that property.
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
            Configuration = configuration;
            ExecEnvironment = execEnvironment;
            GenericRepository = genericRepository;
            Logger = logger;
            MetricsPublisher = metricsPublisher;
            TimingProvider = timingProvider;
            DataCacheProvider = dataCacheProvider;
        }
    }
}
