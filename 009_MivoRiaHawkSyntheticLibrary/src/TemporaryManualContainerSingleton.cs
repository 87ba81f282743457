using MivoRia.Agent.Monitor.Dns;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Hosting.Net;
using MivoRia.Agent.Monitor.Hosting.Support;
using MivoRia.Agent.Monitor.Hosting.Timing;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Hawk.Common.Synthetic.Transaction;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
using MivoRia.Hawk.Synthetic.Library.Policies;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Reflection;

namespace MivoRia.Hawk.Synthetic.Library
{
    //Provides a singleton service container that is manually assembled.
    public class TemporaryManualContainerSingleton
    {
        private const string ClassName = "TemporaryManualContainerSingleton";
        private const string PluginAssemblyExtension = "monitor.dll";
        private const string RootAssemblyExtension = "dll";

        private Logger _log;
        private FxDnsProvider _dnsProvider;
        private FxHttpProvider _httpProvider;
        private FxSocketProvider _socketProvider;

        private IDictionary<String, IList<ITestMonitorInfo>> _monitorCache = new Dictionary<String, IList<ITestMonitorInfo>>();
        private ITestMonitorInfoFactory _monitorInfoFactory = new TestMonitorInfoFactory();

        public static TemporaryManualContainerSingleton Instance { get; private set; }

        /// <summary>
        /// The logger the container was initialized with.
        /// </summary>
        public Logger Log { get { return _log; } }

        #region Potentially passed in

        public IDataCacheProvider DataCacheProvider { get; private set; }

        public IDomainSocketServer DomainSocketServer { get; private set; }

        public IFileSystem FileSystem { get; private set; }

        public IHarmonyTestListenerPolicy HarmonyTestListenerPolicy { get; private set; }

        public IHarmonyTestListener HarmonyTestListener { get; private set; }

        public ILegacySocketPolicy LegacySocketPolicy { get; private set; }

        public LegacyDataCacheEntryFactory LegacyDataCacheEntryFactory { get; private set; }

        public LegacyDataFileCacheEntryPolicy LegacyDataFileCacheEntryPolicy { get; private set; }

        public ITestMonitorHostContext HostContext { get; private set; }

        public TemporaryLoggerBridge LoggerServices { get; private set; }

        public TestMonitorsDirector TestDirector { get; private set; }

        public ILegacyTraceHeaderProvider TraceHeaderProvider { get; private set; }

        public ITimingProvider TimingProvider { get; private set; }

        public ITimingProvider Agent20TimeConversionProvider { get; private set; }

        #endregion

        public static TemporaryManualContainerSingleton Init(Logger log)
        {
            if (Instance != null)
            {
                throw new InvalidOperationException("TemporaryManualContainerSingleton has already been initialized!");
            }

            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            TemporaryManualContainerSingleton container = new TemporaryManualContainerSingleton(log);

            return container;
        }

        public void CreateAgent20TimeConversionProvider(DateTime utcTime, long frequency)
        {
            if (Instance.Agent20TimeConversionProvider == null)
            {
                Instance.Agent20TimeConversionProvider = new Agent20TimeConversionProvider(utcTime, frequency);
            }
        }

        #region Private Methods

        private TemporaryManualContainerSingleton(Logger log)
        {
            Instance = this;
            _log = log;

            this.CreateDefaultTimingProvider();
            this.CreateDefaultDnsProvider();
            this.CreateDefaultHttpProvider();
            this.CreateDefaultSocketProvider();
            this.CreateDefaultFileSystem();
            this.CreateDefaultLegacyDataCacheEntryFactory();
            this.CreateDefaultLegacyDataFileCacheEntryPolicy();
            this.CreateDefaultDataCacheProvider();
            this.CreateDefaultTracingHeaderProvider();
            this.CreateDefaultLegacySocketPolicy();
            this.CreateDefaultDomainSocketServer();
            this.CreateDefaultLtHarmonyTestsListenerPolicy();
            this.CreateDefaultHarmonyTestsListener();

            LoggerServices = new TemporaryLoggerBridge(log);

            HostContext = new HostContext(null, null, null, LoggerServices, null, this.TimingProvider, this.DataCacheProvider);

            string pluginDirectoryPath = this.GetPluginDirectoryPath();
            ITestMonitorCollection tstMonEnum = new TestMonitorsEnumerator(pluginDirectoryPath, PluginAssemblyExtension, RootAssemblyExtension, _monitorInfoFactory);

            TestDirector = new TestMonitorsDirector(HostContext, _dnsProvider, _httpProvider, null, _socketProvider, tstMonEnum);
        }

