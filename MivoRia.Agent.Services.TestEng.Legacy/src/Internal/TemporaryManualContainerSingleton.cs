/*
 * Builds one process-wide object that holds the default services for the legacy test engine: a
 * stopwatch timing provider, DNS, HTTP and socket providers, a disk-backed file system, a legacy
 * cache entry factory and cache policy, a file-based data cache, a trace header provider and a
 * synthetic node check policy. Init checks its arguments and runs the private constructor. The
 * constructor publishes the object through the static Instance and then creates the services in a
 * fixed order, because later services take earlier ones as constructor arguments. The time
 * conversion provider is not created at start-up; CreateAgent20TimeConversionProvider creates it
 * on demand. Two helpers resolve a Plugins folder next to the entry assembly.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Reflection;
using System.Reflection.PortableExecutable;
using MivoRia.Agent.Monitor.Dns;
using MivoRia.Agent.Monitor.Hosting;
using MivoRia.Agent.Monitor.Hosting.DataTypes;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Hosting.Net;
using MivoRia.Agent.Monitor.Hosting.Support;
using MivoRia.Agent.Monitor.Hosting.Timing;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.BusinessObjects;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using ILogger = MivoRia.Common.Interfaces.Core.ILogger;

#endregion

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    /// <summary>
    /// Init is the only way to create an instance, because the constructor is private and Init
    /// throws on a second call.
    /// </summary>
    internal class TemporaryManualContainerSingleton
    {
        #region Constant

        private const string ClassName = "TemporaryManualContainerSingleton";
        private const string PluginAssemblyExtension = "monitor.dll";
        private const string RootAssemblyExtension = "dll";

        #endregion

        #region Private Properties

        #region _dnsProvider

        /// <summary>
        /// Built with TimingProvider, so the timing provider must exist before this is assigned.
        /// </summary>
        private FxDnsProvider _dnsProvider;

        #endregion

        #region _httpProvider

        private FxHttpProvider _httpProvider;

        #endregion

        #region _socketProvider

        private FxSocketProvider _socketProvider;

        #endregion

        #endregion

        #region Public Properties

        #region DataCacheProvider

        /// <summary>
        /// Wraps the cache entry factory, the cache entry policy and FileSystem, so all three must
        /// be set before it is built.
        /// </summary>
        public IDataCacheProvider DataCacheProvider { get; private set; }

        #endregion

        #region FileSystem

        public IFileSystem FileSystem { get; private set; }

        #endregion

        #region Instance

        /// <summary>
        /// Set inside the constructor and never cleared, so it stays non-null for the rest of the
        /// AppDomain's life once Init has run.
        /// </summary>
        public static TemporaryManualContainerSingleton Instance { get; private set; }

        #endregion

        #region LegacyDataCacheEntryFactory

        public LegacyDataCacheEntryFactory LegacyDataCacheEntryFactory { get; private set; }

        #endregion

        #region LegacyDataFileCacheEntryPolicy

        public LegacyDataFileCacheEntryPolicy LegacyDataFileCacheEntryPolicy { get; private set; }

        #endregion

        #region HostContext

        public ITestMonitorHostContext HostContext { get; private set; }

        #endregion

        #region TestDirector

        public TestMonitorsDirector TestDirector { get; private set; }

        #endregion

        #region TraceHeaderProvider

        public ILegacyTraceHeaderProvider TraceHeaderProvider { get; private set; }

        #endregion

        #region TimingProvider

        public ITimingProvider TimingProvider { get; private set; }

        #endregion

        #region Agent20TimeConversionProvider

        /// <summary>
        /// Stays null after construction until CreateAgent20TimeConversionProvider runs; callers
        /// must not assume it is present.
        /// </summary>
        public ITimingProvider Agent20TimeConversionProvider { get; private set; }

        #endregion

        #region Log

        public ILogger Log { get; private set; }

        #endregion

        #region NodePolicy

        public INodePolicy NodePolicy { get; private set; }

        #endregion

        #region SyntheticNodeCheckUtilityPolicy

        public ISyntheticNodeCheckUtilityPolicy SyntheticNodeCheckUtilityPolicy { get; private set; }

        #endregion



        #endregion

        #region Public Methods

        #region Init

        /// <summary>Initialize the singleton</summary>
        /// <exception cref="System.ArgumentNullException">Thrown when log is null.</exception>
        /// <exception cref="System.InvalidOperationException">Thrown when the singleton has already been initialized.</exception>
        /// <param name="log">The log device service.</param>
        public static TemporaryManualContainerSingleton Init(INodePolicy nodePolicy, ILogger log)
        {
            // The Instance check runs before the log check, so a second call throws
            // InvalidOperationException even when log is null. nodePolicy is not checked, and a
            // null value is stored as it is.
            if (Instance != null) throw new InvalidOperationException("TemporaryManualContainerSingleton has already been initialized!");
            if (log == null) throw new ArgumentNullException("log");

            // The constructor sets Instance to this object, so the return value and Instance are
            // the same reference. If one of the Create steps throws, Instance is already set, and
            // any later Init call fails with InvalidOperationException.
            var resourceContainer = new TemporaryManualContainerSingleton(nodePolicy, log);

            return resourceContainer;
        }

        #endregion

        #region CreateAgent20TimeConversionProvider

        /// <summary>Creates a provider that can support conversion between stopwatch ticks and a DataTime; with Precision=Ticks.</summary>
        /// <param name="utcTime">The time at which time zero is established.</param>
        /// <param name="frequency">The frequency in ticks per second.</param>
        public void CreateAgent20TimeConversionProvider(DateTime utcTime, long frequency)
        {
            // Only the first call creates the provider, and later calls are ignored. For example,
            // a call with frequency 10000000 followed by one with 3000000 keeps the 10000000
            // provider. It writes through Instance; since only one object can exist, that is the
            // same as this.
            if (Instance.Agent20TimeConversionProvider == null)
            {
                Instance.Agent20TimeConversionProvider = new Agent20TimeConversionProvider(utcTime, frequency);
            }
        }

        #endregion

        #endregion

        #region Private Methods

        #region Constructor

        private readonly IDictionary<string, IList<ITestMonitorInfo>> _monitorCache = new Dictionary<string, IList<ITestMonitorInfo>>();
        private readonly ITestMonitorInfoFactory _monitorInfoFactory = new TestMonitorInfoFactory();

        private TemporaryManualContainerSingleton(INodePolicy nodePolicy, ILogger log)
        {
            // Instance is assigned first, so the singleton is visible while the services below are
            // still being built.
            Instance = this;
            // Log must be set before any Create method runs, because each one logs first; Init's
            // null check guarantees a logger here.
            Log = log;
            NodePolicy = nodePolicy;
            
            // The timing provider comes first because CreateDefaultDnsProvider passes it to the
            // DNS provider. If the order changed, that provider would receive null.
            CreateDefaultTimingProvider();
            CreateDefaultDnsProvider();
            CreateDefaultHttpProvider();
            CreateDefaultSocketProvider();
            // FileSystem, the entry factory and the entry policy are created before
            // CreateDefaultDataCacheProvider, which takes all three. Moving that call up would
            // hand it null dependencies.
            CreateDefaultFileSystem();
            CreateDefaultLegacyDataCacheEntryFactory();
            CreateDefaultLegacyDataFileCacheEntryPolicy();
            CreateDefaultDataCacheProvider();
            CreateDefaultTracingHeaderProvider();
            CreateDefaultSyntheticNodeCheckUtilityPolicy();
        }

        #endregion

        #region CreateDefaultDataCacheProvider

        private void CreateDefaultDataCacheProvider()
        {
            Log.Info("TemporaryManualContainerSingleton.CreateDefaultDataCacheProvider - (DataFileCacheProvider) Using Harmony DataFileCacheProvider.");
            // Combines three members created earlier, and so depends on the constructor's call
            // order.
            DataCacheProvider = new DataFileCacheProvider(LegacyDataCacheEntryFactory, LegacyDataFileCacheEntryPolicy, FileSystem);
        }

        #endregion

        #region CreateDefaultDnsProvider

        /// <summary>Create the default DNS provider (FxDnsProvider)</summary>
        private void CreateDefaultDnsProvider()
        {
            Log.Info("TemporaryManualContainerSingleton.CreateDefaultDnsProvider - (FxDnsProvider) Using .NET Framework Dns DNS resolver provider.");
            // Reads TimingProvider at this point. That value is non-null only because
            // CreateDefaultTimingProvider runs earlier in the constructor.
            _dnsProvider = new FxDnsProvider(TimingProvider);
        }

        #endregion

        #region CreateDefaultFileSystem

        /// <summary>Create the default file system (FileSystem).</summary>
        private void CreateDefaultFileSystem()
        {
            Log.Info("TemporaryManualContainerSingleton.CreateDefaultFileSystem - (IFileSystem) Using .NET Framework FileSystem.");
            // The System.IO.Abstractions FileSystem forwards to the real disk. Code that uses
            // FileSystem rather than System.IO directly works against the IFileSystem interface.
            FileSystem = new FileSystem();
        }

        #endregion

        #region CreateDefaultHttpProvider

        /// <summary>Creates the default web provider (FxHttpProvider)</summary>
        private void CreateDefaultHttpProvider()
        {
            Log.Info("TemporaryManualContainerSingleton.CreateDefaultHttpProvider - (FxHttpProvider) Using .NET Framework HttpWebRequest provider");
            _httpProvider = new FxHttpProvider();
        }

        #endregion

        #region CreateDefaultLegacyDataCacheEntryFactory

        private void CreateDefaultLegacyDataCacheEntryFactory()
        {
            Log.Info("TemporaryManualContainerSingleton.CreateDefaultLegacyDataCacheEntryFactory - (IDataCacheEntryFactory) Using Legacy DataCacheEntryFactory.");
            LegacyDataCacheEntryFactory = new LegacyDataCacheEntryFactory();
        }

        #endregion

        #region CreateDefaultLegacyDataFileCacheEntryPolicy

        private void CreateDefaultLegacyDataFileCacheEntryPolicy()
        {
            Log.Info("TemporaryManualContainerSingleton.CreateDefaultLegacyDataFileCacheEntryPolicy - (IDataFileCacheEntryPolicy) Using Legacy DataFileCacheEntryPolicy.");
            LegacyDataFileCacheEntryPolicy = new LegacyDataFileCacheEntryPolicy();
        }

        #endregion

        #region CreateDefaultSocketProvider

        /// <summary>Create the default socket provider (FxSocketProvider).</summary>
        private void CreateDefaultSocketProvider()
        {
            Log.Info("TemporaryManualContainerSingleton.CreateDefaultSocketProvider - (FxSocketProvider) Using .NET Framework socket services provider.");
            _socketProvider = new FxSocketProvider();
        }

        #endregion

        #region CreateDefaultTimingProvider

        /// <summary>Create the default timing provider (StopWatchTimingProvider)</summary>
        private void CreateDefaultTimingProvider()
        {
            Log.Info("TemporaryManualContainerSingleton.CreateDefaultTimingProvider - (StopWatchTimingProvider) Using .NET Framework Stopwatch timing provider.");
            TimingProvider = new StopWatchTimingProvider();
        }

        #endregion

        #region CreateDefaultTracingHeaderProvider

        private void CreateDefaultTracingHeaderProvider()
        {
            Log.Info("TemporaryManualContainerSingleton.CreateDefaultTracingHeaderProvider - (TracingHeaderProvider) Using Legacy TracingHeaderProvider");
            TraceHeaderProvider = new TracingHeaderProvider();
        }

        #endregion

        #region CreateDefaultSyntheticNodeCheckUtilityPolicy

        private void CreateDefaultSyntheticNodeCheckUtilityPolicy()
        {
            Log.Info("TemporaryManualContainerSingleton.CreateDefaultSyntheticNodeCheckUtilityPolicy - (ISyntheticNodeCheckUtilityPolicy) Using Legacy SyntheticNodeCheckUtilityPolicy.");
            // Fully qualified because the type lives in the AutoMapper.Utilities namespace, which
            // is imported at the top.
            SyntheticNodeCheckUtilityPolicy = new Legacy.AutoMapper.Utilities.SyntheticNodeCheckUtilityPolicy();
        }

        #endregion

        #region GetActiveApplicationDirectoryPath

        private string GetActiveApplicationDirectoryPath()
        {
            // Uses the entry assembly, which is the host executable. When there is none, as in
            // some hosted or test-runner processes, it falls back to the assembly that contains
            // this class.
            var applicationAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var assemblyLocation = applicationAssembly.Location;
            // Takes the folder that holds the assembly file. For example, a location of
            // C:\App\Agent.exe gives C:\App.
            return Path.GetDirectoryName(assemblyLocation);
        }

        #endregion

        #region GetPluginDirectoryPath

        private string GetPluginDirectoryPath()
        {
            var applicationDirectory = GetActiveApplicationDirectoryPath();
            // Appends a fixed Plugins subfolder to the application folder, so C:\App becomes
            // C:\App\Plugins. The method does not check that the folder exists.
            return Path.Combine(applicationDirectory, "Plugins");
        }

        #endregion

        #region Other

        #region Class: TestMonitorInfoFactory

        /// <summary>
        /// Implements ITestMonitorInfoFactory by building TestMonitorInfo objects directly.
        /// </summary>
        private class TestMonitorInfoFactory : ITestMonitorInfoFactory
        {
            #region Create

            public ITestMonitorInfo Create(string assemblyLocation, string key, string typeName)
            {
                // Passes the assembly location, key and type name straight to TestMonitorInfo
                // without checking them, so null or empty strings go through unchanged.
                return new TestMonitorInfo(assemblyLocation, key, typeName);
            }

            #endregion
        }

        #endregion

        #endregion

        #endregion
    }
}
