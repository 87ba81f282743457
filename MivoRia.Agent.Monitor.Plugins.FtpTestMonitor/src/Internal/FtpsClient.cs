/*
 * Connects to an FTP server over TLS and times both the full connection and its TLS part. The
 * constructor swaps in a secure FluentFTP client from the factory, sends its log output to
 * OnLogEvent and hooks certificate validation, which honours the policy's IgnoreSslErrors flag.
 * Connect chooses the implicit or explicit sequence from the client's encryption mode. It records
 * the timings into the connect result on success or failure, and logs that result in both cases.
 */
namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Internal
{
    using System;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using FluentFTP;
    using Agent.Domain.ValueTypes.Time;
    using Entities;
    using Enums;
    using Interfaces;
    using Libraries.ProxyProvider;
    using Monitor.Sdk.Interfaces;
    using Monitor.Sdk.Tools;

    internal class FtpsClient : FtpClient
    {
        public delegate TimeFrame FunctionPicker();
        private readonly bool IgnoreSslErrors;
        
        public FtpsClient(
            Uri url,
            ILog loggerServices,
            ITimingProvider timingProvider,
            FtpMonitorTestSessionPolicy sessionPolicy,
            EncryptionMode encryptionMode,
            IBufferGeneratorFactory bufferGeneratorFactory,
            IFtpProxyProvider proxyProvider,
            IFtpClientFactory ftpClientFactory)
            : base(
                url,
                loggerServices,
                timingProvider,
                sessionPolicy,
                bufferGeneratorFactory,
                proxyProvider,
                null)
        {
            // The base constructor receives null for the client, so the secure client created here
            // is the one the base class works with.
            _ftpClient = ftpClientFactory.CreateFtpSecureClient(url, sessionPolicy, proxyProvider, encryptionMode);
            ((FluentFTP.FtpClient)_ftpClient).OnLogEvent = OnLogEvent;
            _ftpClient.ValidateCertificate += OnValidateCertificate;
            // Read by OnValidateCertificate while connecting, which happens only after
            // construction has finished.
            IgnoreSslErrors = sessionPolicy.IgnoreSslErrors;
        }

        protected override void Connect(IFtpClient client, FtpConnectResult ftpConnectResult, CancellationToken cancellationToken)
        {
            Timestamp timestampBeforeFtpConnect = Timestamp.Invalid;
            TimeFrame ftpTiming = TimeFrame.Invalid;
            TimeFrame sslTiming = TimeFrame.Invalid;

            // Local function so that both connection modes return their TLS span through one path
            // into sslTiming.
            TimeFrame func()
            {
                if (client.EncryptionMode == FtpEncryptionMode.Implicit)
                {
#pragma warning disable 8602
                    sslTiming = ExecuteImplicit(client);
#pragma warning restore 8602
                }
                else
                {
#pragma warning disable 8602
                    sslTiming = ExecuteExplicit(client);
#pragma warning restore 8602
                }

                return sslTiming;
            }

            try
            {
                ValidationHelper.VerifyArgument(client, nameof(client));
                // ftpTiming spans the whole sequence with TLS included; for example, a start at
                // 100 and an end at 160 give a frame of 60 units, and sslTiming lies inside that
                // frame.
                timestampBeforeFtpConnect = _timingProvider.GetTimestamp();
                sslTiming = func();
                ftpTiming = new TimeFrame(timestampBeforeFtpConnect, _timingProvider.GetTimestamp());
                ftpConnectResult.With(null, ftpTiming, sslTiming);
            }
            catch
            {
                // On failure only the total elapsed time is recorded and the exception is
                // rethrown. If VerifyArgument was what threw, the frame's begin is still
                // Timestamp.Invalid.
                ftpTiming = new TimeFrame(timestampBeforeFtpConnect, _timingProvider.GetTimestamp());
                ftpConnectResult.With(null, ftpTiming);
                throw;
            }
            finally
            {
                // Runs on success and failure alike, after the result has received its timings.
                ftpConnectResult.Log(_ftpTransactionData, _verboseLogData);
            }
        }

        /// <summary>
        /// In explicit mode the TLS span covers only the explicit connection step, which comes
        /// after handshake and server detection. Authentication and end-of-connection fall outside
        /// the span.
        /// </summary>
        private TimeFrame ExecuteExplicit(IFtpClient client)
        {
            client.ConnectFtpSecureSetupConnection();
            client.ConnectFtpSecureSetSocketOption();
            client.ConnectFtpSecureHandshake();
            client.ConnectFtpSecureDetectFtpServer();
            var timestampBefore = _timingProvider.GetTimestamp();
            client.ConnectFtpSecureExplicitConnection();
            var sslTiming = new TimeFrame(timestampBefore, _timingProvider.GetTimestamp());
            client.ConnectFtpSecureAuthentication();
            client.ConnectFtpSecureEndConnection();
            return sslTiming;
        }

        /// <summary>
        /// In implicit mode TLS is timed right after socket setup and before handshake and server
        /// detection. Those steps therefore run after the TLS span, not before it as in explicit
        /// mode.
        /// </summary>
        private TimeFrame ExecuteImplicit(IFtpClient client)
        {
            client.ConnectFtpSecureSetupConnection();
            client.ConnectFtpSecureSetSocketOption();
            var timestampBefore = _timingProvider.GetTimestamp();
            client.ConnectFtpSecureImplicitConnection();
            var sslTiming = new TimeFrame(timestampBefore, _timingProvider.GetTimestamp());
            client.ConnectFtpSecureHandshake();
            client.ConnectFtpSecureDetectFtpServer();
            client.ConnectFtpSecureAuthentication();
            client.ConnectFtpSecureEndConnection();
            return sslTiming;
        }

        private void OnValidateCertificate(FluentFTP.FtpClient control, FtpSslValidationEventArgs e)
        {
            // The certificate is accepted outright when the policy ignores TLS errors or when it
            // has no policy errors at all.
            if (IgnoreSslErrors || e.PolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                e.Accept = true;
                return;
            }

            // Only chain errors may be excused below; a name mismatch or a missing certificate is always rejected
            if ((e.PolicyErrors & ~System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != System.Net.Security.SslPolicyErrors.None)
            {
                e.Accept = false;
                return;
            }

            // This code is to skip revocation check
            bool invalidCert = false;

            // Only chain errors remain at this point. Each status of each chain element is
            // checked: RevocationStatusUnknown sets Accept to true, and any other status sets it
            // to false and ends the check. A chain therefore passes only if every status it
            // carries is revocation-unknown. With a null chain, or elements that carry no
            // statuses, Accept is not set here.
            if (e.Chain != null)
            {
                // Loop through certificate chain
                foreach (X509ChainElement ChainElements in e.Chain.ChainElements)
                {
                    // Loop through cert status
                    foreach (X509ChainStatus status in ChainElements.ChainElementStatus)
                    {
                        // Bypass if failure is due to revocation status
                        if (status.Status == X509ChainStatusFlags.RevocationStatusUnknown)
                        {
                            e.Accept = true;
                        }
                        else
                        {
                            e.Accept = false;
                            invalidCert = true;
                            // The break leaves only the inner loop; the invalidCert check that
                            // follows is what returns from the method.
                            break;
                        }
                    }

                    if (invalidCert)
                        return;
                }
            }
        }
    }
}