        private void CreateDefaultDataCacheProvider()
        {
            _log.Info(ClassName + ".CreateDefaultDataCacheProvider - (DataFileCacheProvider) Using Harmony DataFileCacheProvider.");
            DataCacheProvider = new DataFileCacheProvider(LegacyDataCacheEntryFactory, LegacyDataFileCacheEntryPolicy, FileSystem);
        }

        private void CreateDefaultDnsProvider()
        {
            _log.Info(ClassName + ".CreateDefaultDnsProvider - (FxDnsProvider) Using .NET Framework Dns DNS resolver provider.");
            _dnsProvider = new FxDnsProvider(TimingProvider);
        }

        private void CreateDefaultFileSystem()
        {
            _log.Info(ClassName + ".CreateDefaultFileSystem - (IFileSystem) Using .NET Framework FileSystem.");
            FileSystem = new FileSystem();
        }

        private void CreateDefaultHttpProvider()
        {
            _log.Info(ClassName + ".CreateDefaultHttpProvider - (FxHttpProvider) Using .NET Framework HttpWebRequest provider");
            _httpProvider = new FxHttpProvider();
        }

        private void CreateDefaultLegacyDataCacheEntryFactory()
        {
            _log.Info(ClassName + ".CreateDefaultLegacyDataCacheEntryFactory - (IDataCacheEntryFactory) Using Legacy DataCacheEntryFactory.");
            LegacyDataCacheEntryFactory = new LegacyDataCacheEntryFactory();
        }

        private void CreateDefaultLegacyDataFileCacheEntryPolicy()
        {
            _log.Info(ClassName + ".CreateDefaultLegacyDataFileCacheEntryPolicy - (IDataFileCacheEntryPolicy) Using Legacy DataFileCacheEntryPolicy.");
            LegacyDataFileCacheEntryPolicy = new LegacyDataFileCacheEntryPolicy();
        }

        private void CreateDefaultSocketProvider()
        {
            _log.Info(ClassName + ".CreateDefaultSocketProvider - (FxSocketProvider) Using .NET Framework socket services provider.");
            _socketProvider = new FxSocketProvider();
        }

        private void CreateDefaultTimingProvider()
        {
            _log.Info(ClassName + ".CreateDefaultTimingProvider - (StopWatchTimingProvider) Using .NET Framework Stopwatch timing provider.");
            this.TimingProvider = new StopWatchTimingProvider();
        }

        private void CreateDefaultTracingHeaderProvider()
        {
            _log.Info(ClassName + ".CreateDefaultTracingHeaderProvider - (TracingHeaderProvider) Using Legacy TracingHeaderProvider");
            this.TraceHeaderProvider = new TracingHeaderProvider();
        }

        private void CreateDefaultLegacySocketPolicy()
        {
            _log.Info(ClassName + ".CreateDefaultLegacySocketPolicy - (ILegacySocketPolicy) Using LegacySocketPolicy.");
            this.LegacySocketPolicy = new LegacySocketPolicy();
        }

        private void CreateDefaultDomainSocketServer()
        {
            _log.Info(ClassName + ".CreateDefaultDomainSocketServer - (IDomainSocketServer) Using DomainSocketServer");
            this.DomainSocketServer = new DomainSocketServer(FileSystem, LegacySocketPolicy, _log);
        }

        private void CreateDefaultLtHarmonyTestsListenerPolicy()
        {
            _log.Info(ClassName + ".CreateDefaultLtHarmonyTestsListenerPolicy - (IHarmonyTestListenerPolicy) Using HarmonyTestListenerPolicy.");
            this.HarmonyTestListenerPolicy = new HarmonyTestListenerPolicy();
        }

        private void CreateDefaultHarmonyTestsListener()
        {
            _log.Info(ClassName + ".CreateDefaultHarmonyTestsListener - (IHarmonyTestListener) Using HarmonyTestListener");
            this.HarmonyTestListener = new HarmonyTestListener(DomainSocketServer, HarmonyTestListenerPolicy, _log);
        }

        private string GetActiveApplicationDirectoryPath()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
            {
                assembly = Assembly.GetExecutingAssembly();
            }

            string assemblyPath = assembly.Location;
            return Path.GetDirectoryName(assemblyPath);
        }

        private string GetPluginDirectoryPath()
        {
            string appDir = this.GetActiveApplicationDirectoryPath();
            return Path.Combine(appDir, "Plugins");
        }
        #endregion

        #region Private Class
        private class TestMonitorInfoFactory : ITestMonitorInfoFactory
        {
            #region ITestMonitorInfoFactory Members
            public ITestMonitorInfo Create(string assemblyLocation, string key, string typeName)
            {
                return new MivoRia.Agent.Monitor.Hosting.DataTypes.TestMonitorInfo(assemblyLocation, key, typeName);
            }
            #endregion
        }

        #endregion
    }
}
