/*
 * Builds, once per process, the services the synthetic library needs to run agent monitor
 * plug-ins: timing, DNS, HTTP, socket, file system, data cache and listener providers, and then a
 * test director that finds plug-ins in a Plugins folder beside the application and dispatches
 * tests to them. Init creates the single instance. Its constructor stores itself in Instance
 * before anything else and builds each service in dependency order, so later services receive the
 * earlier ones. Other code reaches the services through Instance. Per-monitor host contexts are
 * made later from this container's logger bridge, timing provider and data cache.
 */
using MivoRia.Agent.Monitor.Dns;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Hosting.Net;
using MivoRia.Agent.Monitor.Hosting.Support;
using MivoRia.Agent.Monitor.Hosting.Timing;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Common.Core.IO;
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
using System.Runtime.Loader;

namespace MivoRia.Hawk.Synthetic.Library
{
    //Provides a singleton service container that is manually assembled.
    public class TemporaryManualContainerSingleton
    {
        private const string ClassName = "TemporaryManualContainerSingleton";
        /// <summary>
        /// Both extensions reach the plug-in enumerator through HostingPolicy: plug-in files end in
        /// monitor.dll, while the root assembly extension is plain dll.
        /// </summary>
        private const string PluginAssemblyExtension = "monitor.dll";
        private const string RootAssemblyExtension = "dll";

        private Logger _log;
        private FxDnsProvider _dnsProvider;
        private FxHttpProvider _httpProvider;
        private FxSocketProvider _socketProvider;

        private IDictionary<String, IList<ITestMonitorInfo>> _monitorCache = new Dictionary<String, IList<ITestMonitorInfo>>();
        /// <summary>
        /// The single factory given to the monitor enumerator; it only wraps an assembly location,
        /// key and type name into a TestMonitorInfo.
        /// </summary>
        private ITestMonitorInfoFactory _monitorInfoFactory = new TestMonitorInfoFactory();

        /// <summary>
        /// Set by the constructor rather than by Init, and never cleared, so it stays non-null for
        /// the life of the process once construction has begun.
        /// </summary>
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

        /// <summary>
        /// Null until CreateAgent20TimeConversionProvider is called; the constructor does not
        /// create it.
        /// </summary>
        public ITimingProvider Agent20TimeConversionProvider { get; private set; }

        #endregion

        public static TemporaryManualContainerSingleton Init(Logger log)
        {
            // A second call throws instead of replacing the container, so services handed out
            // earlier remain the ones in use.
            if (Instance != null)
            {
                throw new InvalidOperationException("TemporaryManualContainerSingleton has already been initialized!");
            }

            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            // The constructor publishes the instance itself, so the returned object is the same
            // one as Instance.
            TemporaryManualContainerSingleton container = new TemporaryManualContainerSingleton(log);

            return container;
        }

        public void CreateAgent20TimeConversionProvider(DateTime utcTime, long frequency)
        {
            // Only the first call creates the provider; later calls with a different UTC time or
            // frequency are ignored. It reads and writes through Instance, so it acts on the
            // singleton whichever object it is called on.
            if (Instance.Agent20TimeConversionProvider == null)
            {
                Instance.Agent20TimeConversionProvider = new Agent20TimeConversionProvider(utcTime, frequency);
            }
        }

        #region Private Methods

