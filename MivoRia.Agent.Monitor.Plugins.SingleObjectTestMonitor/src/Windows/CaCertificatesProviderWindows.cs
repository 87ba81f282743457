/*
 * Builds a CA bundle file on Windows by reading the Root and CertificateAuthority stores of both
 * the current user and the local machine. Certificates already seen are skipped by thumbprint, and
 * each remaining one is written as base64 between the certificate markers. Any failure is logged
 * and rethrown as FatalPluginMonitorException.
 */
using System.Linq;
using System.IO.Abstractions;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Windows
{
    internal class CaCertificatesProviderWindows : ICaCertificatesProvider
    {
        /// <summary>
        /// Stores are read in this order, so when a certificate sits in several stores the copy
        /// from the earliest store is the one written.
        /// </summary>
        private static readonly IReadOnlyList<KeyValuePair<StoreName, StoreLocation>> CertificateStoreParams = new List<KeyValuePair<StoreName, StoreLocation>>
        {
            new (StoreName.Root, StoreLocation.CurrentUser),
            new (StoreName.CertificateAuthority, StoreLocation.CurrentUser),
            new (StoreName.Root, StoreLocation.LocalMachine),
            new (StoreName.CertificateAuthority, StoreLocation.LocalMachine)
        };
        
        private readonly IFileSystem _fileSystem;
        private readonly MivoRia.Agent.Monitor.Sdk.Interfaces.ILog _log;

        public CaCertificatesProviderWindows( ILoggerServices loggerServices )
            : this( new FileSystem(), loggerServices )
        {
        }

        /// <summary>
        /// Writes go through the injected IFileSystem; the other constructor supplies the real disk
        /// file system.
        /// </summary>
        public CaCertificatesProviderWindows(IFileSystem fileSystem, ILoggerServices loggerServices)
        {
            _fileSystem = fileSystem;
            _log = loggerServices.GetLogger( GetType() );
        }

        public void StoreCaCertificates(string filePath)
        {
            try
            {
                var certPem = new StringBuilder();
                // Thumbprints seen so far, shared across all four stores so that duplicates are
                // dropped.
                var hashSet = new HashSet<string>();

                foreach ( var certificateStoreParam in CertificateStoreParams )
                {
                    var store = new X509Store(certificateStoreParam.Key, certificateStoreParam.Value);
                    AppendCertificates(store, certPem, hashSet);
                }

                // Overwrites any existing file at filePath with the full bundle; nothing is
                // written if any store fails.
                _fileSystem.File.WriteAllText(filePath , certPem.ToString());
            }
            catch (Exception e)
            {
                _log.Fatal($"Fatal Error: CA certificate file error! Exception: {e}");
                throw new FatalPluginMonitorException(SnoMonitorPlugin.MonitorName,
                    "Error while reading and storing CA certificates (" + e.Message + ").", e);
            }      
        }

        private void AppendCertificates(X509Store store, StringBuilder certPem, HashSet<string> hashSet)
        {
            // OpenExistingOnly makes a missing store throw instead of being created, which fails
            // the whole bundle.
            store.Open(OpenFlags.OpenExistingOnly);

            foreach (var t in store.Certificates)
            {
                string name = t.GetNameInfo(X509NameType.SimpleName, false);
                // Each new certificate is written as its simple name, the begin marker, the DER
                // bytes as base64 wrapped every 76 characters, and the end marker.
                if (hashSet.Add(t.Thumbprint))
                {
                    certPem.Append(name)
                            .Append(Constants.BeginCertificate)
                            .Append(Convert.ToBase64String(t.RawData, Base64FormattingOptions.InsertLineBreaks))
                            .Append(Constants.EndCertificate);
                }
            }

            store.Close();
        }
    }
}
