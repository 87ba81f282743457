/*
 * Wires the single-object test monitor into the host. The host first assigns its socket, DNS, HTTP
 * and PAC providers through the explicit IRequiresProvider properties, then calls Initialize.
 * Initialize builds one SnoMonitorContext from those providers, a Kerberos session provider and a
 * CRL revocation checker, writes the CA bundle, recreates two scratch directories under the data
 * directory, starts curl globally and assembles the session factory chain. CreateTestSession hands
 * that same context to the factory for every new session. The finalizer reverses the global curl
 * setup and disposes the revocation checker.
 */
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;
using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System.IO.Abstractions;
using MivoRia.Agent.Foundation.Object.Processes;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.CurlSharp;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    public class SnoMonitorPlugin : ITestMonitor,
                                           IRequiresProvider<ISocketServicesProvider>,
                                           IRequiresProvider<IDnsResolverProvider>,
                                           IRequiresProvider<IHttpServicesProvider>,
                                           IRequiresProvider<IPacServicesProvider>
    {
        /// <summary>
        /// Scheme ids reported through ITestMonitor.SchemeIds; the same array instance is returned
        /// on every call.
        /// </summary>
        private static readonly string[] MonitorSchemeIds = {
                                                                "cp-sno-http",
                                                                "cp-sno-https"
                                                            };

        /// <summary>
        /// Default process and file-system implementations, passed only to the Kerberos session
        /// provider built in Initialize.
        /// </summary>
        private IProcessFactory _processFactory = new ProcessFactory();
        private IFileSystem _fileSystem = new FileSystem();

        public const string MonitorName = "Mivoria Single Object (SNO) Test Monitor";
        private ILog _log;

        private ISocketServicesProvider _socketsProvider;
        private IDnsResolverProvider _dnsProvider;
        private IHttpServicesProvider _httpProvider;
        private IPacServicesProvider _pacServicesProvider;
        /// <summary>
        /// Built once in Initialize and shared by every session created afterwards.
        /// </summary>
        private SnoMonitorContext _context;
        /// <summary>
        /// Null after the parameterless constructor until CreateDependencyTree runs; the
        /// two-argument constructor sets it, so that step then keeps the injected factory.
        /// </summary>
        private ICommandExecutorSessionFactory<SnoMonitorContext> _commandExecutorSessionFactory;
        private ICaCertificatesProvider _provider;
        private ICrlCertRevocationChecker _crlCertRevocationChecker;

        string ITestMonitor.Name { get { return MonitorName; } }
        string[] ITestMonitor.SchemeIds { get { return MonitorSchemeIds; } }
        ISocketServicesProvider IRequiresProvider<ISocketServicesProvider>.Provider
        {
            get { return _socketsProvider; }
            set { _socketsProvider = value; }
        }

        IDnsResolverProvider IRequiresProvider<IDnsResolverProvider>.Provider
        {
            get { return _dnsProvider; }
            set { _dnsProvider = value; }
        }

        IHttpServicesProvider IRequiresProvider<IHttpServicesProvider>.Provider
        {
            get { return _httpProvider; }
            // Assigning null installs a default HttpProvider, but if the host never assigns this
            // property the field stays null and null reaches the context.
            set { _httpProvider = value ?? new Http.HttpProvider(); }
        }
        IPacServicesProvider IRequiresProvider<IPacServicesProvider>.Provider
        {
            get { return _pacServicesProvider; }
            set { _pacServicesProvider = value; }
        }

        ICommandExecutorSession ITestMonitor.CreateTestSession(CancellationToken cancellationToken)
        {
            // Needs Initialize to have run first: until then _context is null, and with the
            // parameterless constructor the factory is null too.
            return _commandExecutorSessionFactory.Create(_context, cancellationToken);
        }

        void ITestMonitor.Initialize(ITestMonitorHostContext hostContext)
        {
            var kerberosSessionProvider = new Factories.KerberosSessionProvider(hostContext.Logger, _processFactory,_fileSystem);
            // The logger is assigned before the directory helpers below, whose catch blocks write
            // to it.
            _log = hostContext.Logger.GetLogger(GetType());
            ICrlCertRevocationCheckerFactory certRevocationCheckerFactory = new CrlCertRevocationCheckerFactory();
            _crlCertRevocationChecker = certRevocationCheckerFactory.Create(hostContext);

            // Captures the provider fields as they are at this moment, so a provider assigned
            // after Initialize never reaches this context.
            _context = new SnoMonitorContext(hostContext, _dnsProvider, _httpProvider, _pacServicesProvider,
                                             _socketsProvider, kerberosSessionProvider, _crlCertRevocationChecker);
            InitializeCaBundle(hostContext);
            // The directory helpers throw FatalPluginMonitorException on failure, which ends
            // Initialize before curl global setup and the session factory are reached.
            CreateTemporaryCookieDirectory(hostContext);
            CreateTemporaryKerberosDirectory(hostContext);
            // Process-wide curl setup, paired with Curl.GlobalCleanup in the finalizer.
            Curl.GlobalInit(CurlInitFlag.All);
            CreateDependencyTree(hostContext);
        }

        private void CreateDependencyTree(ITestMonitorHostContext hostContext)
        {
            if (_commandExecutorSessionFactory == null)
            {
                // The chain is session factory, then test-session factory, then SnoProcessor,
                // which holds the shared context used by every session.
                _commandExecutorSessionFactory = new SnoCommandExecutorSessionFactory(
                    new SnoMonitorTestSessionFactory(
                        new SnoProcessor(_context, new HttpStateMachineFactory(), new HttpClientFactory(),
                                         new HttpProxyProviderFactory()),
                        hostContext.Logger));
            }
        }

        private void CreateTemporaryCookieDirectory(ITestMonitorHostContext context)
        {
            try
            {
                string tempDirectory = Path.Combine(context.Configuration.DataDirectory, "TempCookies");

                // Deleting and recreating discards cookie files left from an earlier run, so each
                // Initialize starts with an empty TempCookies folder.
                if (Directory.Exists(tempDirectory))
                {
                    Directory.Delete(tempDirectory, recursive: true);
                }

                Directory.CreateDirectory(tempDirectory);
            }
            catch (Exception e)
            {
                _log.Fatal("SnoMonitorPlugin.CreateTemporaryCookieDirectory", e);
                throw new FatalPluginMonitorException(MonitorName,
                                                      $"Error while creating cookie directory ({e.Message}).", e);
            }
        }

        private void CreateTemporaryKerberosDirectory(ITestMonitorHostContext context)
        {
            try
            {
                // Same delete-and-recreate pattern as the cookie folder, applied to TempKrb.
                string tempDirectory = Path.Combine(context.Configuration.DataDirectory, "TempKrb");

                if (Directory.Exists(tempDirectory))
                {
                    Directory.Delete(tempDirectory, recursive: true);
                }

                Directory.CreateDirectory(tempDirectory);
            }
            catch (Exception e)
            {
                _log.Fatal("SnoMonitorPlugin.CreateTemporaryKerberosDirectory", e);
                throw new FatalPluginMonitorException(MonitorName,
                                                      $"Error while creating kerberos directory ({e.Message}).", e);
            }
        }

        private void InitializeCaBundle(ITestMonitorHostContext context)
        {
            // A provider injected through the constructor is kept; otherwise the factory chooses
            // one using the host logger.
            if (_provider == null)
            {
                _provider = CaCertificatesProviderFactory.Create(context.Logger);
            }

            string caCertificatePath = Path.Combine(context.Configuration.DataDirectory,
                                                    "MivoRia-Ca-Bundle.crt");

            // The bundle is rewritten on every Initialize and exists on disk before its path is
            // handed to CaCertificateBundle.SetFilePath.
            _provider.StoreCaCertificates(caCertificatePath);

            CaCertificateBundle.SetFilePath(caCertificatePath);            

        }

        public SnoMonitorPlugin()
        {
        }

        /// <summary>
        /// Lets a session factory and CA provider be injected; Initialize then uses both instead of
        /// building its own.
        /// </summary>
        public SnoMonitorPlugin(ICommandExecutorSessionFactory<SnoMonitorContext> commandExecutorSessionFactory,
                                ICaCertificatesProvider provider)
        {
            _commandExecutorSessionFactory = commandExecutorSessionFactory;
            _provider = provider;
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the plugin; it disposes the revocation
        /// checker only if Initialize created one.
        /// </summary>
        ~SnoMonitorPlugin()
        {
            Curl.GlobalCleanup();
            _crlCertRevocationChecker?.Dispose();
        }
    }
}