        private TemporaryManualContainerSingleton(Logger log)
        {
            // Assigned before any service is built, so Instance is already non-null while the
            // services below are being created.
            Instance = this;
            _log = log;

            // Order matters. The DNS provider takes TimingProvider. The data cache provider takes
            // the file system, entry factory and entry policy. The domain socket server takes the
            // file system and socket policy. The listener takes the domain socket server and
            // listener policy. Each dependency is read from a property at the moment of
            // construction, so moving a call earlier would pass null.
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

            // LoggerServices must exist before the host context below, and before
            // HostContextFactory creates any per-monitor context, since both read it.
            LoggerServices = new TemporaryLoggerBridge(log);

            // This container-wide context has no monitor policy or repository; per-monitor
            // contexts come from HostContextFactory instead.
            HostContext = new HostContext(null, null, null, LoggerServices, null, this.TimingProvider, this.DataCacheProvider);

            string pluginDirectoryPath = this.GetPluginDirectoryPath();
            var pluginLoaderFactory = new PluginLoaderFactory();
            // The same loader factory goes to both the enumerator and the director. HostingPolicy
            // reports one plug-in directory for both Windows and Linux.
            ITestMonitorCollection tstMonEnum = new TestMonitorsEnumerator(new OperatingSystemInfo(), new HostingPolicy(pluginDirectoryPath), _monitorInfoFactory, pluginLoaderFactory);

            // Each monitor gets its own host context, built from its policy section.
            TestDirector = new TestMonitorsDirector(new HostContextFactory(this), new MonitorPolicyFactory(), _dnsProvider, _httpProvider,
                new CommonPacProvider(null), null, _socketProvider, tstMonEnum, pluginLoaderFactory);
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
            // GetEntryAssembly can be null when the process was not started from a managed
            // executable. In that case this library's own assembly is used, so plug-ins are looked
            // for beside it.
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
            // For an application in /opt/agent this gives /opt/agent/Plugins.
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


        private class OperatingSystemInfo : IOperatingSystemInfo
        {
            /// <summary>
            /// Any platform that is not Windows is reported as Linux.
            /// </summary>
            public PlatformType TypeId => OperatingSystem.IsWindows() ? PlatformType.Windows : PlatformType.Linux;
            public Version VersionInfo => Environment.OSVersion.Version;
            /// <summary>
            /// On Windows this is the root of the system folder, for example C:\ for
            /// C:\Windows\system32; on other platforms it is /.
            /// </summary>
            public string PrimaryDriveLetter => OperatingSystem.IsWindows() ? Path.GetPathRoot(Environment.SystemDirectory) : "/";
        }

        private class HostingPolicy : ITestMonitorHostingPolicy
        {
            public HostingPolicy(string pluginsRootDirectory) { PluginsRootDirectoryLinux = PluginsRootDirectoryWindows = pluginsRootDirectory; }
            public string PluginAssemblyExtension => TemporaryManualContainerSingleton.PluginAssemblyExtension;
            public string PluginsRootDirectoryLinux { get; }
            public string PluginsRootDirectoryWindows { get; }
            public string RootAssemblyExtension => TemporaryManualContainerSingleton.RootAssemblyExtension;
        }

        private class PluginLoaderFactory : IPluginLoaderFactory
        {
            public IPluginLoader Create() => new PluginLoader();
            public void Cleanup(IPluginLoader pluginLoader) => pluginLoader.Dispose();
        }

        /// <summary>
        /// Each plug-in in its own load context: what the host has loaded is shared (the SDK
        /// contract types), other assemblies and native libraries come from beside the plug-in.
        /// </summary>
        private class PluginLoader : AssemblyLoadContext, IPluginLoader
        {
            /// <summary>
            /// Set by LoadPlugin. Until then it is null, so Load can only use the default context
            /// and LoadUnmanagedDll can only defer to the runtime.
            /// </summary>
            private AssemblyDependencyResolver _resolver;

            public Assembly LoadPlugin(string pluginFilePath)
            {
                // One resolver per loader, built from the plug-in's own path, so later dependency
                // requests for this plug-in resolve against files beside it. A second LoadPlugin
                // call replaces it.
                _resolver = new AssemblyDependencyResolver(pluginFilePath);
                return LoadFromAssemblyPath(pluginFilePath);
            }

            public void Dispose()
            {
            }

            protected override Assembly Load(AssemblyName assemblyName)
            {
                try
                {
                    // Asking the default context first makes any assembly the host can provide
                    // resolve to the host's copy, so shared contract types are identical on both
                    // sides. The plug-in's own copy loads only when the default context cannot
                    // find the file.
                    return Default.LoadFromAssemblyName(assemblyName);
                }
                catch (FileNotFoundException)
                {
                    string path = _resolver?.ResolveAssemblyToPath(assemblyName);
                    // Returning null lets the runtime report the assembly as not found.
                    return path == null ? null : LoadFromAssemblyPath(path);
                }
            }

            protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
            {
                string path = _resolver?.ResolveUnmanagedDllToPath(unmanagedDllName);
                // IntPtr.Zero hands the name back to the runtime's default native library probing.
                return path == null ? IntPtr.Zero : LoadUnmanagedDllFromPath(path);
            }
        }

        /// <summary>The plug-ins run with their default settings; each has a data folder under the cache folder.</summary>
        private class MonitorPolicy : ITestMonitorPolicy
        {
            public MonitorPolicy(string monitorBaseName) { PolicyKeyPrefix = monitorBaseName; }
            /// <summary>
            /// Every named setting lookup returns null, whatever the name.
            /// </summary>
            public string this[string policyName] => null;
            /// <summary>
            /// For a monitor base name of smtp, this is the cache directory joined with smtp.
            /// </summary>
            public string DataDirectory => Path.Combine(FileUtility.DirectoryCache, PolicyKeyPrefix);
            public string PolicyKeyPrefix { get; }
        }

        private class MonitorPolicyFactory : ITestMonitorPolicyFactory
        {
            public ITestMonitorPolicy Create(string monitorBaseName) => new MonitorPolicy(monitorBaseName);
        }

        private class HostContextFactory : ITestMonitorHostContextFactory
        {
            private readonly TemporaryManualContainerSingleton _container;
            public HostContextFactory(TemporaryManualContainerSingleton container) { _container = container; }
            /// <summary>
            /// The container's properties are read each time a context is created, so every context
            /// gets the container's current logger bridge, timing provider and data cache.
            /// </summary>
            public ITestMonitorHostContext Create(ITestMonitorPolicy monitorPolicy, IDictionary<string, string> genericRepository = null)
                => new HostContext(monitorPolicy, null, genericRepository, _container.LoggerServices, null, _container.TimingProvider, _container.DataCacheProvider);
        }

        #endregion
    }
}
