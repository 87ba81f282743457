/*
 * Wraps an already connected TCP stream in an SSL/TLS stream, runs the client-side handshake and
 * measures how long it takes. GetDataStream replaces the base client's hook and hands the work to
 * SafeNegotiateAndTimeSecureConnection, which returns the handshake time frame, the SSL stream and
 * a message key. Failures during the handshake are caught and turned into message keys instead of
 * being thrown. The stream is passed on only when no message was set, and the handshake time goes
 * into the connect result either way.
 */
using System;
using System.Linq;
using System.Net.Security;
using System.Threading;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Helpers
{
    /// <summary>
    /// Secure variant of the TCP client; only the creation of the data stream differs from its
    /// base.
    /// </summary>
    internal class PortSecureTcpClient : PortTcpClient
    {
        /// <summary>
        /// The same provider is also passed to the base constructor, which uses it to create the
        /// TCP client.
        /// </summary>
        private readonly ISocketServicesProvider _socketServicesProvider;
        private readonly ITimingProvider _timingProvider;

        public PortSecureTcpClient(ISocketServicesProvider socketServicesProvider, ITimingProvider timingProvider) :
            base(socketServicesProvider)
        {
            _socketServicesProvider = socketServicesProvider;
            _timingProvider = timingProvider;
        }

        protected override Tuple<ClientConnectResult, IStream> GetDataStream(ITcpClient client, string hostName, PortMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken)
        {           
            // Item1 is the handshake time frame, Item2 the SSL stream and Item3 the message key,
            // which is null when the handshake succeeded.
            var result = SafeNegotiateAndTimeSecureConnection(client, hostName, sessionPolicy, cancellationToken);
            var handshake = result.Item1;           

            var resultMessage = string.Empty;
            IStream dataStream = null;
            // On failure dataStream stays null. PortTcpClient.Connect then stores null, so any
            // later Send, Receive or DataAvailable call throws NotSupportedException.
            if (string.IsNullOrEmpty(result.Item3))
            {
                dataStream = result.Item2;
            }
            else
            {
                resultMessage = result.Item3;
            }

            // The handshake time is reported even when the handshake failed, together with the
            // failure message.
            return Tuple.Create(ClientConnectResult.Create().With(resultMessage, handshake), dataStream);
        }

        private Tuple<TimeFrame, ISslStream, string> SafeNegotiateAndTimeSecureConnection(ITcpClient client, string hostName, PortMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken)
        {
            string resultMessage = null;
            ISslStream dataStream = null;

            // The start timestamp is taken before the try block, so the time frame also covers
            // attempts that end in an exception.
            var sw_s = _timingProvider.GetTimestamp();
            try
            {                
                cancellationToken.ThrowIfCancellationRequested();

                // The inner stream is asked to stay open when the SSL stream is disposed.
                // PortTcpClient.Dispose disposes the TCP client and the data stream on their own.
                dataStream = _socketServicesProvider.CreateSslStream(
                    innerStream: client.GetStream(),
                    leaveInnerStreamOpen: true,
                    userCertificateSelectionCallback: new LocalCertificateSelectionCallback(
                        (sender, targetHost, localCertificates, remoteCertificate, acceptableIssuers) =>
                        {
                            // Cancellation is checked here and inside the loop, because the
                            // synchronous AuthenticateAsClient call is not given the token.
                            cancellationToken.ThrowIfCancellationRequested();

                            // Selection order: the first local certificate whose Issuer matches
                            // one of the server's acceptable issuers, otherwise the first local
                            // certificate, otherwise null. For example, with acceptable issuers
                            // ["CN=A"] and local certificates issued by CN=B and CN=A, the second
                            // certificate is returned.
                            if (acceptableIssuers != null &&
                                acceptableIssuers.Length > 0 &&
                               localCertificates != null &&
                               localCertificates.Count > 0)
                            {
                                foreach (var certificate in localCertificates)
                                {
                                    cancellationToken.ThrowIfCancellationRequested();

                                    var issuer = certificate.Issuer;
                                    // Array.IndexOf compares strings with the default,
                                    // case-sensitive equality, so the issuer text must match
                                    // exactly.
                                    if (Array.IndexOf(acceptableIssuers, issuer) != -1)
                                    {
                                        return certificate;
                                    }
                                }
                            }

                            if (localCertificates != null &&
                            localCertificates.Count > 0)
                            {
                                return localCertificates[0];
                            }

                            return null;
                        }),
                    userCertificateValidationCallback: new RemoteCertificateValidationCallback(
                        (sender, cert, chain, sslPolicyErrors) =>
                        {
                            // The server certificate is accepted when the policy ignores SSL
                            // errors or when no policy errors were reported.
                            return sessionPolicy.IgnoreSslErrors || sslPolicyErrors == SslPolicyErrors.None;
                        }),
                    encryptionPolicy: sessionPolicy.EncryptionPolicy);

                var clientCertificates = sessionPolicy.Certificates;

                // Runs the handshake synchronously, using the policy's client certificates,
                // allowed protocols and revocation-check setting.
                dataStream.AuthenticateAsClient(hostName, clientCertificates, sessionPolicy.SecureProtocols, sessionPolicy.SecureCheckCertificateRevocation);
            }            
            catch (AuthenticationException)
            {
                // Each kind of failure becomes a fixed message key rather than an exception.
                resultMessage = "common.results.error.secure-authentication-failure";                
            }
            catch (AggregateException ex) when (ex.InnerExceptions.Any(inner => inner.GetType() == typeof(OperationCanceledException)))
            {
                // This filter matches only inner exceptions whose exact type is
                // OperationCanceledException. Derived types such as TaskCanceledException fail the
                // filter and fall through to the general handler.
                resultMessage = "common.results.error.other.too-much-time";
            }
            catch (OperationCanceledException)
            {
                resultMessage = "common.results.error.other.too-much-time";
            }
            catch (Exception)
            {
                // Any other failure, including an error while creating the stream, gets the
                // generic key.
                resultMessage = "common.results.error.unknown-internal-failure";
            }

            // The stream is returned even when authentication threw after it was created.
            // GetDataStream drops it in that case because a message is set.
            return Tuple.Create(new TimeFrame(sw_s, _timingProvider.GetTimestamp()) , dataStream, resultMessage);
        }        
    }
}
