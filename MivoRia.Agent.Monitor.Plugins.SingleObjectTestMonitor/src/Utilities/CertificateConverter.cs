/*
 * Converts certificates between PEM text, .NET X509Certificate2 objects and temporary PEM files,
 * using BouncyCastle for parsing and PEM output. ConvertPemToPfx decodes a single base64
 * certificate body. The ConvertPfxToPem overloads emit an optional RSA private key followed by the
 * certificate. The ConvertPfxToPemFile overloads write either that output, or every chain and key
 * from a PKCS#12 blob, to a file from Path.GetTempFileName and return its path, leaving deletion
 * to the caller. Initialize sets an id used to prefix error log lines.
 */
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MivoRia.Agent.Monitor.Sdk.Support;
using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities
{
    internal class CertificateConverter : ICertificateConverter
    {
        private readonly ILog _log;
        /// <summary>
        /// Empty until Initialize is called; used only as the bracketed prefix of error log lines.
        /// </summary>
        private string _uniqueLogId = string.Empty;
        public CertificateConverter(ILoggerServices loggerServices)
        {
            // A null loggerServices and a logger lookup that returns null both end in
            // ArgumentNullException.
            var log = loggerServices?.GetLogger(GetType());
            if(log == null)
            {
                throw new ArgumentNullException(nameof(loggerServices));
            }
            _log = log;
        }

        private const string BeginCertificate = "-----BEGIN CERTIFICATE-----";
        private const string EndCertificate = "-----END CERTIFICATE-----";

        public X509Certificate2 ConvertPemToPfx(string certPem)
        {
            X509Certificate2 cert = null;
            // Null, empty or whitespace-only input returns null rather than throwing.
            if (string.IsNullOrWhiteSpace(certPem))
            {
                return cert;
            }

            // Only the markers are removed; the remaining line breaks are accepted because
            // Convert.FromBase64String ignores whitespace. For example, a block of header, two
            // base64 lines and footer decodes to the DER bytes of that one certificate.
            certPem = certPem.Replace(BeginCertificate, string.Empty).Replace(EndCertificate, string.Empty);
            try
            {
                cert = new X509Certificate2(Convert.FromBase64String(certPem));
            }
            catch (FormatException ex)
            {
                // Both failures are wrapped in CertificateException, and the message includes the
                // stripped base64 body.
                throw new CertificateException("Error while converting from base64 certificate PEM string:" + Environment.NewLine + certPem, ex);
            }
            catch (CryptographicException ex)
            {
                throw new CertificateException("Error while creating SSL certificate from base64 PEM string:" + Environment.NewLine + certPem, ex);
            }

            return cert;
        }

        public string ConvertPfxToPem(X509Certificate certificate)
        {
            // Wraps the certificate in an X509Certificate2 so both overloads share one conversion
            // path.
            return ConvertPfxToPem(new X509Certificate2(certificate));
        }

        public string ConvertPfxToPem(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            X509CertificateParser parser = new X509CertificateParser();
            // BouncyCastle re-parses the DER bytes so that its PemWriter can emit the certificate.
            Org.BouncyCastle.X509.X509Certificate x509Certificate = parser.ReadCertificate(certificate.RawData);

            // Null when the certificate has no private key or a non-RSA key; in that case only the
            // certificate is written.
            RSA key = certificate.GetRSAPrivateKey();

            StringBuilder builder = new StringBuilder();

            using (StringWriter textWriter = new StringWriter(builder))
            {
                PemWriter pemWriter = new PemWriter(textWriter);

                //Write the key first
                if (key != null)
                {
                    AsymmetricCipherKeyPair newCipher = null;
                    try
                    {
                        // Throws CryptographicException when the key cannot be exported; the catch
                        // below then leaves a certificate-only output.
                        newCipher = DotNetUtilities.GetRsaKeyPair(key);
                    }
                    catch (CryptographicException)
                    {
                        //Key cannot be exported, leave it out
                    }

                    if (newCipher != null)
                    {
                        pemWriter.WriteObject(newCipher.Private);
                    }
                }

                //Write certificate
                pemWriter.WriteObject(new MiscPemGenerator(x509Certificate));
                // Flushes into the StringBuilder before the writer is disposed and the text is
                // read.
                pemWriter.Writer.Flush();
            }

            return builder.ToString();
        }

        public string ConvertPfxToPemFile(X509Certificate certificate)
        {
            return ConvertPfxToPemFile(new X509Certificate2(certificate));
        }

        public string ConvertPfxToPemFile(X509Certificate2 certificate)
        {
            // Creates an empty, uniquely named temp file; the caller owns this file and must
            // delete it.
            string filePath = Path.GetTempFileName();
            string content = ConvertPfxToPem(certificate);
            File.WriteAllText(filePath, content);
            return filePath;
        }

        public string ConvertPfxToPemFile(byte[] certificates, string password)
        {
            if (certificates == null)
            {
                throw new ArgumentNullException("certificates");
            }

            string filePath = null;
            try
            {
                var certificateStore = new Pkcs12StoreBuilder().Build();
                using (MemoryStream ms = new MemoryStream(certificates))
                {
                    // A null password throws at this point and surfaces through the general catch
                    // as CertificateException.
                    certificateStore.Load(ms, password.ToCharArray());
                }

                // An empty store goes to the else branch. Its CertificateException is caught by
                // the general handler below, so the error is logged twice and callers see the
                // generic load message.
                if (certificateStore.Count > 0)
                {
                    filePath = Path.GetTempFileName();

                    using (TextWriter textWriter = new StreamWriter(filePath))
                    {
                        PemWriter pemWriter = new PemWriter(textWriter);
                        // For each alias, the chain certificates are written first and then that
                        // alias's private key, so the file holds chain-then-key groups in alias
                        // order.
                        foreach (string alias in certificateStore.Aliases)
                        {
                            X509CertificateEntry[] chains = certificateStore.GetCertificateChain(alias.ToString());
                            // An alias without a chain is skipped entirely, including any key
                            // stored under it.
                            if (chains != null)
                            {
                                if (chains.Length > 0)
                                {
                                    foreach (X509CertificateEntry chain in chains)
                                    {
                                        Org.BouncyCastle.X509.X509Certificate x509Certificate = chain.Certificate;
                                        pemWriter.WriteObject(new MiscPemGenerator(x509Certificate));
                                    }
                                }

                                AsymmetricKeyEntry bagAttribute = certificateStore.GetKey(alias.ToString());
                                if (bagAttribute != null)
                                {
                                    AsymmetricKeyParameter privateKey = bagAttribute.Key;
                                    pemWriter.WriteObject(privateKey);
                                }
                            }
                        }
                        pemWriter.Writer.Flush();
                        pemWriter.Writer.Close();
                    }
                }
                else
                {
                    string message = "No X.509 certificates or private keys found in PKCS#12 container.";
                    _log.Error($"[{_uniqueLogId}]{nameof(CertificateConverter)}.{nameof(ConvertPfxToPemFile)} - {message}");
                    throw new CertificateException(message);
                }
            }
            catch (IOException e)
            {
                // filePath is still null if the failure happened before the temp file was created;
                // SafeDeleteFile swallows the resulting delete error.
                SafeDeleteFile(filePath);
                // I/O failures are reported as fatal to the plugin rather than as a bad
                // certificate.
                throw new FatalPluginMonitorException(SnoMonitorPlugin.MonitorName, "Fatal Error: while converting PFX to PEM file.", e);
            }
            catch (Exception e)
            {
                SafeDeleteFile(filePath);
                string message = "There is some problem loading the certificate(s).";
                _log.Error($"[{_uniqueLogId}]{nameof(CertificateConverter)}.{nameof(ConvertPfxToPemFile)} - {message}{Environment.NewLine}{e}");
                // The original exception is logged but is not attached to the thrown
                // CertificateException.
                throw new CertificateException(message);
            }
            return filePath;
        }

        public void Initialize(string uniqueLogId)
        {
            _uniqueLogId = uniqueLogId;
        }

        /// <summary>
        /// Best-effort cleanup: any exception from File.Delete, including one for a null path, is
        /// discarded.
        /// </summary>
        private void SafeDeleteFile(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch
            {

            }
        }
    }
}
