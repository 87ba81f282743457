/*
 * Plugs the single-object monitor into a host. The host assigns the socket, DNS and HTTP providers
 * through the explicit IRequiresProvider setters and then calls Initialize. Initialize copies
 * those providers into a MonitorContext, writes a CA certificate bundle into the configured data
 * directory and initialises curl globally. Each test session is created from that shared context,
 * so a provider set after Initialize does not reach sessions, and a session created before
 * Initialize gets a null context. Curl's global cleanup runs from the finalizer.
 */
using System;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.CurlSharp;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    public class MonitorPlugin : ITestMonitor, IRequiresProvider<ISocketServicesProvider>, IRequiresProvider<IDnsResolverProvider>, IRequiresProvider<IHttpServicesProvider>
    {
        private static readonly string[] MonitorSchemeIds = 
        { 
            "cp-sno-http", 
            "cp-sno-https" 
        };

        private ISocketServicesProvider _socketsProvider;
        private IDnsResolverProvider _dnsProvider;
        private IHttpServicesProvider _httpProvider;
        private MonitorContext _context;

        string ITestMonitor.Name { get { return "Mivoria Single Object (SNO) Test Monitor"; } }
        string[] ITestMonitor.SchemeIds { get { return MonitorSchemeIds; } }

        ISocketServicesProvider IRequiresProvider<ISocketServicesProvider>.Provider { get { return _socketsProvider; } set { _socketsProvider = value; } }
        IDnsResolverProvider IRequiresProvider<IDnsResolverProvider>.Provider { get { return _dnsProvider; } set { _dnsProvider = value; } }
        IHttpServicesProvider IRequiresProvider<IHttpServicesProvider>.Provider
        {
            get
            {
                return _httpProvider;
            }
            set
            {
                // A null HTTP provider is replaced by a curl-based default, so _httpProvider is
                // non-null after any assignment through this setter.
                if (null == value)
                {
                    _httpProvider = new HttpProvider(new CurlEasyFactory());
                }
                else
                {
                    _httpProvider = value;
                }
            }
        }

        ICommandExecutorSession ITestMonitor.CreateTestSession(System.Threading.CancellationToken cancellationToken)
        {
            return new CommandExecutorSession(_context, cancellationToken);
        }

        void ITestMonitor.Initialize(ITestMonitorHostContext hostContext)
        {
            _context = new MonitorContext(hostContext, _dnsProvider, _httpProvider, _socketsProvider);
            InitializeCaBundle(hostContext);
            Curl.GlobalInit(CurlInitFlag.All);
        }

        private void InitializeCaBundle(ITestMonitorHostContext context)
        {
            var caCertificatesProvider = CaCertificatesProviderFactory.Create(context.Logger);

            var caBundlePath = System.IO.Path.Combine(
                context.Configuration.DataDirectory,
                "MivoRia-Ca-Bundle.crt");

            // The bundle file is stored first and its path is registered with CaCertificateBundle
            // afterwards, so the registered path names the file just written.
            caCertificatesProvider.SafeStoreCaCertificates(caBundlePath);

            CaCertificateBundle.SetFilePath(caBundlePath);
        }

        public MonitorPlugin()
        {
            
        }

        ~MonitorPlugin()
        {
            Curl.GlobalCleanup();
        }
    }
}
