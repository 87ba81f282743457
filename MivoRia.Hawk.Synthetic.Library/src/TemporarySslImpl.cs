/*
 * Runs an SSL test for a legacy synthetic-node test definition through the newer test monitor,
 * then maps the monitor's results back into the legacy SslData object. RunSsl first turns the
 * test's settings into monitor capabilities, which carry pinning values taken from flags or from
 * manual post data. It then rebuilds the test URL as a URI whose scheme defaults to cp-ssl and
 * dispatches it through the shared container singleton's test director. The conversion reads typed
 * values from string-keyed dictionaries with GetResultData, chains the DNS, connect and handshake
 * time frames from the step's start, and translates string error keys into AvailableSslErrorCode
 * values through one lookup table. Any exception along that path is caught and becomes an SslData
 * that carries only an error code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MivoRia.Agent.Domain.ValueTypes;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Hosting;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Synthetic.Transaction;
using Newtonsoft.Json;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// This class really need to be glue code until the transition to the new Agent testing project is complete - it
    /// mostly adapts new data classes into old data classes on the assumption that we'll use the new data classes to do
    /// whatever we need to do with testing presently, but that we don't have the time to fully reproduce all of the
    /// complex behavior of the existing system.
    /// </summary>
    public static class TemporarySslImpl
    {
        /// <summary>
        /// Maps the monitor's string error keys to legacy codes. It is used both for the single
        /// waterfall error code and for each per-certificate status list. Both lookups use the
        /// dictionary's default case-sensitive string comparison, and a key not listed here becomes
        /// UnknownError. Several keys share one code, so the reverse mapping is not one-to-one.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, AvailableSslErrorCode> TemporarySslErrorsTable = new Dictionary<string, AvailableSslErrorCode>
        {
            // Incomplete Url
            { "common.results.error.missing-host-name-or-address", AvailableSslErrorCode.InvalidHost },
            { "common.results.error.host-name-too-long", AvailableSslErrorCode.InvalidHost },
            { "common.results.error.invalid-host-name", AvailableSslErrorCode.InvalidHost },
            { "common.results.error.dns-resolution-failure", AvailableSslErrorCode.InvalidHost },

            // URL appears valid, but either host is unreachable, or the response can't be processed (non https port).
            { "common.results.error.unknown-connect-failure", AvailableSslErrorCode.OtherConnectionFailed },
            { "common.results.error.secure-authentication-failure", AvailableSslErrorCode.OtherConnectionFailed },

            // Timeout
            { "common.results.error.connect-timeout", AvailableSslErrorCode.ConnectTimeout },

            // Invalid URL structure
            { "common.results.error.other.invalid-url", AvailableSslErrorCode.InvalidUrl },

            // SSL specific errors
            { "cp-ssl.results.error.ssl-handshake-failed-with-the-server", AvailableSslErrorCode.HandShakeFailed },
            { "cp-ssl.results.error.certificate-time-is-not-valid", AvailableSslErrorCode.TimeIsNotValid },
            { "cp-ssl.results.error.ca-certificate-and-issued-certificate-validity-periods-are-not-nested", AvailableSslErrorCode.X509CaCertAndIssuerCertTimeValidityIsNotNested },
            { "cp-ssl.results.error.certificate-is-revoked", AvailableSslErrorCode.X509CertificateIsRevoked },
            { "cp-ssl.results.error.certificate-signature-is-invalid", AvailableSslErrorCode.X509InvalidSignatureDataOrSignature},
            { "cp-ssl.results.error.key-usage-is-not-valid",AvailableSslErrorCode.KeyUsageIsNotValid},

            { "cp-ssl.results.error.certificate-chain-invalid-due-to-an-untrusted-root-certificate", AvailableSslErrorCode.X509ChainStatusUntrustedRoot },
            { "cp-ssl.results.error.certificate-revocation-status-could-not-be-determined", AvailableSslErrorCode.CertificateRevocationOffline },
            { "cp-ssl.results.error.certificate-chain-could-not-be-build-due-to-cyclic", AvailableSslErrorCode.X509ChainStatusCyclic },
            { "cp-ssl.results.error.certificate-has-an-invalid-extension", AvailableSslErrorCode.X509ChainStatusInvalidExtension },
            { "cp-ssl.results.error.certificate-is-invalid-due-to-policy-constraints", AvailableSslErrorCode.X509ChainStatusInvalidPolicyConstraints },
            { "cp-ssl.results.basic-constraints", AvailableSslErrorCode.X509ChainStatusInvalidBasicConstraints },
            { "cp-ssl.results.error.certificate-is-invalid-due-to-invalid-name-constraints", AvailableSslErrorCode.X509ChainStatusInvalidNameConstraints },
            { "cp-ssl.results.error.certificate-does-not-have-a-supported-name-constraint", AvailableSslErrorCode.X509ChainStatusHasNotSupportedNameConstraint},
            { "cp-ssl.results.error.certificate-has-an-undefined-name-constraint", AvailableSslErrorCode.X509ChainStatusHasNotDefinedNameConstraint },
            { "cp-ssl.results.error.certificate-has-an-impermissible-name-constraint", AvailableSslErrorCode.X509ChainStatusHasNotPermittedNameConstraint },
            { "cp-ssl.results.error.certificate-is-invalid-because-a-certificate-has-excluded-a-name-constraint", AvailableSslErrorCode.X509ChainStatusHasExcludedNameConstraint },
            { "cp-ssl.results.error.certificate-chain-could-not-be-built-up-to-the-root-certificate",AvailableSslErrorCode.X509ChainStatusPartialChain},
            { "cp-ssl.results.error.certificate-trust-list-is-not-valid-because-of-an-invalid-time-value",AvailableSslErrorCode.X509ChainStatusCtlNotTimeValid},
            { "cp-ssl.results.error.certificate-trust-list-contains-an-invalid-signature",AvailableSslErrorCode.X509ChainStatusCtlFalse},
            { "cp-ssl.results.error.certificate-trust-list-is-not-valid-for-this-use",AvailableSslErrorCode.X509ChainStatusCtlNotValidForUsage },
            { "cp-ssl.results.error.the-online-certificate-revocation-list-the-X509-chain-relies-on-is-currently-offline",AvailableSslErrorCode.X509ChainStatusOfflineRevocation},
            { "cp-ssl.results.error.there-is-no-certificate-policy-extension-in-the-certificate",AvailableSslErrorCode.X509ChainStatusNoIssuanceChainPolicy},
            { "cp-ssl.results.error.no-certificates-found-at-this-resource",AvailableSslErrorCode.SslRemoteCertificateNotFound},
            { "cp-ssl.results.error.the-certificate-chain-contains-a-certificate-signed-using-weak-algorithm",AvailableSslErrorCode.SslIncludesInsecureCertificateInChain},
            { "cp-ssl.results.error.certificate-common-name-invalid", AvailableSslErrorCode.CertificateCommonNameInvalid },
            { "cp-ssl.results.error.no-common-algorithm-between-client-and-server", AvailableSslErrorCode.NoCommonAlgorithmBetweenClientAndServer },
            { "cp-ssl.results.error.certificate-subject-alternative-name-missing", AvailableSslErrorCode.SubjectAlternativeNameMissing },
            { "cp-ssl.results.error.pinned-certificate-not-found", AvailableSslErrorCode.PinnedCertificateMissing },
            { "cp-ssl.results.error.pinned-publickey-not-found", AvailableSslErrorCode.PinnedPublicKeyMissing },
            { "cp-ssl.results.error.both-pinned-certificate-and-pinned-publickey-not-found", AvailableSslErrorCode.BothPinnedCertificateAndPublicKeyAreMissing },

            // For clients not providing platform particular error message
            { "common.results.error.unknown-internal-failure", AvailableSslErrorCode.UnknownError },
            { "common.results.error.unknown-failure", AvailableSslErrorCode.UnknownError },
        };

        /// <summary>
        /// Capabilities for an SSL run: the base class is built from the test, and this constructor
        /// then adds the pinned certificate and public-key lists under the cp-ssl keys.
        /// </summary>
        private class SslMonitorCapabilities : TestMonitorCapabilities
        {
            public SslMonitorCapabilities(SyntheticNodeTest test)
                : base(test)
            {
                if(test.DoEnforceCertificatePinning)
                {
                    // A null or zero-length thumbprint counts as missing. RunSsl catches this
                    // exception type, logs a warning that includes ex.Message, and returns
                    // UnknownError without running the test.
                    if((test.CertificateThumbprint?.Length ?? 0) <= 0)
                    {
                        throw new ArgumentNullException("EnforceCertificatePinning flag is set but the CertificateThumbprint is not supplied.");
                    }
                    // The thumbprint bytes are stored as a single hex string in a one-element
                    // list. The converter later reads the first element of a list under this same
                    // key name from the metrics.
                    Set("cp-ssl.pinned-thumbprints", new List<string> {StringUtility.ConvertByteArrayToHexString(test.CertificateThumbprint)});
                }

                if(test.DoEnforcePublicKeyPinning)
                {
                    // Same null-or-empty rule as the certificate thumbprint, with the same
                    // ArgumentNullException handling in RunSsl.
                    if((test.PublicKeyThumbprint?.Length ?? 0) <= 0)
                    {
                        throw new ArgumentNullException("EnforcePublicKeyPinning flag is set but the PublicKeyThumbprint is not supplied.");
                    }
                    Set("cp-ssl.pinned-public-keys", new List<string> { StringUtility.ConvertByteArrayToHexString(test.PublicKeyThumbprint) });
                }

                // Only manual tests with non-blank post data reach this. Because it runs after the
                // flag-driven Set calls, for a key set both ways the post-data list is the later
                // Set call.
                if (test.IsManualTest && !string.IsNullOrWhiteSpace(test.RequestPostData))
                {
                    SetRequestPostData(test.RequestPostData);
                }
            }

            /// <summary>
            /// Scans the post data one line at a time for the two case-insensitive prefixes and
            /// stores the comma-separated values that follow each prefix. Lines are split on '\n'
            /// only, but a trailing '\r' is removed by Trim. For example, "PinnedThumbprints:
            /// AB12,CD34" becomes " AB12" and "CD34": the entries themselves are not trimmed. If
            /// several lines carry the same prefix, each one makes its own Set call in line order.
            /// </summary>
            private void SetRequestPostData(string requestPostData)
            {
                string[] postDataLines = requestPostData.Split('\n');

                foreach (string postData in postDataLines)
                {
                    if (!string.IsNullOrWhiteSpace(postData))
                    {
                        if (postData.Trim().StartsWith(PinnedThumbprints, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Substring starts right after the prefix, measured on the trimmed
                            // line, so the prefix length lines up with the text that StartsWith
                            // matched.
                            string[] thumbPrints = postData.Trim().Substring(PinnedThumbprints.Length).Split(',');
                            Set("cp-ssl.pinned-thumbprints", thumbPrints.ToList());
                        }

                        if (postData.Trim().StartsWith(PinnedPublickeys, StringComparison.InvariantCultureIgnoreCase))
                        {
                            string[] thumbPrints = postData.Trim().Substring(PinnedPublickeys.Length).Split(',');
                            Set("cp-ssl.pinned-public-keys", thumbPrints.ToList());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matched against trimmed post-data lines ignoring case. The colon is part of the prefix
        /// and is cut off together with it.
        /// </summary>
        private const string PinnedThumbprints = "pinnedthumbprints:";
        private const string PinnedPublickeys = "pinnedpublickeys:";
        /// <summary>
        /// Appended by GetTruncatedData. Its length is taken out of the limit so the result still
        /// fits.
        /// </summary>
        private const string EllipsisMark = "...";

        /// <summary>
        /// Same as the three-argument overload, with the raw monitor results thrown away.
        /// </summary>
        public static SslData RunSsl(Logger log, SyntheticNodeTest test)
        {
            ITestResults resultsObj;
            return RunSsl(log, test, out resultsObj);
        }

        /// <summary>
        /// Returns legacy SslData and, through resultsObj, the raw monitor results. If an exception
        /// occurs before dispatch returns, resultsObj is null. If it occurs during conversion,
        /// resultsObj still holds the results while the returned SslData carries only an error
        /// code.
        /// </summary>
        public static SslData RunSsl(Logger log, SyntheticNodeTest test, out ITestResults resultsObj)
        {
            SslData sslData = null;
            var monitorResults = (ITestResults)null;

            try
            {
                // The order matters: capability construction can throw for missing pinning data
                // before any URL work or dispatch happens.
                ITestMonitorCapabilities testMonitorCapabilities = LegacyTestSettingsToMonitorCapabilities(test);
                Uri url = TestUrlToMonitorCanonicalUrl(test.Url);
                // The test runs through the shared container singleton. Its results are converted
                // only if the dispatch returns without throwing.
                monitorResults = TemporaryManualContainerSingleton.Instance.TestDirector.TemporaryDirectDispatchTest(url, testMonitorCapabilities);
                sslData = ConvertMonitorTestResultsToLegacyDataObject(monitorResults);
            }
            catch (Exception ex)
            {
                sslData = new SslData();

                // For example, an invalid URI produced when UriBuilder.Uri builds the canonical
                // URL lands here and is reported as InvalidUrl at info level.
                if (ex is UriFormatException)
                {
                    sslData.ErrorCode = (int) AvailableSslErrorCode.InvalidUrl;
                    log?.Info("TemporarySslImpl.RunSsl - invalid url, SSL test not run, " + $"url={test.Url}{Environment.NewLine}{ex}");
                }
                else if (ex is ArgumentNullException)
                {
                    sslData.ErrorCode = (int) AvailableSslErrorCode.UnknownError;
                    log?.Warn("TemporarySslImpl.RunSsl - " + ex.Message + ", SSL test not run, " + $"url={test.Url}{Environment.NewLine}{ex}");
                }
                else
                {
                    sslData.ErrorCode = (int) AvailableSslErrorCode.UnknownError;
                    log?.Error("TemporarySslImpl.RunSsl - unexpected test monitor error, details:" + $"{Environment.NewLine}{ex}");
                }
            }
            // Assigned after the try/catch so the out parameter is set on both the success path
            // and the failure path.
            resultsObj = monitorResults;
            return sslData;
        }

        /// <summary>
        /// The new test monitor data does not attempt to represent the entire web transaction being run but only
        /// the specific metrics for the given test. The old monitor data attempted to represent the full transaction
        /// (things like end to end response time, status code, server header, all slightly inaccurate due to varied
        /// ways of measuring these numbers back then) and also had a spotty representation of timing metrics for
        /// things like DNS Lookup and Time To Server Acknowledgement.
        ///
        /// For SSL there aren't any transaction-y type metrics to preserve from old SSL transaction results type,
        /// these would be things like Content-Length header, LastModified header, and other informations like that,
        /// which would be surprising to find on an SSL test result anyway.
        /// 
        /// Here we are only preserving a few fields we know to be used by portions of the codebase that we're keeping
        /// intact, although mostly ignored or unused. Beware, error handling is roundabout and unpredictable, and
        /// the error code might not be representative of the type of dummy data we see in the fields below.
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        private static SslData ConvertMonitorTestResultsToLegacyDataObject(ITestResults results)
        {
            // s is reused as the out target for every string-valued result below.
            var sslData = new SslData();
            string s;

            // Only the first monitor result, its first step and that step's first metric are read.
            // An empty sequence at any of these levels makes First throw, and RunSsl reports that
            // as UnknownError. The step time frame comes from OtherData, and every other value
            // comes from the metric data.
            IReadOnlyDictionary<string, object> busDataDictionary = results.MonitorResults.First().StepResults.First().OtherData;
            IReadOnlyDictionary<string, object> coreMetricsDictionary = results.MonitorResults.First().StepResults.First().Metrics.First().MetricData;

            // All of this SSL specific stuff gets tunneled somewhere in the step results, let's be lazy and just
            // assume that element exists by using the first one.
            TimeFrame stepTimeFrame = TimeFrame.Invalid;

            // Certificate fields and timings are filled only when the step time frame is present
            // and valid. Otherwise only the error-code section below runs, and the other SslData
            // fields keep their defaults.
            if (GetResultData(busDataDictionary, "common.results.metrics.timeframe.step", out stepTimeFrame) && !stepTimeFrame.IsInvalid)
            {
                IPAddress address;
                if (GetResultData(coreMetricsDictionary, "common.results.host.address", out address))
                {
                    sslData.Address = address;
                }

                InternetPort port;
                if (GetResultData(coreMetricsDictionary, "common.results.host.address.port", out port))
                {
                    sslData.Port = (ushort)port;
                }

                Uri uri;
                // GetResultData can succeed with a stored null for reference types, so the null
                // check is needed before ToString.
                if (GetResultData(coreMetricsDictionary, "common.results.waterfall.url", out uri) && uri != null)
                {
                    sslData.Name = uri.ToString();
                }

                // Pull the timings from the response (only positive timings means time happened?)
                ITimingProvider timingProvider = TemporaryManualContainerSingleton.Instance.TimingProvider;
                TimeFrame dnsTimeFrame = TimeFrame.Invalid;
                TimeFrame connectTimeFrame = TimeFrame.Invalid;
                TimeFrame sslTimeFrame = TimeFrame.Invalid;
                // The return values are ignored. For a missing key, the out value becomes
                // default(TimeFrame) rather than the Invalid initializer, and the IsInvalid checks
                // below judge that default.
                GetResultData(coreMetricsDictionary, "common.results.metrics.timeframe.dns", out dnsTimeFrame);
                GetResultData(coreMetricsDictionary, "common.results.metrics.timeframe.connect", out connectTimeFrame);
                GetResultData(coreMetricsDictionary, "common.results.metrics.timeframe.ssl", out sslTimeFrame);

                // Each valid segment is re-based to start where the previous valid one ended, so
                // the segments never overlap. For example, with the step beginning at 0 ms, DNS
                // ending at 30, connect at 80 and SSL at 200, the segments are 30, 50 and 120
                // before normalization. If DNS is invalid, the connect segment starts at the
                // step's beginning and takes in that time.
                Timestamp timestamp = stepTimeFrame.Begin;

                if (!dnsTimeFrame.IsInvalid)
                {
                    dnsTimeFrame = new TimeFrame(timestamp, dnsTimeFrame.End);
                    sslData.DnsTimeMSec = NormalizeTiming(dnsTimeFrame, timingProvider);
                    timestamp = dnsTimeFrame.End;
                }

                if (!connectTimeFrame.IsInvalid)
                {
                    connectTimeFrame = new TimeFrame(timestamp, connectTimeFrame.End);
                    sslData.ConnectTimeMSec = NormalizeTiming(connectTimeFrame, timingProvider);
                    timestamp = connectTimeFrame.End;
                }

                // The SSL segment does not advance the timestamp because no later segment follows
                // it.
                if (!sslTimeFrame.IsInvalid)
                {
                    sslTimeFrame = new TimeFrame(timestamp, sslTimeFrame.End);
                    sslData.KeyExchangeTimeMSec = NormalizeTiming(sslTimeFrame, timingProvider);
                }

                // The copies below set a field only when its key exists. A stored value whose type
                // differs from the out type throws InvalidCastException, which RunSsl reports as
                // UnknownError.
                byte versionNumber;
                if (GetResultData(coreMetricsDictionary, "cp-ssl.results.version-number", out versionNumber))
                {
                    sslData.CertificateVersionNumber = versionNumber;
                }

                byte[] serialNumber;
                if (GetResultData(coreMetricsDictionary, "cp-ssl.results.serial-number", out serialNumber))
                {
                    sslData.SerialNumber = serialNumber;
                }
                
                if(GetResultData(coreMetricsDictionary, "cp-ssl.results.signature-algorithm", out s))
                {
                    sslData.SignatureAlgorithm = s;
                }

                if(GetResultData(coreMetricsDictionary, "cp-ssl.results.issuer", out s))
                {
                    sslData.Issuer = s;
                }

                if(GetResultData(coreMetricsDictionary, "cp-ssl.results.subject", out s))
                {
                    sslData.Subject = s;
                }

                DateTime dateTime;
                if (GetResultData(coreMetricsDictionary, "cp-ssl.results.valid-from", out dateTime))
                {
                    sslData.ValidFrom = dateTime;
                }

                if (GetResultData(coreMetricsDictionary, "cp-ssl.results.valid-to", out dateTime))
                {
                    sslData.ValidTo = dateTime;
                }

                byte[] publicKey;
                if(GetResultData(coreMetricsDictionary, "cp-ssl.results.public-key", out publicKey))
                {
                    sslData.PublicKey = publicKey;
                }

                byte[] publicKeyParameters;
                if(GetResultData(coreMetricsDictionary, "cp-ssl.results.public-key-parameters", out publicKeyParameters))
                {
                    sslData.PublicKeyParameters = publicKeyParameters;
                }

                if(GetResultData(coreMetricsDictionary, "cp-ssl.results.authority-key-identifier", out s))
                {
                    sslData.AuthorityKeyIdentifier = s;
                }

                if(GetResultData(coreMetricsDictionary, "cp-ssl.results.subject-key-identifier", out s))
                {
                    sslData.SubjectKeyIdentifier = s;
                }

                if(GetResultData(coreMetricsDictionary, "cp-ssl.results.subject-alternative-name", out s))
                {
                    sslData.SubjectAlternativeName = s;
                }

                if(GetResultData(coreMetricsDictionary, "cp-ssl.results.enhanced-key-usage", out s))
                {
                    sslData.EnhancedKeyUsage = s;
                }

                // These three free-text fields are capped at 1024 characters, ellipsis included.
                // The other string fields are copied in full.
                if(GetResultData(coreMetricsDictionary, "cp-ssl.results.crl-distribution-points", out s))
                {
                    sslData.CrlDistributionPoints = GetTruncatedData(s, 1024);
                }

                if(GetResultData(coreMetricsDictionary, "cp-ssl.results.certificate-policies", out s))
                {
                    sslData.CertificatePolicies = GetTruncatedData(s, 1024);
                }

                if(GetResultData(coreMetricsDictionary, "cp-ssl.results.authority-information-access", out s))
                {
                    sslData.AuthorityInformationAccess = GetTruncatedData(s, 1024);
                }

                if (GetResultData(coreMetricsDictionary, "cp-ssl.results.key-usage", out s))
                {
                    sslData.KeyUsage = s;
                }

                if (GetResultData(coreMetricsDictionary, "cp-ssl.results.basic-constraints", out s))
                {
                    sslData.BasicConstraints = s;
                }

                if(GetResultData(coreMetricsDictionary, "cp-ssl.results.thumbprint", out s))
                {
                    // The reported thumbprint arrives as a hex string and is turned back into
                    // bytes to match the legacy byte-array field.
                    sslData.CertificateThumbprintActual = StringUtility.ConvertHexStringToByteArray(s);
                }

                List<string> pinnedThumbPrints;
                // Only the first pinned entry becomes the expected thumbprint, even when post data
                // supplied several. An empty list makes the [0] index throw, and RunSsl reports
                // that as UnknownError.
                if(GetResultData(coreMetricsDictionary, "cp-ssl.pinned-thumbprints", out pinnedThumbPrints))
                {
                    sslData.CertificateThumbprintExpected = StringUtility.ConvertHexStringToByteArray(pinnedThumbPrints[0]);
                }

                List<string> pinnedPublicKeys;
                if(GetResultData(coreMetricsDictionary, "cp-ssl.pinned-public-keys", out pinnedPublicKeys))
                {
                    sslData.PublicKeyThumbprintExpected = StringUtility.ConvertHexStringToByteArray(pinnedPublicKeys[0]);

                    // The actual public-key thumbprint is computed only when public-key pinning
                    // data is present. It is the CertificateUtility hash of the reported
                    // public-key bytes, not a value reported by the monitor.
                    if(GetResultData(coreMetricsDictionary, "cp-ssl.results.public-key", out publicKey))
                    {
                        sslData.PublicKeyThumbprintActual = CertificateUtility.GetHash(publicKey);
                    }
                }

                List<string> certificationPath;
                if (GetResultData(coreMetricsDictionary, "cp-ssl.results.certification-path", out certificationPath))
                {
                    sslData.CertificationPath = certificationPath;
                }

                bool isValid;
                if(GetResultData(coreMetricsDictionary, "cp-ssl.results.is-certificate-valid", out isValid))
                {
                    sslData.IsValid = isValid;
                }

                IDictionary<string, List<string>>  certificateIssuesByNameList ;
                // The stored object must cast to exactly IDictionary<string, List<string>>. Each
                // certificate's string keys are then translated through the error table.
                if (GetResultData(coreMetricsDictionary, "cp-ssl.results.certificate-status-codes", out certificateIssuesByNameList))
                {
                    sslData.DictionaryErrorCodesByCertificateName = GetStatusCodes(certificateIssuesByNameList);
                }

                // Computed after all three timings are set, because it sums their normalized
                // values.
                sslData.SpanMSec = CalculateSslSpanTimeMilliseconds(sslData);
            }

            // The error code is resolved whether or not the time-frame block ran. A waterfall
            // error key takes precedence over the per-certificate status codes.
            string errorCode = null;
            if(GetResultData(coreMetricsDictionary, "common.results.waterfall.error-code", out errorCode))
            {
                AvailableSslErrorCode code;
                // An error key missing from the table still marks the result as failed, with
                // UnknownError.
                if(!TemporarySslErrorsTable.TryGetValue(errorCode, out code))
                {
                    code = AvailableSslErrorCode.UnknownError;
                }
                sslData.ErrorCode = (int)code;
            }
            else if (sslData.DictionaryErrorCodesByCertificateName?.Count > 0) // SSL test can have errors even if they use missing host name wrongly
            {
                sslData.ErrorCode = GetPrioritizedErrorCode(sslData.DictionaryErrorCodesByCertificateName.Values);
            }

            return sslData;
        }

        /// <summary>
        /// Returns value unchanged when it is at most length characters. Otherwise it keeps length
        /// minus 3 characters and appends the ellipsis. For example, a 1500-character string with
        /// length 1024 becomes 1021 characters plus "...", 1024 in total.
        /// </summary>
        private static string GetTruncatedData(string value, short length)
        {
            string result = value;
            if (value.Length > length)
            {
                result = value.Substring(0, length - EllipsisMark.Length) + EllipsisMark;
            }

            return result;
        }

        /// <summary>
        /// Returns the first code in whichever list the dictionary enumerates first, and ignores
        /// every other certificate. An empty collection returns UnknownError. An empty first list
        /// makes the [0] index throw.
        /// </summary>
        private static int GetPrioritizedErrorCode(Dictionary<string, List<AvailableSslErrorCode>>.ValueCollection errorCodesCollection)
        {
            int errorCode = (int)AvailableSslErrorCode.UnknownError;
            foreach (List<AvailableSslErrorCode> errorCodeList in errorCodesCollection)
            {
                // Since foreach on the first list, so return after that. Revise this when supporting Multiple CaCerts
                return (int)errorCodeList[0];
            }

            return errorCode;
        }

        /// <summary>
        /// Builds a new dictionary with the same certificate-name keys. Each string in a list is
        /// translated through the error table, keeping its order and any duplicates, and unknown
        /// strings become UnknownError.
        /// </summary>
        private static Dictionary<string, List<AvailableSslErrorCode>> GetStatusCodes(IDictionary<string, List<string>> dictObj)
        {
            var statusCodes = new Dictionary<string, List<AvailableSslErrorCode>>();
            foreach (KeyValuePair<string, List<string>> pair in dictObj)
            {
                List<AvailableSslErrorCode> errorCodeList = new List<AvailableSslErrorCode>();
                foreach (string value in pair.Value)
                {
                    AvailableSslErrorCode code;
                    if (!TemporarySslErrorsTable.TryGetValue(value, out code))
                    {
                        code = AvailableSslErrorCode.UnknownError;
                    }
                    errorCodeList.Add(code);
                }

                statusCodes.Add(pair.Key, errorCodeList);
            }

            return statusCodes;
        }

        /// <summary>
        /// Converts the time frame into a TimeMetric with the shared timing provider, then into
        /// whole milliseconds through the overload below.
        /// </summary>
        private static int NormalizeTiming(TimeFrame timing, ITimingProvider timingProvider)
        {
            return NormalizeTiming(timingProvider.ToTimeMetric(timing));
        }

        private static int NormalizeTiming(TimeMetric metric)
        {
            // The metric is taken as seconds and passed to the legacy waterfall helper, which
            // produces the integer millisecond value stored on SslData.
            return BaseWaterfallMetric.GetTimingMSec(metric.ToSeconds().Value);
        }

        /// <summary>
        /// Returns false and default(T) when the key is absent. When the key is present, the value
        /// is cast directly: a different stored type throws InvalidCastException, and a stored null
        /// throws when T is a value type. A null stored for a reference type succeeds and yields
        /// null.
        /// </summary>
        public static bool GetResultData<T>(IReadOnlyDictionary<string, object> dictionary, string key, out T value)
        {
            object valueAsObject = null;
            bool success = dictionary.TryGetValue(key, out valueAsObject);
            value = success ? (T)valueAsObject : default(T);
            return success;
        }

        private static ITestMonitorCapabilities LegacyTestSettingsToMonitorCapabilities(SyntheticNodeTest test)
        {
            return new SslMonitorCapabilities(test);
        }

        private static Uri TestUrlToMonitorCanonicalUrl(string urlStr)
        {
            // A null URL throws ArgumentNullException, which RunSsl reports as UnknownError with a
            // warning. An empty string throws ArgumentException, which takes RunSsl's error
            // branch. A whitespace-only string passes both checks.
            if (urlStr == null) { throw new ArgumentNullException(nameof(urlStr)); }
            if (String.IsNullOrEmpty(urlStr)) { throw new ArgumentException("parameter cannot be empty string", nameof(urlStr)); }

            string theScheme = "cp-ssl";
            IPAddress ipAddress = null;
            int port = 0;
            
            try
            {
                Uri uri = null;
                if (urlStr.IndexOf("://", StringComparison.Ordinal) > 0 && Uri.TryCreate(urlStr, UriKind.Absolute, out uri))
                {
                    if (uri.IsWellFormedOriginalString() && !string.IsNullOrEmpty(uri.Scheme))
                    {
                        theScheme = uri.Scheme;
                    }
                }
            }
            catch
            {
                // The Uri constructor is finicky, if the conversion fails then just punt.
            }

            // UrlUtility.TryParse works on the host by reference and can also return an IP address
            // and a port. When it fails, the host is set back to the full input string.
            string theHost = urlStr;
            if (!UrlUtility.TryParse(ref theHost, out ipAddress, ref port))
            {
                theHost = urlStr; // restore earlier value if things go pear shaped
            }

            UriBuilder uriBuilder = new UriBuilder();
            uriBuilder.Scheme = theScheme;
            // A parsed IP address takes precedence over the host string.
            uriBuilder.Host = ipAddress != null ? ipAddress.ToString() : theHost; // Currently just punting just to host name or dotted ipv4, as uribuilder expects that.
            // The port is applied only when positive. A zero or negative port leaves UriBuilder's
            // own port setting in place.
            if (port > 0)
            {
                uriBuilder.Port = port;
            }
            
            // Failure will surface as a thrown exception
            return uriBuilder.Uri;
        }

		/// <summary>
		/// Span time = Total handshake time + DNS time + TCP time.
		/// </summary>
		/// <param name="sslData">Current <see cref="SslData"/>.</param>
		/// <returns></returns>
		private static int CalculateSslSpanTimeMilliseconds(SslData sslData)
		{
			// Sums the normalized DNS, connect and key-exchange times, with a null value counting
			// as 0. For example, 30, 50 and 120 give a span of 200.
			return sslData.DnsTimeMSecNormalized.GetValueOrDefault() + sslData.ConnectTimeMSecNormalized.GetValueOrDefault()
			       + sslData.KeyExchangeTimeMSecNormalized.GetValueOrDefault();
		}
    }
}
