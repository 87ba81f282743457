/*
 * Runs an SSL/TLS test either against a live URL or against certificates already supplied in the
 * policy, and records timings, certificate fields and error codes in the current metric. On the
 * live path, Get forces the https scheme and DoGet resolves the host, connects over TCP and
 * negotiates TLS. Each phase is timed and returns a tuple of timing, result, error code and
 * exception, so a failure becomes an error code rather than an exception. The handshake's
 * validation callback fills _harvestedSsl, and StoreHarvestedCertificateDetails passes that data
 * to the platform-specific sslDataProvider and copies it into the metric. On the add-on path, no
 * connection is made: a chain is built and stored for each listed URL. Status codes from the
 * chain, pinning and signature checks are grouped under certificate names through AddStatusCode.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Common.Core.Extensions;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Common.Core.Utility;
using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;

namespace MivoRia.Agent.Monitor.Plugins.SslTestMonitor
{
    /// <summary>
    /// Per-run state lives in instance fields: sslDataProvider and _harvestedSsl are overwritten
    /// during each Get and read afterwards. For that reason one instance should run one Get at a
    /// time.
    /// </summary>
    internal class MonitorTestSession : TestSessionBase
    {
        /// <summary>
        /// DoGet fetches this on every live run, while ReadCertificateDetails fetches it only when
        /// it is still null. DoGet treats a null result as an unknown host platform and stops
        /// before the handshake.
        /// </summary>
        private ISslDataProvider sslDataProvider;

        /// <summary>
        /// True only when the policy has at least one add-on entry. A null list and an empty list
        /// both lead to the live network path.
        /// </summary>
        private bool IsAddOn
        {
            get { return Policy.AddOnCertificates != null && Policy.AddOnCertificates.Count > 0; }
        }

        /// <summary>
        /// Filled by the remote certificate validation callback during AuthenticateAsClient and
        /// read afterwards by StoreHarvestedCertificateDetails.
        /// </summary>
        private class SslCertificateDetails
        {
            public X509Certificate2 Certificate { get; set; }
            public X509Certificate2Collection ChainElements { get; set; }
            public SslPolicyErrors SslPolicyErrors { get; set; }
        }

        /// <summary>
        /// DoGet replaces this before each handshake. If the callback never runs, Certificate stays
        /// null and StoreHarvestedCertificateDetails stores nothing.
        /// </summary>
        private SslCertificateDetails _harvestedSsl = new SslCertificateDetails();
        /// <summary>
        /// Static, so it is shared by all sessions and set by the first one constructed. The
        /// methods below log through Log instead.
        /// </summary>
        private static Sdk.Interfaces.ILog _log;

        /// <summary>
        /// Each phase starts as Invalid, so a phase that never ran is reported as invalid rather
        /// than as a zero duration. For example, after a DNS failure the connect and SSL timings
        /// stay invalid.
        /// </summary>
        private class Timing
        {
            public TimeFrame DnsTiming { get; set; } = TimeFrame.Invalid;
            public TimeFrame ConnectTiming { get; set; } = TimeFrame.Invalid;
            public TimeFrame SslTiming { get; set; } = TimeFrame.Invalid;
        }

        public MonitorTestSession(MonitorContext context) : base(context)
        {
            // The null check means only the first session to be constructed assigns the shared
            // logger.
            if (_log == null)
            {
                _log = context.LoggerServices.GetLogger(GetType());
            }
        }

        public override Domain.Entities.ITestResults EndSession()
        {
            return base.EndSession();
        }

        /// <summary>
        /// The whole operation is timed as one frame and stored as the step timing. On the add-on
        /// path the url argument is not used at all.
        /// </summary>
        public override void Get(Uri url)
        {
            // TimeFrame
            TimeFrame measuredTime = TimeFrame.Invalid;

            if (IsAddOn)
            {
                measuredTime = Context.TimingProvider.TimeExecution(() =>
                {
                    ReadCertificateDetails();
                });
            }
            else
            {
                // In case a nonstandard URI is being used
                Uri recoveredUri = UriSchemeRecover(url);

                // TimeFrame
                measuredTime = Context.TimingProvider.TimeExecution(() =>
                {
                    // Runs against the rewritten https URI, so DoGet and the metric see the
                    // recovered scheme, not the caller's.
                    DoGet(recoveredUri);
                });
            }

            CurrentStep.StepTiming = measuredTime;
        }

        /// <summary>
        /// The phases run strictly in sequence: each one starts only if the previous one produced
        /// no exception, so the first failure decides the error code. The finally block always
        /// writes host, address, port, timings and any error code to the current metric.
        /// </summary>
        private void DoGet(Uri url)
        {
            // Having a wonky day
            string errorCode = null;
            Exception anException = null;

            // DNS resolution output
            IPAddress ipAddress = null;

            // Operation times
            var timing = new Timing();

            // TCP client connection we pass to SslStream (don't dispose/close TcpClient - prefer Stream could have side effects...
            ITcpClient tcpClient = null;

            // For determining the host platform
            MonitorHostPlatformHelper monitorHostPlatformHelper = new MonitorHostPlatformHelper();

            // ensure try-catch-finally
            try
            {
                // The finally block reads CurrentMetric, so CurrUrl, AddStep and AddMetric come
                // first inside the try.
                CurrUrl = url;
                AddStep();
                AddMetric();
                // DnsSafeHost is passed instead of Host so that an IPv6 literal reaches the
                // resolver without its square brackets.
                var resolveHostResult = SafeTimedResolveHost(url.DnsSafeHost);
                timing.DnsTiming = resolveHostResult.Item1;
                ipAddress = resolveHostResult.Item2;
                // A non-null exception is what signals failure; the error code in Item3 is used
                // only in that case.
                anException = resolveHostResult.Item4;


                if (anException != null)
                {
                    Log.Debug(string.Format(CultureInfo.InvariantCulture,
                        "{0}.{1} - ({2}) Exception: {3}",
                        nameof(SslTestMonitor), nameof(DoGet), CurrentUrl, anException));
                    errorCode = resolveHostResult.Item3;
                }
                else
                {
                    // On success ipAddress is the resolved address; the host name is still passed
                    // on, although only the endpoint is used for connecting.
                    var connectAndTimeResult = SafeCreateAndConnectTcpClient(url.DnsSafeHost, ipAddress,
                        new InternetPort(url.Port));
                    timing.ConnectTiming = connectAndTimeResult.Item1;
                    tcpClient = connectAndTimeResult.Item2;
                    anException = connectAndTimeResult.Item4;

                    if (anException != null)
                    {
                        errorCode = connectAndTimeResult.Item3;
                    }
                    else
                    {
                        // The provider is fetched only after the TCP connection succeeds, and it
                        // is fetched anew on every live run.
                        sslDataProvider = monitorHostPlatformHelper.GetHostPlatform(Policy, Log);

                        if (sslDataProvider == null)
                        {
                            errorCode = "cp-ssl.results.error.unknown-host-platform";
                        }
                        else
                        {
                            // A fresh holder for this handshake, so details captured on an earlier
                            // run can't leak into this one.
                            _harvestedSsl = new SslCertificateDetails();
                            var negotiateAndTimeResult = SafeNegotiateAndTimeSecureConnection(tcpClient, url.DnsSafeHost);
                            timing.SslTiming = negotiateAndTimeResult.Item1;
                            // This runs even when the handshake failed, because the callback may
                            // already have captured the server certificate. That lets a failed
                            // handshake still report certificate data alongside its error code.
                            StoreHarvestedCertificateDetails();

                            anException = negotiateAndTimeResult.Item3;

                            if (anException != null)
                            {
                                errorCode = negotiateAndTimeResult.Item2;
                            }
                        }
                    }
                }
            }
            catch (Exception caughtException)
            {
                errorCode = "common.results.error.unknown-failure";
                anException = caughtException;
            }
            finally
            {
                var currMetric = CurrentMetric;
                currMetric.Url = url;
                var hasError = errorCode != null;
                // HostName is written only when there is an error code, or when DNS finished with
                // valid timing and an address.
                var hasValidResults = !timing.DnsTiming.IsInvalid && ipAddress != null;
                if (hasError || hasValidResults)
                {
                    currMetric.HostName = url.DnsSafeHost;
                }
                currMetric.Address = ipAddress;
                currMetric.Port = new InternetPort(url.Port);

                // IsValid is only ever set to false here; on success it is left to
                // StoreCertificateData, which derives it from the status codes.
                if (hasError)
                {
                    currMetric.ErrorCode = errorCode;
                    currMetric.IsValid = false;
                }

                currMetric.DnsTiming = timing.DnsTiming;
                currMetric.ConnectTiming = timing.ConnectTiming;
                currMetric.SslTiming = timing.SslTiming;

                // The client is closed here so the socket is released on every exit path,
                // including after a failed handshake.
                if (tcpClient != null)
                {
                    tcpClient.Close();
                    tcpClient = null;
                }
            }
        }

        /// <summary>
        /// Returns timing, address, error code and exception. C# evaluates arguments left to right,
        /// so TimeExecution runs first and the captured locals are read only after it returns. This
        /// relies on the action having run synchronously by then.
        /// </summary>
        private Tuple<TimeFrame, IPAddress, string, Exception> SafeTimedResolveHost(string hostNameOrAddress)
        {
            string errorCode = null;
            Exception theException = null;
            IPAddress ipAddress = null;

            return Tuple.Create(Context.TimingProvider.TimeExecution(() =>
                    {
                        try
                        {
                            // Only the address (Item2) of the provider's result is kept. Its own
                            // timing is discarded in favour of the outer measurement, which also
                            // includes the exception handling.
                            ipAddress = Context.DnsProvider.TimedResolveHost(hostNameOrAddress,
                                    Policy.DnsAddressSelectionStrategy).Item2;
                        }
                        catch (ArgumentNullException e)
                        {
                            errorCode = "common.results.error.missing-host-name-or-address";
                            theException = e;
                        }
                        catch (ArgumentOutOfRangeException rangeException)
                        {
                            errorCode = "common.results.error.host-name-too-long";
                            theException = rangeException;
                        }
                        catch (ArgumentException argumentException)
                        {
                            errorCode = "common.results.error.invalid-host-name";
                            theException = argumentException;
                        }
                        catch (SocketException socketException)
                        {
                            errorCode = "common.results.error.dns-resolution-failure";
                            theException = socketException;
                        }
                        catch (Exception anotherException)
                        {
                            errorCode = "common.results.error.unknown-internal-failure";
                            theException = anotherException;
                        }
                    }),
                    ipAddress, errorCode, theException);
        }

        /// <summary>
        /// The endpoint is built before the timed try block. A null address or an out-of-range port
        /// therefore throws straight to DoGet's catch and is reported as an unknown failure.
        /// </summary>
        private Tuple<TimeFrame, ITcpClient, string, Exception> SafeCreateAndConnectTcpClient(string hostNameOrAddress, IPAddress address, InternetPort port)
        {
            string errorCode = null;
            Exception theException = null;

            var endpoint = new IPEndPoint(address, (int)port);
            ITcpClient tcpClient = null;

            return Tuple.Create(Context.TimingProvider.TimeExecution(() =>
                    {
                        try
                        {
                            // tcpClient is assigned before Connect. A client that fails to connect
                            // is still returned, so DoGet's finally closes it.
                            tcpClient = Context.SocketsProvider.CreateTcpClient();
                            tcpClient.Connect(endpoint);
                        }
                        catch (ArgumentOutOfRangeException argumentException)
                        {
                            errorCode = "common.results.error.unknown-connect-failure";
                            theException = argumentException;
                        }
                        catch (SocketException socketException)
                        {
                            // Only a timeout gets its own code; every other socket error is
                            // reported as an unknown connect failure.
                            if (socketException.SocketErrorCode == SocketError.TimedOut)
                            {
                                errorCode = "common.results.error.connect-timeout";
                            }
                            else
                            {
                                errorCode = "common.results.error.unknown-connect-failure";
                            }

                            theException = socketException;
                        }
                        catch (Exception anotherException)
                        {
                            errorCode = "common.results.error.unknown-internal-failure";
                            theException = anotherException;
                        }
                    }),
                    tcpClient, errorCode, theException);
        }

        /// <summary>
        /// Returns the handshake timing, error code and exception. A failure while creating the
        /// stream returns an Invalid timing, and no handshake is attempted.
        /// </summary>
        private Tuple<TimeFrame, string, Exception> SafeNegotiateAndTimeSecureConnection(ITcpClient tcpClient, string hostName)
        {
            RemoteCertificateValidationCallback callback =
                (sender_, cert_, chain_, sslPolicyErrors_) =>
                {
                    // The certificate and chain elements are copied into new objects so they
                    // remain usable after the handshake completes.
                    _harvestedSsl.Certificate = new X509Certificate2(cert_);
                    _harvestedSsl.ChainElements =
                        new X509Certificate2Collection(
                            GetCertificatesFromChainElements(chain_.ChainElements));
                    _harvestedSsl.SslPolicyErrors = sslPolicyErrors_;

                    // always return true to allow other analytics
                    return true;
                };

            // Chooses the client certificate. It prefers the first local certificate whose Issuer
            // string exactly equals an acceptable issuer, then the first local certificate, and
            // otherwise returns null. Example: local certificates [A issued by X, B issued by Y]
            // with acceptable [Y] returns B, while acceptable [Z] returns A.
            LocalCertificateSelectionCallback localCallback =
                (sender_, targetHost_, localCerts_, remoteCert_, acceptableIssuers_) =>
                {
                    if (acceptableIssuers_ != null &&
                        acceptableIssuers_.Length > 0 &&
                        localCerts_ != null &&
                        localCerts_.Count > 0)
                    {
                        // Use the first certificate that is from an acceptable issuer.
                        foreach (X509Certificate certificate in localCerts_)
                        {
                            string issuer = certificate.Issuer;
                            if (Array.IndexOf(acceptableIssuers_, issuer) != -1)
                                return certificate;
                        }
                    }
                    if (localCerts_ != null &&
                        localCerts_.Count > 0)
                        return localCerts_[0];
                    return null;
                };

            string errorCode = null;
            Exception theException = null;
            var timeFrame1 = TimeFrame.Invalid;
            ISslStream sslStream = null;
            X509Certificate2Collection certs = null;

            try
            {
                sslStream = Context.SocketsProvider.CreateSslStream(tcpClient.GetStream(), true, callback,
                        localCallback,
                        Policy.DefaultEncryptionPolicy);

                // The client certificates come straight from the policy and may be null or empty;
                // either way the local selection callback then returns null.
                certs = Policy.ClientCertificates;
            }
            catch (Exception badThings)
            {
                errorCode = "common.results.error.unknown-internal-failure";
                theException = badThings;
                return Tuple.Create(timeFrame1, errorCode, theException);
            }

            // Only AuthenticateAsClient is timed, so creating the stream is not included in the
            // SSL timing.
            timeFrame1 = Context.TimingProvider.TimeExecution(()
                => {
                    try
                    {
                        // The target host name, allowed protocols and revocation checking all come
                        // from the caller and the policy.
                        sslStream.AuthenticateAsClient(hostName, certs,
                            Policy.DefaultSecureProtocols, Policy.DefaultSecureCheckCertificateRevocation);
                    }
                    catch (AuthenticationException authException)
                    {
                        errorCode = "common.results.error.secure-authentication-failure";
                        theException = authException;
                    }
                    catch (IOException ioException)
                    {
                        errorCode = "cp-ssl.results.error.ssl-handshake-failed-with-the-server";
                        theException = ioException;
                    }
                    catch (System.ComponentModel.Win32Exception win32Exception)
                    {
                        errorCode = "cp-ssl.results.error.no-common-algorithm-between-client-and-server";
                        theException = win32Exception;
                    }
                    catch (Exception anotherException)
                    {
                        // A failure whose message contains this text is reported as an
                        // authentication failure. The captured certificate is cleared, so
                        // StoreHarvestedCertificateDetails stores nothing for this run.
                        if (anotherException.Message.Contains("Ssl error:10000069"))
                        {
                            errorCode = "common.results.error.secure-authentication-failure";
                            theException = anotherException;
                            _harvestedSsl.Certificate = null;
                        }
                        else
                        {
                            errorCode = "common.results.error.unknown-internal-failure";
                            theException = anotherException;
                        }
                    }

                });

            return Tuple.Create(timeFrame1, errorCode, theException);
        }

        /// <summary>
        /// Groups codes by key, keeping the order they were added and keeping duplicates. Example:
        /// ("site", "a") then ("site", "b") gives ["a", "b"] under "site".
        /// </summary>
        private void AddStatusCode(string key, string value)
        {
            if (CurrentMetric.StatusCodes.TryGetValue(key, out var lst))
            {
                lst.Add(value);
                return;
            }
            lst = new List<string> { value };
            CurrentMetric.StatusCodes[key] = lst;
        }

        /// <summary>
        /// Item2 true means the chain built successfully, so the weak-signature and pinning checks
        /// run. Otherwise the chain's status errors are recorded. The certification path is stored
        /// in both cases.
        /// </summary>
        private void AnalyzeCertificateBuildStatus(Tuple<X509Chain, bool> certBuildStatus)
        {
            if (certBuildStatus.Item2 == true)
            {
                CheckWeakSignatureAlgorithm(certBuildStatus.Item1);
                CheckCertificatePinning(certBuildStatus.Item1);
            }
            else
            {
                StoreCertificateChainErrors(certBuildStatus.Item1);
            }

            CurrentMetric.CertificationPath = GetCertificationPath(certBuildStatus.Item1);
        }

        private void BuildCertificateChain(X509Certificate certificate)
        {
            X509Certificate2 certificate2 = new X509Certificate2(certificate);
            // Passing null means no extra certificates are supplied, unlike the add-on and
            // harvested paths, which pass a collection.
            sslDataProvider.BuildCertificateChain(CurrentMetric, certificate2, null);
        }

        /// <summary>
        /// Both pinning lookups always run, so both fill their Actual lists, but at most one code
        /// is added. When both fail, only the combined code is added. A check whose pinned list in
        /// the policy is null counts as found. Codes are keyed by the name of element 0, which in
        /// an X509Chain is the end-entity certificate.
        /// </summary>
        private void CheckCertificatePinning(X509Chain chain)
        {
            X509Certificate2Collection certificates = GetCertificatesFromChainElements(chain.ChainElements);

            bool certificateFound = IsPinnedCertificatesFound(certificates);
            bool publicKeyFound = IsPinnedPublicKeysFound(certificates);

            // Example: with PinnedThumbprints null and PinnedPublicKeys set but not matched, only
            // pinned-publickey-not-found is added.
            if ((certificateFound == false) && (publicKeyFound == false))
            {
                AddStatusCode(GetCertificateName(certificates[0]), "cp-ssl.results.error.both-pinned-certificate-and-pinned-publickey-not-found");
                return;
            }
            if (certificateFound == false)
            {
                AddStatusCode(GetCertificateName(certificates[0]), "cp-ssl.results.error.pinned-certificate-not-found");
                return;
            }
            if (publicKeyFound == false)
            {
                AddStatusCode(GetCertificateName(certificates[0]), "cp-ssl.results.error.pinned-publickey-not-found");
            }
        }

        /// <summary>
        /// The last chain element is skipped. A chain with one element is not checked at all.
        /// </summary>
        private void CheckWeakSignatureAlgorithm(X509Chain chain)
        {
            if (chain.ChainElements.Count > 1)
            {
                // Every certificate except the last one in the chain
                for (int index = 0; index < chain.ChainElements.Count - 1; index++)
                {
                    // Check weak signature
                    X509Certificate2 certificate = chain.ChainElements[index].Certificate;

                    // The friendly name is uppercased before the prefix test, so only uppercase
                    // entries in OldAlgorithms can ever match. One code is added per matching
                    // certificate, under that certificate's own name.
                    bool exist = Constants.OldAlgorithms.Any(s => certificate.SignatureAlgorithm.FriendlyName.ToUpper().StartsWith(s));

                    if (exist == true)
                    {
                        AddStatusCode(GetCertificateName(certificate), "cp-ssl.results.error.the-certificate-chain-contains-a-certificate-signed-using-weak-algorithm");
                    }
                }
            }
        }

        /// <summary>
        /// Copies each element's certificate into a new collection, keeping chain order from
        /// element 0 onward.
        /// </summary>
        private X509Certificate2Collection GetCertificatesFromChainElements(X509ChainElementCollection chainElements)
        {
            X509Certificate2Collection certificates = new X509Certificate2Collection();

            foreach (X509ChainElement entry in chainElements)
            {
                X509Certificate2 certificate2 = new X509Certificate2(entry.Certificate);
                certificates.Add(certificate2);
            }

            return certificates;
        }

        private string GetCertificateName(X509Certificate certificate)
        {
            X509Certificate2 certificate2 = new X509Certificate2(certificate);
            return GetCertificateName(certificate2);
        }

        /// <summary>
        /// A null certificate yields "NoCertificate", the same key StoreHarvestedCertificateDetails
        /// uses when the server sent no certificate.
        /// </summary>
        private string GetCertificateName(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                return "NoCertificate";
            }

            string certificateName = string.Empty;

            // SimpleName usually gives the subject's common name. When that is empty, the full
            // Subject string is used instead.
            certificateName = certificate.GetNameInfo(X509NameType.SimpleName, false);

            if (string.IsNullOrEmpty(certificateName))
            {
                certificateName = certificate.Subject;
            }

            return certificateName;
        }

        /// <summary>
        /// Lists certificate names in chain order from element 0. A null chain, or any exception
        /// while reading names, gives null; an empty chain gives an empty list.
        /// </summary>
        private List<string> GetCertificationPath(X509Chain certificateChain)
        {
            if (certificateChain == null)
            {
                return null;
            }

            List<string> certificationPath = null;

            try
            {
                certificationPath = new List<string>();

                foreach (X509ChainElement certificateStructure in certificateChain.ChainElements)
                {
                    certificationPath.Add(GetCertificateName(certificateStructure.Certificate));
                }
            }
            catch
            {
                return null;
            }

            return certificationPath;
        }

        /// <summary>
        /// A null pinned list counts as a pass, but an empty list can never match and so returns
        /// false. Thumbprints are recorded only up to and including the first match. Example: chain
        /// [leaf, intermediate, root] with the intermediate pinned records the leaf and the
        /// intermediate only.
        /// </summary>
        private bool IsPinnedCertificatesFound(X509Certificate2Collection hostCertificates)
        {
            bool result = true;

            if (Policy.PinnedThumbprints != null)
            {
                result = false;
                List<string> pinnedThumbprintsToUpper = Policy.PinnedThumbprints;

                foreach (var certificate in hostCertificates)
                {
                    var thumbprint = certificate.Thumbprint;
                    CurrentMetric.ActualThumbprints.Add(thumbprint);

                    // The comparison ignores case, so pinned thumbprints in lower case still match
                    // the certificate's thumbprint string.
                    if (pinnedThumbprintsToUpper.Contains(thumbprint, StringComparer.InvariantCultureIgnoreCase))
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Works like IsPinnedCertificatesFound, but compares a hash string of each certificate's
        /// raw public key bytes. A null list passes, an empty list fails, and recording stops at
        /// the first match.
        /// </summary>
        private bool IsPinnedPublicKeysFound(X509Certificate2Collection hostCertificates)
        {
            bool result = true;

            if (Policy.PinnedPublicKeys != null)
            {
                result = false;
                List<string> pinnedPublicKeys = Policy.PinnedPublicKeys;

                foreach (var certificate in hostCertificates)
                {
                    var publicKey = Common.Core.Utility.CertificateUtility.GetHashString(certificate.GetPublicKey());
                    CurrentMetric.ActualPublicKeys.Add(publicKey);

                    if (pinnedPublicKeys.Contains(publicKey, StringComparer.InvariantCultureIgnoreCase))
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rewrites each entry in place and returns the same list instance.
        /// </summary>
        private List<string> RemoveWhitespaceToUpper(List<string> list)
        {
            for (int index = 0; index < list.Count; index++)
            {
                list[index] = RemoveWhitespaceToUpper(list[index]);
            }

            return list;
        }

        private string RemoveWhitespaceToUpper(string str)
        {
            // Splitting with a null separator splits on whitespace, and RemoveEmptyEntries drops
            // the gaps. Example: " ab cd\t" becomes "ABCD".
            return string.Join("", str.Split((string[])null, StringSplitOptions.RemoveEmptyEntries)).ToUpper();
        }

        /// <summary>
        /// Flags without an entry here add no status code, even when they are set in a chain
        /// status.
        /// </summary>
        private static readonly IReadOnlyDictionary<X509ChainStatusFlags, string> X509ChainErrorCodeTable = new Dictionary<X509ChainStatusFlags, string>
        {
            { X509ChainStatusFlags.NotTimeValid, "cp-ssl.results.error.certificate-time-is-not-valid" },
            { X509ChainStatusFlags.NotTimeNested, "cp-ssl.results.error.ca-certificate-and-issued-certificate-validity-periods-are-not-nested" },
            { X509ChainStatusFlags.Revoked, "cp-ssl.results.error.certificate-is-revoked" },
            { X509ChainStatusFlags.NotSignatureValid, "cp-ssl.results.error.certificate-signature-is-invalid" },
            { X509ChainStatusFlags.NotValidForUsage, "cp-ssl.results.error.key-usage-is-not-valid" },
            { X509ChainStatusFlags.UntrustedRoot, "cp-ssl.results.error.certificate-chain-invalid-due-to-an-untrusted-root-certificate" },
            { X509ChainStatusFlags.RevocationStatusUnknown, "cp-ssl.results.error.certificate-revocation-status-could-not-be-determined" },
            { X509ChainStatusFlags.Cyclic, "cp-ssl.results.error.certificate-chain-could-not-be-build-due-to-cyclic" },
            { X509ChainStatusFlags.InvalidExtension, "cp-ssl.results.error.certificate-has-an-invalid-extension" },
            { X509ChainStatusFlags.InvalidPolicyConstraints, "cp-ssl.results.error.certificate-is-invalid-due-to-policy-constraints" },
            { X509ChainStatusFlags.InvalidBasicConstraints, "cp-ssl.results.error.certificate-is-invalid-due-to-invalid-basic-constraints" },
            { X509ChainStatusFlags.InvalidNameConstraints, "cp-ssl.results.error.certificate-is-invalid-due-to-invalid-name-constraints" },
            { X509ChainStatusFlags.HasNotSupportedNameConstraint, "cp-ssl.results.error.certificate-does-not-have-a-supported-name-constraint" },
            { X509ChainStatusFlags.HasNotDefinedNameConstraint, "cp-ssl.results.error.certificate-has-an-undefined-name-constraint" },
            { X509ChainStatusFlags.HasNotPermittedNameConstraint, "cp-ssl.results.error.certificate-has-an-impermissible-name-constraint" },
            { X509ChainStatusFlags.HasExcludedNameConstraint, "cp-ssl.results.error.certificate-is-invalid-because-a-certificate-has-excluded-a-name-constraint" },
            { X509ChainStatusFlags.PartialChain, "cp-ssl.results.error.certificate-chain-could-not-be-built-up-to-the-root-certificate" },
            { X509ChainStatusFlags.CtlNotTimeValid, "cp-ssl.results.error.certificate-trust-list-is-not-valid-because-of-an-invalid-time-value" },
            { X509ChainStatusFlags.CtlNotSignatureValid, "cp-ssl.results.error.certificate-trust-list-contains-an-invalid-signature" },
            { X509ChainStatusFlags.CtlNotValidForUsage, "cp-ssl.results.error.certificate-trust-list-is-not-valid-for-this-use" },
            { X509ChainStatusFlags.OfflineRevocation, "cp-ssl.results.error.the-online-certificate-revocation-list-the-X509-chain-relies-on-is-currently-offline" },
            { X509ChainStatusFlags.NoIssuanceChainPolicy, "cp-ssl.results.error.there-is-no-certificate-policy-extension-in-the-certificate" }
        };

        /// <summary>
        /// Every value of the flags enum is tested against the status bits, and each set flag that
        /// has a table entry adds one code under certificateName.
        /// </summary>
        private void ParseErrorStatusCodes(X509ChainStatus status, string certificateName)
        {
            foreach (X509ChainStatusFlags statusFlag in Enum.GetValues(typeof(X509ChainStatusFlags)))
            {
                // NoError is zero, and (x & 0) == 0 holds for every status, so it must be skipped
                // or it would match every time.
                if (statusFlag == X509ChainStatusFlags.NoError)
                    continue;

                // A chain status can combine several flags. For example, Status = NotTimeValid |
                // Revoked (1 | 4 = 5) adds two codes. A set flag without a key in
                // X509ChainErrorCodeTable adds no code.
                if ((status.Status & statusFlag) == statusFlag &&
                    X509ChainErrorCodeTable.TryGetValue(statusFlag, out var errorCode))
                {
                    AddStatusCode(certificateName, errorCode);
                }
            }
        }

        /// <summary>
        /// Adds one step for all entries and one metric per URL entry with certificates. Empty or
        /// null entries are logged and skipped without a metric. The first certificate of each list
        /// is treated as the leaf, and the whole list is passed on for chain building. Any
        /// exception stops the loop: later entries are not processed, and the current metric gets
        /// the unknown-failure code.
        /// </summary>
        private void ReadCertificateDetails()
        {
            MonitorHostPlatformHelper monitorHostPlatformHelper = new MonitorHostPlatformHelper();

            try
            {
                AddStep();
                foreach (var certKeyPair in Policy.AddOnCertificates)
                {
                    if (certKeyPair.Value == null || certKeyPair.Value.Count == 0)
                    {
                        Log.Info($"{nameof(SslTestMonitor)}.{nameof(ReadCertificateDetails)} - AddOnCertificates not found for Url ({certKeyPair.Key})");
                        continue;
                    }

                    CurrUrl = certKeyPair.Key;
                    AddMetric();

                    // Fetched once and reused for all entries; a null provider makes the
                    // BuildCertificateChain call throw into the catch below.
                    if (sslDataProvider == null)
                    {
                        sslDataProvider = monitorHostPlatformHelper.GetHostPlatform(Policy, Log);
                    }

                    X509Certificate2 leaf = certKeyPair.Value[0];

                    sslDataProvider.BuildCertificateChain(CurrentMetric, leaf, certKeyPair.Value);

                    StoreCertificateData(leaf);
                }
            }
            catch (Exception e)
            {
                CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                Log.Debug(string.Format(CultureInfo.InvariantCulture,
                    "{0}.{1} - AddOnCertificates error for Url ({2}){3}{4}",
                    nameof(SslTestMonitor), nameof(ReadCertificateDetails), CurrentUrl, Environment.NewLine, e));
            }
        }

        /// <summary>
        /// Every chain status is recorded under the name of element 0, so statuses that belong to
        /// intermediates also appear under the leaf's name.
        /// </summary>
        private void StoreCertificateChainErrors(X509Chain chain)
        {
            if (chain == null)
            {
                return;
            }

            foreach (var chainStatusFlags in chain.ChainStatus)
            {
                // Each chain status is both mapped to codes and logged with its raw flags and
                // status information.
                ParseErrorStatusCodes(chainStatusFlags, GetCertificateName(chain.ChainElements?[0]?.Certificate));

                string message = string.Format(CultureInfo.InvariantCulture,
                    "{0}.{1} - Certificate chain status ({2}) - Information ({3})"
                    , nameof(SslTestMonitor), nameof(StoreCertificateChainErrors),
                    chainStatusFlags.Status, 
                    chainStatusFlags.StatusInformation);

                Log.Info(message);
            }
        }

        private void StoreCertificateData(X509Certificate certificate)
        {
            X509Certificate2 certificate2 = new X509Certificate2(certificate);
            StoreCertificateData(certificate2);
        }

        private delegate void VoidDelegate();
        /// <summary>
        /// Try runs the delegate, swallows any exception and returns false. StoreCertificateData
        /// ignores the result, so a field that fails to read keeps its previous metric value and
        /// the remaining fields are still filled.
        /// </summary>
        private static class x509CertificateMetricUtils
        {
            public static bool Try(VoidDelegate v)
            {
                try
                {
                    v();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Field order matters. IsValid is computed from the status codes present at that point, so
        /// the missing-SAN code added further down does not affect it. The BouncyCastle parse is
        /// not wrapped in Try, so a parse failure propagates to the caller's catch.
        /// </summary>
        private void StoreCertificateData(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                return;
            }

            // The certificate version is stored as a byte; a version 3 certificate stores 3.
            x509CertificateMetricUtils.Try(() => CurrentMetric.VersionNumber = (byte)certificate.Version);
            x509CertificateMetricUtils.Try(() => CurrentMetric.SerialNumber = StringUtility.ConvertHexStringToByteArray(certificate.GetSerialNumberString()));
            x509CertificateMetricUtils.Try(() => CurrentMetric.SignatureAlgorithm = certificate.SignatureAlgorithm.FriendlyName);
            x509CertificateMetricUtils.Try(() => CurrentMetric.Issuer = certificate.Issuer);
            x509CertificateMetricUtils.Try(() => CurrentMetric.ValidFrom = certificate.NotBefore);
            x509CertificateMetricUtils.Try(() => CurrentMetric.ValidTo = certificate.NotAfter);
            x509CertificateMetricUtils.Try(() => CurrentMetric.Subject = certificate.Subject);
            x509CertificateMetricUtils.Try(() => CurrentMetric.PublicKey = certificate.GetPublicKey());

            Org.BouncyCastle.X509.X509Certificate bouncyCastleCertificate = new X509CertificateParser().ReadCertificate(certificate.RawData);

            // If the algorithm identifier has no parameters, the call throws and Try leaves the
            // field unchanged.
            x509CertificateMetricUtils.Try(() => CurrentMetric.PublicKeyParameters = bouncyCastleCertificate.CertificateStructure.SubjectPublicKeyInfo.AlgorithmID.Parameters.GetEncoded());

            x509CertificateMetricUtils.Try(() => CurrentMetric.IsValid = CurrentMetric.StatusCodes.Count == 0);
            x509CertificateMetricUtils.Try(() => CurrentMetric.Thumbprint = certificate.Thumbprint);

            // Extensions are stored before the subject alternative name check, which reads
            // CurrentMetric.SubjectAlternativeName after this call.
            sslDataProvider.StoreCertificateExtensions(certificate, CurrentMetric);

            if (string.IsNullOrEmpty(CurrentMetric.SubjectAlternativeName))
            {
                AddStatusCode(GetCertificateName(certificate), "cp-ssl.results.error.certificate-subject-alternative-name-missing");
            }

            // The policy lists are stored as they are, which may be null.
            CurrentMetric.ExpectedPublicKeys = Policy.PinnedPublicKeys;
            CurrentMetric.ExpectedThumbprints = Policy.PinnedThumbprints;
        }
        /// <summary>
        /// Returns early when the callback never ran or the certificate was cleared after the
        /// handshake. BuildCertificateChain runs before StoreCertificateData, so codes added by the
        /// chain build or the flag checks below count when IsValid is set.
        /// </summary>
        private void StoreHarvestedCertificateDetails()
        {
            if (_harvestedSsl.Certificate == null)
            {
                return;
            }

            try
            {
                sslDataProvider.BuildCertificateChain(CurrentMetric, _harvestedSsl.Certificate, _harvestedSsl.ChainElements);

                // These values are accessible in the AuthenticateAsClient method within the secure protocols loop, 
                // but the values stay null if an exception is caught as was occurring on Linux, hence the lambda
                // replacement/addition
                if (_harvestedSsl.SslPolicyErrors != SslPolicyErrors.None)
                {
                    // Only the name-mismatch and certificate-not-available flags map to codes
                    // here; any other policy error flags add nothing in this method.
                    if ((_harvestedSsl.SslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
                    {
                        AddStatusCode(GetCertificateName(_harvestedSsl.Certificate), "cp-ssl.results.error.certificate-common-name-invalid");
                    }
                    if ((_harvestedSsl.SslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
                    {
                        AddStatusCode("NoCertificate", "cp-ssl.results.error.no-certificates-found-at-this-resource");
                    }
                }

                StoreCertificateData(_harvestedSsl.Certificate);
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so DoGet continues, and the metric may
                // hold only the fields written before the failure.
                Log.Debug(string.Format(CultureInfo.InvariantCulture,
                    "{0}.{1} - internal error!{2}{3}",
                    nameof(SslTestMonitor), nameof(StoreHarvestedCertificateDetails), Environment.NewLine, e));
            }
        }

        private Uri UriSchemeRecover(Uri url)
        {
            var uriBuilder = new UriBuilder(url);
            uriBuilder.Scheme = "https";
            return uriBuilder.Uri;
        }
    
    }
}
