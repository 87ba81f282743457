/*
 * Runs synthetic-node tests taken from the DNS trace job pool: DNS lookups (WinsockLookup,
 * DnsDirect, DnsExperience) and SMTP, IMAP, MQTT and SSL checks. Dequeue takes a test and queues
 * one monitor type for each flag the test enables, and the overrides below then branch on the
 * current MonitorType. Each Run method writes its outcome into a per-protocol field.
 * MonitorObject, PrepareNewTestResultsData and CalculateTotalTestTimeMSec read that field back, so
 * they expect Run to have filled it for the same MonitorType. DNS alert checks can pass results to
 * the trace-route pool, and CheckAlertsForHarmonyDnsTest sends results to the schedule-server and
 * log-server queues only when no trace route takes them.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Server.Monitor;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Synthetic.Transaction;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
using MivoRia.Hawk.Synthetic.Library.Logging;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Test job that holds one dequeued test in _test and keeps the latest result of each protocol
    /// in its own field.
    /// </summary>
    public class DnsTraceTestJob : BaseTestJob
    {
        // Output results
        private DnsTraceData _dnsTraceData;

        // Dependency Load
        private DnsTraceTestJobPool _dnsTraceJobPool;
        /// <summary>
        /// Singleton captured in Initialize and handed to the base class through
        /// ScheduleServerRequestJobObject.
        /// </summary>
        private DnsTraceScheduleServerRequestJob _dnsTraceScheduleServerRequestJob;
        /// <summary>
        /// Per-protocol results, each replaced by its own Run method and read only while
        /// MonitorType matches that protocol.
        /// </summary>
        private IMapData _imapData;
        private MqttData _mqttData;
        private SmtpData _smtpData;
        private SslData _sslData;

        /// <summary>
        /// WinsockLookup never qualifies for verify-on-error, even when the base class reports
        /// ready.
        /// </summary>
        protected override bool IsReadyForVerifyOnError => base.IsReadyForVerifyOnError && MonitorType != AvailableMonitorType.WinsockLookup;

        protected override object MonitorObject
        {
            // WinsockLookup, DnsDirect, DnsExperience and any type not listed here all return
            // _dnsTraceData.
            get
            {
                if (MonitorType == AvailableMonitorType.SnSmtp)
                    return _smtpData;
                else if (MonitorType == AvailableMonitorType.SnImap)
                    return _imapData;
                else if (MonitorType == AvailableMonitorType.SnMqtt)
                    return _mqttData;
                else if (MonitorType == AvailableMonitorType.SnSsl)
                    return _sslData;
                else
                    return _dnsTraceData;
            }
        }

        public override AvailableMonitorType MonitorTypeDefault => AvailableMonitorType.WinsockLookup;

        protected override BaseScheduleServerRequestJob ScheduleServerRequestJobObject => _dnsTraceScheduleServerRequestJob;

        protected override string TimeIntervalMetricPrefix
        {
            get
            {
                // "DnsTrace" covers WinsockLookup and every type the switch does not list; SnMqtt,
                // for example, yields "Mqtt".
                var result = "DnsTrace";
                switch (MonitorType)
                {
                    case AvailableMonitorType.DnsExperience: result = "DnsExperience"; break;
                    case AvailableMonitorType.DnsDirect: result = "DnsDirect"; break;
                    case AvailableMonitorType.SnSmtp: result = "Smtp"; break;
                    case AvailableMonitorType.SnImap: result = "Imap"; break;
                    case AvailableMonitorType.SnMqtt: result = "Mqtt"; break;
                    case AvailableMonitorType.SnSsl: result = "Ssl"; break;
                }
                return result;
            }
        }

        public DnsTraceTestJob()
        {
        }

        protected override void Initialize()
        {
            // In test mode a missing singleton is tolerated and the field stays null; otherwise
            // initialization throws before base.Initialize runs.
            var isInTestMode = IsInTestMode;

            _dnsTraceJobPool = DnsTraceTestJobPool.Instance;
            if (!isInTestMode)
            {
                if (_dnsTraceJobPool == null)
                {
                    throw new InvalidOperationException("The 'DnsTraceJobPool' has not been instantiated.");
                }
            }

            _dnsTraceScheduleServerRequestJob = DnsTraceScheduleServerRequestJob.Instance;
            if (!isInTestMode)
            {
                if (_dnsTraceScheduleServerRequestJob == null)
                {
                    throw new InvalidOperationException("The 'DnsTraceScheduleServerRequestJob' has not bee instantiated.");
                }
            }

            // Runs last, after both singletons have been captured.
            base.Initialize();
        }

        protected override bool Dequeue()
        {
            // When not ready, no new test is taken, and the return value below depends on whatever
            // _test already holds.
            if (IsReadyForDequeue)
            {
                _test = _dnsTraceJobPool.Dequeue();
                if (_test != null)
                {
                    // Each enabled flag queues its own monitor type, so one test can run under
                    // several types, added in this order: DnsDirect, DnsExperience, SMTP, IMAP,
                    // MQTT, SSL, then WinsockLookup.
                    if (_test.DoDnsDirect)
                        AddNextMonitorType(AvailableMonitorType.DnsDirect);
                    if (_test.DoDnsExperience)
                        AddNextMonitorType(AvailableMonitorType.DnsExperience);
                    if (_test.DoSmtp)
                        AddNextMonitorType(AvailableMonitorType.SnSmtp);
                    if (_test.DoImap)
                        AddNextMonitorType(AvailableMonitorType.SnImap);
                    if (_test.DoMqtt)
                        AddNextMonitorType(AvailableMonitorType.SnMqtt);
                    if (_test.DoSsl)
                        AddNextMonitorType(AvailableMonitorType.SnSsl);
                    // WinsockLookup is added when the trace flag is set or when nothing is queued,
                    // so a test with no flags still gets one type; a test with only DoSmtp gets
                    // SnSmtp alone.
                    if (_test.DoDnsTrace || !HasNextMonitorTypes)
                        AddNextMonitorType(AvailableMonitorType.WinsockLookup);
                }
            }

            var result = _test != null;
            // Start is logged only when a test is held.
            if (result)
                _test.LogTestStart(Log);

            return result;
        }

        protected override bool Run()
        {
            // PrepareNewTestResultsData later uses this time to set the node test time.
            TestStartTime = DateTime.UtcNow;
            Log?.From().Info("NODE TEST TIME-BEGIN: id=" + _test.TestKey + ", beginTime=" + TestStartTime.ToString("o"));

            var result = true;

            // SnSmtp goes to RunNewSmtp; every DNS type falls to the default branch and
            // RunDnsTrace.
            switch (MonitorType)
            {
                case AvailableMonitorType.SnMqtt:
                    result = RunMqtt();
                    break;
                case AvailableMonitorType.SnImap:
                    result = RunImap();
                    break;
                case AvailableMonitorType.SnSmtp:
                    result = RunNewSmtp();
                    break;
                case AvailableMonitorType.SnSsl:
                    result = RunSsl();
                    break;
                default:
                    result = RunDnsTrace();
                    break;
            }

            return result;
        }

        protected override PrimaryBaseSyntheticNodeTestResultsData PrepareNewTestResultsData()
        {
            // Stays null in the DNS branch when RunDnsTrace dropped the test and cleared
            // _dnsTraceData.
            PrimaryBaseSyntheticNodeTestResultsData result = null;

            switch (MonitorType)
            {
                case AvailableMonitorType.SnMqtt:
                    result = new SyntheticNodeMqttTestResultsData(true)
                    {
                        Mqtt = _mqttData
                    };
                    break;
                case AvailableMonitorType.SnImap:
                    // The IMAP error message is taken from the server data the IMAP run recorded.
                    result = new SyntheticNodeIMapTestResultsData(true)
                    {
                        IMap = _imapData,
                        ErrorMessage = _imapData.ServerData
                    };
                    break;
                case AvailableMonitorType.SnSmtp:
                    result = new SyntheticNodeSmtpTestResultsData(true)
                    {
                        Smtp = _smtpData
                    };
                    break;
                case AvailableMonitorType.SnSsl:
                    result = new SyntheticNodeSslTestResultsData(true)
                    {
                        Ssl = _sslData
                    };
                    break;
                default:
                    if (_dnsTraceData != null)
                    {
                        result = new SyntheticNodeDnsTraceTestResultsData(true)
                        {
                            DnsTrace = _dnsTraceData
                        };
                    }
                    break;
            }

            SyntheticNodeCheckUtility.SetTemporaryNodeTestTimeFromTestStartTime(result, TestStartTime);

            return result;
        }

        protected override int CalculateTotalTestTimeMSec()
        {
            // Reads SpanMSec from the field Run filled for this MonitorType; none of these reads
            // checks for null.
            var result = 0;

            switch (MonitorType)
            {
                case AvailableMonitorType.SnMqtt:
                    result = _mqttData.SpanMSec;
                    break;
                case AvailableMonitorType.SnImap:
                    result = _imapData.SpanMSec;
                    break;
                case AvailableMonitorType.SnSmtp:
                    result = _smtpData.SpanMSec;
                    break;
                case AvailableMonitorType.SnSsl:
                    result = _sslData.SpanMSec;
                    break;
                default:
                    result = _dnsTraceData.SpanMSec;
                    break;
            }

            return result;
        }

        protected override bool CheckAlerts(Logger log)
        {
            // Only the three DNS types use the static DNS alert logic with this job's results; the
            // others use the base rules.
            switch (MonitorType)
            {
                case AvailableMonitorType.DnsDirect:
                case AvailableMonitorType.DnsExperience:
                case AvailableMonitorType.WinsockLookup:
                    return CheckAlerts(_results, _test, _dnsTraceData, log);
                default:
                    return base.CheckAlerts(log);
            }
        }

        internal override void Close()
        {
            // The results go back to the pool only once IsTestModeRunDone reports true.
            if (IsTestModeRunDone)
            {
                _dnsTraceJobPool.DoOnJobDone(_results);
            }
        }

        /// <summary>
        /// Copies the test settings into locals, parses an optional scope address, reduces the URL
        /// to a host and runs the trace. It returns true only when trace data exists and has no
        /// error.
        /// </summary>
        private bool RunDnsTrace()
        {
            var log = base.Log as Logger;

            var _monitorType = MonitorType;
            var _url = _test.Url;
            var _isMivoRia = _test.IsMivoRia;
            // Pinging always is limited to IsMivoRia tests. For those it applies to WinsockLookup
            // or to any test that requests pings.
            var _doPingAlways = _isMivoRia && (_monitorType == AvailableMonitorType.WinsockLookup || _test.DoPingAny);
            var _monitorTypePingAlways = _test.MonitorTypePingAlways;
            // Best-name-server bias and top-level-domain caching apply only to DnsExperience.
            var _cacheBestNameServer = _monitorType == AvailableMonitorType.DnsExperience && _test.DoDnsExperienceBiasTowardsBest;
            var _cacheTopLevelDomain = _monitorType == AvailableMonitorType.DnsExperience && _test.DoDnsExperienceCacheTopLevelDomain;
            var _doViaTcp = _test.DoDnsViaTcp;
            var _doHostNameBind = _test.DoDnsHostNameBind;
            var _doNameServerId = _test.DoDnsNameServerId;
            // The test stores a "no recursion" flag, so it is inverted here.
            var _doRecursion = !_test.DoDnsNoRecursion;
            var _tryNextNameServerUponFailure = _test.DoDnsTryNextNameServerUponFailure;
            var _dnsQueryType = _test.DnsQueryType;
            var _pingAttempts = _test.PingAttempts;
            var _pingBufferSize = _test.PingBufferSize;
            // The ping override is honoured only for DnsDirect.
            var _pingOverrideMode = _monitorType == AvailableMonitorType.DnsDirect ? _test.PingOverride : null;
            IPAddress _nameServerAddress = null;
            Uri _uri;
            var _additionalConfigurationData = _test.AdditionalConfigurationData;
            IPAddress _scopeAddress = null;
            byte _scopeBitLength = 0;
            // Zero or negative attempt counts fall back to the full count.
            if (0 >= _pingAttempts)
                _pingAttempts = PingUtility.AttemptsFull;
            try
            {
                if (!_doNameServerId && !string.IsNullOrEmpty(_additionalConfigurationData))
                {
                    var slashIndex = _additionalConfigurationData.IndexOf('/');
                    // A missing slash, or a slash at index 0, leads to parsing the whole string as
                    // the address.
                    if (0 < slashIndex)
                    {
                        IPAddress.TryParse(_additionalConfigurationData.Substring(0, slashIndex).Trim(), out _scopeAddress);
                    }
                    else
                    {
                        IPAddress.TryParse(_additionalConfigurationData, out _scopeAddress);
                    }
                    if (_scopeAddress != null)
                    {
                        // 32 bits for IPv4 and 128 for IPv6.
                        var addressBitLength = 8 * _scopeAddress.GetAddressBytes().Length;
                        if (slashIndex == -1 || slashIndex >= _additionalConfigurationData.Length - 1 || !byte.TryParse(_additionalConfigurationData.Substring(slashIndex + 1), out _scopeBitLength) || 0 == _scopeBitLength || (_scopeBitLength > addressBitLength))
                        {
                            _scopeBitLength = (byte)addressBitLength;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(_url) && UrlUtility.UriTryCreate(_url, UriKind.Absolute, out _uri))
                {
                    _url = _uri.Host;
                }

                // Only the non-direct trace receives the try-next-name-server and caching options.
                if (_monitorType != AvailableMonitorType.DnsDirect)
                {
                    _dnsTraceData = DnsTraceUtility.DnsTrace(_url, _doPingAlways, _monitorTypePingAlways, _pingAttempts, _pingBufferSize, log, _monitorType, _doHostNameBind, _dnsQueryType, _doViaTcp, _doNameServerId, _doRecursion, _tryNextNameServerUponFailure, _pingOverrideMode, _scopeAddress, _scopeBitLength, _cacheBestNameServer, _cacheTopLevelDomain);
                }
                else
                {
                    // DnsDirect takes its name server from RequestPostData; an IP literal is used
                    // as is, and a hostname is resolved first with IPv6 allowed when enabled.
                    var _nameServerHostname = _test.RequestPostData;
                    double? dnsInnerResolveTimeSpan = null;
                    var dnsInnerResolveErrorCode = default(AvailableDnsTraceErrorCode);

                    if (!string.IsNullOrEmpty(_nameServerHostname) && !IPAddress.TryParse(_nameServerHostname, out _nameServerAddress))
                    {
                        var isResolved = DnsTraceData.ValidateNameServerAddress(
                            _nameServerHostname,
                            MonitorNetworkData.IsIPv6Enabled,
                            out _nameServerAddress,
                            out dnsInnerResolveTimeSpan,
                            out dnsInnerResolveErrorCode);

                        // A nonexistent name-server domain ends the run at once with its own error
                        // code, skipping both the trace and the ASN lookup.
                        if (dnsInnerResolveErrorCode == AvailableDnsTraceErrorCode.NonExistentDomain)
                        {
                            _dnsTraceData = new DnsTraceData()
                            {
                                ErrorCode = AvailableDnsTraceErrorCode.InvalidNameserverHostnameDomain
                            };

                            return false;
                        }
                        else if (!isResolved)
                        {
                            // Other resolve failures are only logged, and the trace still runs
                            // with whatever address the validation produced.
                            log?.Info($"{GetType().Name} - DNS-DIRECT, unable to resolve nameserver hostname \"{_nameServerHostname}\"");
                        }
                    }

                    // Try-next-name-server is passed as false, so the direct trace stays on the
                    // one configured server.
                    _dnsTraceData = DnsTraceUtility.DnsTrace(_url, _nameServerAddress, _doPingAlways, _monitorTypePingAlways, _pingAttempts, _pingBufferSize, log, _monitorType, _doHostNameBind, _dnsQueryType, _doViaTcp, _doNameServerId, _doRecursion, false, _pingOverrideMode, _scopeAddress, _scopeBitLength);

                    // Store the inner resolve time for 'DnsDirect'.
                    if (dnsInnerResolveTimeSpan != null && _dnsTraceData != null)
                    {
                        // Only set when a hostname was resolved, because an IP literal leaves the
                        // inner resolve time null.
                        var dnsTraceLastLevelGroupStats = _dnsTraceData.LastLevel?.FirstGroup?.FirstStats;
                        if (dnsTraceLastLevelGroupStats != null)
                            dnsTraceLastLevelGroupStats.ServerAddressInput = _nameServerHostname;
                        // Inner resolve time is stored in milliseconds as a ushort.
                        _dnsTraceData.DirectInnerResolveTimeMSec = (ushort)BaseWaterfallMetric.GetTimingMSec(dnsInnerResolveTimeSpan.Value);
                        _dnsTraceData.DirectInnerResolveErrorCode = dnsInnerResolveErrorCode;
                    }
                }

                // ASN values are assigned only for DnsDirect and DnsExperience, only while the ASN
                // job is active, and only when trace data exists.
                if ((_monitorType == AvailableMonitorType.DnsDirect || _monitorType == AvailableMonitorType.DnsExperience) && (AsnLookupJob.IsActive && _dnsTraceData != null))
                {
                    AsnLookupJob.AssignAsnValues(_dnsTraceData);
                }
            }
            catch (InvalidOperationException invalidOperationException)
            {
                // An InvalidOperationException drops the test instead of recording an error
                // result.
                log?.From().Info($"[{_test.TestKey}] Dropping Dns test - {invalidOperationException.Message}");
                // Cleared so that PrepareNewTestResultsData builds no DNS results for a dropped
                // test.
                _dnsTraceData = null;
                return false;
            }
            catch (Exception exception)
            {
                log?.Exception(exception);
                // Other exceptions become an Exception error result; execution falls through, so
                // HasError makes the run return false.
                _dnsTraceData = new DnsTraceData()
                {
                    ErrorCode = AvailableDnsTraceErrorCode.Exception
                };
            }

            // A null trace from DnsTraceUtility is also treated as a drop and logged as network
            // outage detail.
            if (_dnsTraceData == null)
            {
                log?.From().NetworkOutageDetail($"dropping DNS test, test_id={_test.TestKey}");
                return false;
            }

            return !_dnsTraceData.HasError;
        }

        private bool RunImap()
        {
            var log = base.Log as Logger;
            // Success means the returned IMAP data has no error.
            _imapData = TemporaryImapImpl.RunImap(log, _test);

            return !_imapData.HasError;
        }

        private bool RunMqtt()
        {
            var log = base.Log as Logger;
            // Success means the returned MQTT data has no error.
            _mqttData = TemporaryMqttImpl.RunMqtt(log, _test);

            return !_mqttData.HasError;
        }

        private bool RunNewSmtp()
        {
            var log = base.Log as Logger;
            // This is the SMTP path that Run selects for SnSmtp.
            _smtpData = TemporarySmtpImpl.RunSmtp(log, _test);

            return !_smtpData.HasError;
        }

        /// <summary>
        /// SMTP run through SmtpUtility, where any exception becomes an Exception error result
        /// instead of propagating.
        /// </summary>
        private bool RunSmtp()
        {
            var log = base.Log as Logger;

            try
            {
                _smtpData = SmtpUtility.Smtp(_test, log);
            }
            catch (Exception exception)
            {
                log?.Exception(exception);
                _smtpData = new SmtpData()
                {
                    ErrorCode = AvailableSmtpErrorCode.Exception
                };
            }


            return !_smtpData.HasError;
        }

        private bool RunSsl()
        {
            var log = base.Log as Logger;
            // Success means the returned SSL data has no error.
            _sslData = TemporarySslImpl.RunSsl(log, _test);
            return !_sslData.HasError;
        }

        /// <summary>
        /// Reads the monitor type from the test, not from the job, and always runs the results' own
        /// alert check first. It then decides whether to start a trace route: when live, it flags
        /// the results and queues them to the trace-route pool, and returns whether that enqueue
        /// succeeded; in test mode it runs diagnostics inline and returns false.
        /// </summary>
        private static bool CheckAlerts(Results results, SyntheticNodeTest test, DnsTraceData dnsTraceData, Logger log)
        {
            var monitorType = (AvailableMonitorType)test.MonitorTypeId;
            var hasConfigurationErrorAlert = false;
            var hasTransactionErrorAlert = false;

            var primaryBaseSyntheticNodeTestResults = results.PrimaryBaseSyntheticNodeTestResults;
            primaryBaseSyntheticNodeTestResults.CheckAlerts(test, monitorType, 0, true, true,
                out hasConfigurationErrorAlert, out hasTransactionErrorAlert);

            // Manual tests without a URL and WinsockLookup tests stop after the basic alert check,
            // with no trace route.
            if (test.IsManualTest && test.Url == null)
                return false;

            if (monitorType == AvailableMonitorType.WinsockLookup)
                return false;

            var hasError = primaryBaseSyntheticNodeTestResults.HasDnsFailure || primaryBaseSyntheticNodeTestResults.HasTimeoutFailure;
            // A trace route runs when always requested, or under debug-on-error after a DNS or
            // timeout failure or a configuration error alert.
            var doTraceRouteAlways = test.DoTraceRouteAny || (test.DoDebugOnError && (hasError || hasConfigurationErrorAlert));
            var pingAttempts = test.PingAttempts;
            var pingBufferSize = test.PingBufferSize;
            // Only exactly 0 falls back to the default here. IsMivoRia tests get the full attempt
            // count and others get the light count.
            if (pingAttempts == 0)
            {
                pingAttempts = test.IsMivoRia ? PingUtility.AttemptsFull : PingUtility.AttemptsLight;
            }
            var isAlertSuccessful = false;
            // The override is used only for DnsDirect and serves as the default trace-route
            // target.
            var pingOverrideMode = monitorType == AvailableMonitorType.DnsDirect ? test.PingOverride : null;
            if (doTraceRouteAlways)
            {
                if (!IsInTestMode)
                {
                    BaseResultsJob.SetMivoRiaFlag(results, test.IsMivoRia);
                    BaseResultsJob.SetManualFlag(results, test.IsManualTest);
                    BaseResultsJob.SetMonitorTypeCheckFlag(results, AvailableMonitorType.TraceRoute, true);
                    results.UserHostAddress = pingOverrideMode;
                    // False only when debug-on-error, an error and DnsExperience all hold. In that
                    // case only the trace-route check flag is set, and the target stays the
                    // override, which is null for DnsExperience.
                    var isTraceRouteAlways = test.DoTraceRouteAny && (!test.DoDebugOnError || !hasError || AvailableMonitorType.DnsExperience != monitorType);
                    if (isTraceRouteAlways)
                    {
                        BaseResultsJob.SetTraceRouteAlwaysFlag(results, true);
                        // Any other trace-route type sets neither the UDP flag nor the TCP flag.
                        switch (test.MonitorTypeTraceRouteAlways)
                        {
                            case AvailableMonitorType.TraceRouteUdp:
                                BaseResultsJob.SetTraceRouteUdpFlag(results, true);
                                break;
                            case AvailableMonitorType.TraceRouteTcp:
                                BaseResultsJob.SetTraceRouteTcpFlag(results, true);
                                break;
                        }
                        switch (monitorType)
                        {
                            case AvailableMonitorType.DnsExperience:
                                {
                                    // DnsExperience targets the address of the last level across
                                    // all levels, and DnsDirect the address of LastLevel.
                                    results.UserHostAddress = results.GetDnsTraceData()?.ListLevelsAll?.LastOrDefault()?.Address.ToString();
                                    break;
                                }
                            case AvailableMonitorType.DnsDirect:
                                {
                                    var dnsTraceDataDirect = results.GetDnsTraceData();
                                    results.UserHostAddress = dnsTraceDataDirect?.LastLevel?.Address.ToString();
                                    break;
                                }
                        }
                    }

                    // With no pool available, nothing is queued and the method returns false.
                    var pool = TraceRouteResultsJobPool.Instance;
                    if (pool != null)
                    {
                        isAlertSuccessful = pool.Enqueue(results);
                    }
                }
                else
                {
                    // Test mode always pings and runs diagnostics inline instead of queuing.
                    DnsTraceUtility.DnsTraceDiagnostics(monitorType, dnsTraceData, pingAttempts, pingBufferSize, doTraceRouteAlways, pingOverrideMode, doPingAlways: true, log: log, isInTestMode: true);
                }
            }

            return isAlertSuccessful;
        }

        /// <summary>
        /// Entry point for DNS results arriving as Results. It returns false without queuing
        /// anything when no trace data is present. Unlike RunDnsTrace, pinging here is not limited
        /// to IsMivoRia tests.
        /// </summary>
        public static bool CheckAlertsForHarmonyDnsTest(Results results, SyntheticNodeTest test, Logger log)
        {
            var dnsTraceTestResult = (SyntheticNodeDnsTraceTestResultsData)results.PrimaryBaseSyntheticNodeTestResults;
            var dnsTraceData = dnsTraceTestResult?.DnsTrace;
            if (dnsTraceData == null)
                return false;

            var monitorType = (AvailableMonitorType)test.MonitorTypeId;
            var doPingAlways = (monitorType == AvailableMonitorType.WinsockLookup || test.DoPingAny);
            var pingOverrideMode = monitorType == AvailableMonitorType.DnsDirect ? test.PingOverride : null;

            if (doPingAlways)
            {
                var monitorTypePingAlways = test.MonitorTypePingAlways;
                // The test's attempt count is passed unchanged, without the zero fallback that
                // CheckAlerts applies; the trace-route argument is true only for WinsockLookup.
                DnsTraceUtility.DnsTraceDiagnostics(monitorType, dnsTraceData, test.PingAttempts, test.PingBufferSize,
                    monitorType == AvailableMonitorType.WinsockLookup,
                    pingOverrideMode,
                    monitorType == AvailableMonitorType.WinsockLookup,
                    monitorTypePingAlways,
                    log,
                    true);
            }

            // Returns true only when CheckAlerts queued the results for a trace route.
            var result = CheckAlerts(results, test, dnsTraceData, log);

            var isError = dnsTraceTestResult.HasDnsFailure || dnsTraceTestResult.HasTimeoutFailure;
            // This must match the trace route decision in CheckAlerts. If it differs, results
            // would be queued twice or not at all. A trace route that CheckAlerts queued, for
            // example after a configuration error alert, also counts.
            var doTraceRouteAlways = test.DoTraceRouteAny || (test.DoDebugOnError && isError) || result;
            if (!doTraceRouteAlways)
            {
                // Only send results to the queues if we're not doing the trace route, otherwise the
                // trace route code handles that.

                var scheduleServerResponseQueueJobPool = ScheduleServerResponseQueueJobPool.Instance;
                scheduleServerResponseQueueJobPool?.Enqueue(results);

                var logServerResponseQueueJobPool = LogServerResponseQueueJobPool.Instance;
                logServerResponseQueueJobPool?.Enqueue(results);
            }

            return result;
        }
    }
}
