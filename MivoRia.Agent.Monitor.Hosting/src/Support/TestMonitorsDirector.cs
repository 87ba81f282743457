/*
 * Loads the monitor plugins listed by an ITestMonitorCollection, creates each monitor type,
 * injects providers and a per-monitor host context, and indexes monitors by every scheme id they
 * declare. All of this runs inside the public constructor: it stores the factories, Construct
 * records the providers, then CreateMonitorInstances loads, creates, initializes and registers
 * each entry in turn. Callers then choose a monitor by scheme id or URL scheme to open a command
 * executor session. Plugin loaders stay alive until Dispose, which disposes them and nulls the
 * table, providers and factories.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using Time = MivoRia.Agent.Domain.ValueTypes.Time;
 
namespace MivoRia.Agent.Monitor.Hosting.Support
{
    public class TestMonitorsDirector : ITestMonitorsDirector, IDisposable, ITestMonitorsDirectorTemporary
    {
        /// <summary>
        /// Maps each scheme id to the monitor that claimed it first; Dispose sets it to null, which
        /// is what _IsDisposed tests.
        /// </summary>
        private IDictionary<string, ITestMonitor> _monitorsTable = new Dictionary<string, ITestMonitor>();

        /// <summary>
        /// Holds the loader of every loaded plugin assembly, including assemblies whose monitor was
        /// later skipped; InternalDispose disposes them all.
        /// </summary>
        protected IList<IPluginLoader> PluginLoaders { get; private set; } = new List<IPluginLoader>();

        /// <summary>
        /// The public constructor passes null here through Construct. It decides whether
        /// TemporaryDirectDispatchTest times navigation, and it seeds the per-monitor context that
        /// InternalInitializeHostContextForMonitor then replaces.
        /// </summary>
        private ITestMonitorHostContext _hostContext;

        private IDnsResolverProvider _dnsProvider;

        private IHttpServicesProvider _httpProvider;

        private IPcapServicesProvider _pcapProvider;

        private ISocketServicesProvider _socketsProvider;

        private TestMonitorsDirector()
        {
        }
        protected ITestMonitorHostContextFactory HostContextFactory { get; private set; }

        protected ITestMonitorPolicyFactory MonitorPolicyFactory { get; private set; }

        protected IPacServicesProvider PacServicesProvider { get; private set; }

        protected IPluginLoaderFactory PluginLoaderFactory { get; private set; }

        /// <summary>
        /// Order matters here: the factories and the PAC provider are set first, and Construct runs
        /// next, because CreateMonitorInstances uses all of them. Both calls are virtual, so
        /// subclass overrides run before the subclass's own constructor body.
        /// </summary>
        public TestMonitorsDirector(ITestMonitorHostContextFactory hostContextFactory,
                                    ITestMonitorPolicyFactory monitorPolicyFactory,
                                    IDnsResolverProvider dnsProvider,
                                    IHttpServicesProvider httpProvider,
                                    IPacServicesProvider pacServicesProvider,
                                    IPcapServicesProvider pcapProvider,
                                    ISocketServicesProvider socketsProvider,
                                    ITestMonitorCollection testMonitorCollection,
                                    IPluginLoaderFactory pluginLoaderFactory)
        {
            HostContextFactory = hostContextFactory;
            MonitorPolicyFactory = monitorPolicyFactory;
            PacServicesProvider = pacServicesProvider;
            PluginLoaderFactory = pluginLoaderFactory;

            Construct(null, dnsProvider, httpProvider, pcapProvider, socketsProvider);

            // The table is complete when the constructor returns. An exception from
            // LoadPluginAssembly escapes the constructor, while a failed creation or
            // initialization only skips that entry.
            CreateMonitorInstances(testMonitorCollection.MonitorsCollection);
        }

        /// <summary>
        /// Takes the third dot-separated segment from the end of the whole path, dots in directory
        /// names included. For example, "/opt/plugins/Sample.Http.Monitor.dll" splits into four
        /// parts and yields "Http". A path with fewer than two dots makes ElementAt throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        protected virtual string GetMonitorBaseName(string monitorAssemblyFilePath)
        {
            var sliceOfFilePath = monitorAssemblyFilePath.Split('.');
            return sliceOfFilePath!.ElementAt(sliceOfFilePath.Length - 3);
        }

        /// <summary>
        /// Null and blank ids fail with different exception types, and cancellation is checked
        /// before the lookup. The id must match a registered scheme exactly, using the default
        /// ordinal, case-sensitive comparer, or NotSupportedException is thrown.
        /// </summary>
        public ICommandExecutorSession CreateMonitorTestSession(string monitorSchemeId, CancellationToken cancellationToken)
        {
            if (monitorSchemeId == null)
                throw new ArgumentNullException(nameof(monitorSchemeId));
            if (string.IsNullOrWhiteSpace(monitorSchemeId))
                throw new ArgumentException("cannot be empty or all-whitespace string", nameof(monitorSchemeId));

            cancellationToken.ThrowIfCancellationRequested();

            ITestMonitor monitor = null;
            if (!_monitorsTable.TryGetValue(monitorSchemeId, out monitor))
                throw new NotSupportedException($"no monitor for scheme \"{monitorSchemeId}\"");

            return monitor.CreateTestSession(cancellationToken);
        }

        /* Dispose
         */
        private bool _IsDisposed { get { return _monitorsTable == null; } }

        /// <summary>
        /// Uri.Scheme is always lower-case, so only lower-case scheme ids can be found through a
        /// URL.
        /// </summary>
        public virtual bool IsMonitorAvailable(Uri url)
        {
            if (url == null)
                throw new ArgumentNullException(nameof(url));

            return _monitorsTable.ContainsKey(url.Scheme);
        }

        /// <summary>
        /// Looks up the monitor by URL scheme and reads the step time limit from the capabilities.
        /// Within that limit it opens a command session and a web driver session, loads the URL,
        /// and returns what EndSession reports.
        /// </summary>
        public virtual ITestResults TemporaryDirectDispatchTest(Uri url, ITestMonitorCapabilities desiredCapabilities)
        {
            if (url == null)
                throw new ArgumentNullException(nameof(url));
            if (desiredCapabilities == null)
                throw new ArgumentNullException(nameof(desiredCapabilities));

            ITestMonitor monitor = null;
            if (!_monitorsTable.TryGetValue(url.Scheme, out monitor))
                throw new NotSupportedException("no monitor for scheme: " + url.Scheme);

            // Capabilities must be an IReadOnlyDictionary holding this key with a Seconds value;
            // otherwise the cast throws InvalidCastException or the indexer throws
            // KeyNotFoundException.
            Seconds testMaxTime = (Seconds)((IReadOnlyDictionary<string, object>)desiredCapabilities.Capabilities)["common.test.max-step-time"];
            TypeConverter timeCnv = TypeDescriptor.GetConverter(typeof(Seconds));
            // The conversion relies on the TypeConverter registered for Seconds being able to
            // produce Milliseconds.
            Milliseconds testMaxTimeMs = (Milliseconds)timeCnv.ConvertTo(testMaxTime, typeof(Milliseconds));
            TimeFrame tfExecution = TimeFrame.Invalid;
            ITestResults testResults = null;
            // The body runs exactly once, for attempt 0.
            for (int attempt = 0; attempt < 1; ++attempt)
            {
                // One token bounds the whole attempt, from CreateTestSession through EndSession.
                using (var cancelTokenSource = new CancellationTokenSource((int)testMaxTimeMs))
                {
                    using (ICommandExecutorSession cmdSession = monitor.CreateTestSession(cancelTokenSource.Token))
                    {
                        //
                        // temporary
                        //
                        ICommandExecutorSessionTemporary cmdSessionTemp = (ICommandExecutorSessionTemporary)cmdSession;
                        // The cast just above throws InvalidCastException unless the session also
                        // implements ICommandExecutorSessionTemporary.
                        using (IWebDriverSession wdSession = cmdSessionTemp.BeginSession(desiredCapabilities))
                        {
                            // Without a host context the URL loads untimed; otherwise the same Get
                            // runs inside TimingProvider.TimeExecution.
                            if (_hostContext == null) wdSession.Get(url); else tfExecution = _hostContext.TimingProvider.TimeExecution(() => wdSession.Get(url));
                        }

                        // EndSession runs after the web driver session is disposed, while the
                        // command session is still open.
                        testResults = cmdSession.EndSession();
                    }
                }
            }

            return testResults;
        }

        /// <summary>
        /// Once the table is null, repeated calls do nothing. InternalDispose runs for either flag
        /// value, but only disposing true releases the loaders and nulls the table.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_IsDisposed)
            {
                InternalDispose(disposing);
                if (disposing)
                {
                    _monitorsTable.Clear();
                    _monitorsTable = null;
                    _hostContext = null;
                    _dnsProvider = null;
                    _httpProvider = null;
                    _pcapProvider = null;
                    _socketsProvider = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void InternalDispose(bool disposing)
        {
            if (PluginLoaders == null)
                return;
            if (disposing)
            {
                HostContextFactory = null;
                MonitorPolicyFactory = null;
                PluginLoaderFactory = null;

                // All acts as a for-each whose lambda always returns true, so every loader is
                // visited. If one Dispose throws, the walk stops and neither the list nor the
                // table is cleared.
                PluginLoaders.All(loader_ => { loader_.Dispose(); return true; });
                PluginLoaders.Clear();
                PluginLoaders = null;
            }
        }
        /* Construction helper functions
         */
        private void InternalInitializeHostContextForMonitor(ITestMonitor testMonitor, Assembly monitorAssembly, ref ITestMonitorHostContext hostContext)
        {
            // Builds a new host context per monitor from a policy named after its assembly,
            // overwriting the value passed in by ref.
            string monitorBaseName = GetMonitorBaseName(monitorAssembly.Location);
            ITestMonitorPolicy monitorPolicy = MonitorPolicyFactory.Create(monitorBaseName);
            hostContext = HostContextFactory.Create(monitorPolicy, null);
        }

        private void InternalLoadAssembly(string pluginFile, ref Assembly assembly)
        {
            // Each plugin file gets its own loader, which is added only after LoadPlugin returns,
            // so a loader whose load throws is not kept.
            var pluginLoader = PluginLoaderFactory.Create();
            assembly = pluginLoader.LoadPlugin(pluginFile);
            /// To facilitate caching, PluginLoader is no longer unloaded after being used.
            PluginLoaders.Add(pluginLoader);
        }

        private void InternalSetAdditionalProviders(ITestMonitor testMonitor)
        {
            this.SetProviderIfRequired(testMonitor, PacServicesProvider);
        }

        /* Construction helper functions - protected virtual
         */
        protected virtual void AddToMonitorsTable(ITestMonitor testMonitor)
        {
            // A monitor registers under each of its SchemeIds, and a taken scheme keeps its first
            // monitor. If A declares http and https and B then declares https and ftp, the table
            // maps http and https to A and ftp to B, and the duplicate hook fires once, for https.
            foreach (string schemeId in testMonitor.SchemeIds)
            {
                if (_monitorsTable.ContainsKey(schemeId))
                {
                    HandleDuplicateMonitorSchemeId(schemeId, testMonitor.GetType().FullName);
                    continue;
                }

                _monitorsTable[schemeId] = testMonitor;
            }
        }

        protected virtual void Construct(ITestMonitorHostContext monitorHostContext,
                                         IDnsResolverProvider dnsProvider,
                                         IHttpServicesProvider httpProvider,
                                         IPcapServicesProvider pcapProvider,
                                         ISocketServicesProvider socketsProvider)
        {
            _hostContext = monitorHostContext;
            _dnsProvider = dnsProvider;
            _httpProvider = httpProvider;
            _pcapProvider = pcapProvider;
            _socketsProvider = socketsProvider;
        }

        /// <summary>
        /// Each entry is loaded, created, initialized and registered in turn. A null instance or a
        /// failed initialization skips the entry, but its loader stays in PluginLoaders.
        /// </summary>
        protected virtual void CreateMonitorInstances(IEnumerable<ITestMonitorInfo> testMonitorCollection)
        {
            foreach (var monitorInfo in testMonitorCollection)
            {
                Assembly monitorAssembly = LoadPluginAssembly(monitorInfo.AssemblyLocation);
                ITestMonitor testMonitor = CreateTestMonitorInstance(monitorInfo, monitorAssembly);
                if (testMonitor == null)
                {
                    continue;
                }

                if (!InitializeTestMonitorInstance(testMonitor, monitorAssembly))
                {
                    continue;
                }

                AddToMonitorsTable(testMonitor);
            }
        }

        protected virtual ITestMonitor CreateTestMonitorInstance(ITestMonitorInfo monitorInfo, Assembly monitorAssembly)
        {
            ITestMonitor testMonitor = null;
            try
            {
                // Assembly.CreateInstance returns null for an unknown type name, which the caller
                // skips. A type that is not an ITestMonitor throws InvalidCastException, and that
                // exception goes to the hook.
                testMonitor = (ITestMonitor)monitorAssembly.CreateInstance(monitorInfo.TypeName);
            }
            catch (Exception ex)
            {
                HandleTestMonitorInstanceCreationFailure(monitorInfo.TypeName, monitorInfo.AssemblyLocation, ex);
            }

            return testMonitor;
        }

        /* Exception handling
         */
        protected virtual void HandleDuplicateMonitorSchemeId(string duplicateSchemeId, string testMonitorFullType)
        {
        }

        /// <summary>
        /// Passes on only the inner exception's message and stack trace; without an inner exception
        /// nothing reaches the inner hook.
        /// </summary>
        protected virtual void HandleFatalPluginMonitorException(string testMonitorFullType, string message, Exception innerException)
        {
            if (innerException != null)
                HandleFatalPluginMonitorInnerException(innerException.Message, innerException.StackTrace);
        }

        protected virtual void HandleFatalPluginMonitorInnerException(string message, string stackTrace)
        {
        }

        /// <summary>
        /// Empty by default, so a monitor that cannot be created is dropped without any report.
        /// </summary>
        protected virtual void HandleTestMonitorInstanceCreationFailure(string typeName, string assemblyLocation, Exception ex)
        {
        }

        protected virtual void HandleTestMonitorInstanceInitializationFailure(string testMonitorFullType, Exception ex)
        {
        }

        /// <summary>
        /// Providers are injected before Initialize. Any exception returns false, so the monitor is
        /// never registered, and FatalPluginMonitorException goes to its own hook.
        /// </summary>
        protected virtual bool InitializeTestMonitorInstance(ITestMonitor testMonitor, Assembly monitorAssembly)
        {
            bool success = true;
            try
            {
                this.SetProviderIfRequired(testMonitor, _dnsProvider);
                this.SetProviderIfRequired(testMonitor, _httpProvider);
                this.SetProviderIfRequired(testMonitor, _pcapProvider);
                this.SetProviderIfRequired(testMonitor, _socketsProvider);

                InternalSetAdditionalProviders(testMonitor);

                ITestMonitorHostContext hostContext = _hostContext;
                InternalInitializeHostContextForMonitor(testMonitor, monitorAssembly, ref hostContext);

                testMonitor.Initialize(hostContext);
            }
            catch (FatalPluginMonitorException fpmEx)
            {
                HandleFatalPluginMonitorException(testMonitor.GetType().FullName, fpmEx.Message, fpmEx.InnerException);
                success = false;
            }
            catch (Exception ex)
            {
                HandleTestMonitorInstanceInitializationFailure(testMonitor.GetType().FullName, ex);
                success = false;
            }

            return success;
        }

        protected virtual Assembly LoadPluginAssembly(string pluginFile)
        {
            Assembly assembly = null;
            InternalLoadAssembly(pluginFile, ref assembly);
            return assembly;
        }

        /// <summary>
        /// T is inferred from the argument's declared type, such as IDnsResolverProvider for
        /// _dnsProvider. A monitor receives the provider only if it implements IRequiresProvider of
        /// that type, and a null provider is still assigned.
        /// </summary>
        protected virtual void SetProviderIfRequired<T>(ITestMonitor testMonitor, T provider)
        {
            IRequiresProvider<T> requiresProvider = testMonitor as IRequiresProvider<T>;
            if (requiresProvider == null)
                return;

            requiresProvider.Provider = provider;
        }
    }
}
