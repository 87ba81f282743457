/*
 * Processes one pooled trace-route result: it takes a queued result from the pool, decides which
 * host or address to trace, and attaches the resulting TraceRouteData to the test result it came
 * from. DoWork() creates a helper once, either a TraceRouteAsyncJob for parallel hops or a
 * ReverseIPAddressLookupJob, and then defers to base.DoWork(). Run() sends DNS-trace results to
 * RunDnsMonitorTraceRoute() unless the always flag is set; every other case goes to
 * RunDebugOnErrorTraceRoute(). Stop() also stops whichever helper was created here.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;

using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;



namespace MivoRia.Hawk.Synthetic.Library
    {
    /// <summary>
    /// Trace-route job that can be pooled.
    /// </summary>
    public class TraceRouteResultsJob : BaseResultsJob
        {
        #region Private member variables
        private AvailableMonitorType _resultsMonitorType;
        /// <summary>
        /// Created only when hops do not run in parallel and the lookup job is active; it is passed
        /// to TraceAny alongside the async job.
        /// </summary>
        private ReverseIPAddressLookupJob _reverseIPAddressLookupJob;
        /// <summary>
        /// Reused for every later run once created; TraceAny receives either this job or null.
        /// </summary>
        private TraceRouteAsyncJob _traceRouteAsyncJob;
        private TraceRouteData _traceRouteData;
        #endregion


        #region Properties
        protected override int    MaxAddOnTestAgeSec   { get { return BaseResultsJobPool<TraceRouteResultsJob>.MaxAddOnTestAgeSec; } }
        protected override int    PoolElapsedSeconds   { get { return _traceRouteResultsJobPool.TimeBaseElapsedSeconds; } }
        protected override string TimeIntervalMetricPrefix { get { return "TraceRouteTestResults"; } }

        /// <summary>
        /// The default monitor-type of this job.
        /// </summary>
        public override AvailableMonitorType MonitorTypeDefault
            { get { return AvailableMonitorType.TraceRoute; } }
        #endregion


        #region Constructors
        public TraceRouteResultsJob()
            { }
        #endregion


        #region Polymorphism: 'Job'
        public override bool DoWork()
            {
            bool result = false;


            // The two helpers exclude each other: once the async job exists, the reverse lookup
            // job is never created.
            if (TraceRouteUtility.RunHopsInParallel && null == _traceRouteAsyncJob)
                {
                _traceRouteAsyncJob = new TraceRouteAsyncJob();
                _traceRouteAsyncJob.Log = Log;
                _traceRouteAsyncJob.Start();
                }
            else if (null == _traceRouteAsyncJob && ReverseIPAddressLookupJob.IsActive && null == _reverseIPAddressLookupJob)
                {
                _reverseIPAddressLookupJob = new ReverseIPAddressLookupJob();
                _reverseIPAddressLookupJob.Log = Log;
                _reverseIPAddressLookupJob.Start();
                }


            result = base.DoWork();

            return result;
            }


        /// <summary>
        /// See 'Job.Stop()'.
        /// </summary>
        /// <param name="timeoutMSec">Max milliseconds to wait for all threads to complete.</param>
        public override void Stop(int timeoutMSec)
            {
            base.Stop(timeoutMSec);

            // Stops each helper that 'DoWork()' created.
            if (null != _traceRouteAsyncJob) { _traceRouteAsyncJob.Stop(timeoutMSec); }
            if (null != _reverseIPAddressLookupJob) { _reverseIPAddressLookupJob.Stop(timeoutMSec); }
            }
        #endregion


        #region Polymorphism: 'BaseResultsJob'
        protected override void Initialize()
            {
            base.Initialize();
            }


        protected override bool Dequeue()
            {
            // Reports false when the pool has no result to hand out.
            _results = _traceRouteResultsJobPool.Dequeue();
            return (null != _results);
            }


        protected override int CalculateTotalTestTimeMSec()
            {
            if (null == _traceRouteData) { return 0; }

            // Reports the trace's span as the test time, or 0 when no trace was produced.
            return _traceRouteData.SpanMSec;
            }


        protected override bool Run()
            {
            bool result = base.Run();

            // Clearing the trace here keeps GetDetails() and CalculateTotalTestTimeMSec() from
            // reporting a previous run's data.
            if (!result) { _traceRouteData = null; return result; }


            _resultsMonitorType = _results.MonitorTypeValue;
            switch (_resultsMonitorType)
                {
                // Any monitor type other than the two DNS traces is handled as a debug-on-error
                // trace-route.
                default: result = RunDebugOnErrorTraceRoute(); break;
                case AvailableMonitorType.Dns_Trace_Tcp:
                case AvailableMonitorType.Dns_Trace_Udp:
                    // With the always flag, a DNS trace gets an ordinary trace-route that is also
                    // attached to the DNS-trace results; otherwise the DNS-trace diagnostics
                    // supply the trace.
                    if (GetTraceRouteAlwaysFlag(_results))
                        {
                        result = RunDebugOnErrorTraceRoute();
                        var dnsTraceData = _results.ResultsDataFinal as SyntheticNodeDnsTraceTestResultsData;
                        if (null != dnsTraceData) { dnsTraceData.TraceRoute = _traceRouteData; }
                        }
                    else { result = RunDnsMonitorTraceRoute(); }
                    break;
                }

            return result;
            }


        protected override string GetDetails()
            {
            return String.Format(CultureInfo.InvariantCulture, "TRACEROUTE - {0}",
                (null != _traceRouteData) ? _traceRouteData.ToString() : "NA");
            }


        internal override void Close()
            {
            // Outside test mode nothing is returned to the pool here.
            if (IsInTestMode)
                { _traceRouteResultsJobPool.DoOnJobDone(_results);}
            }
        #endregion


        #region Private methods: 'RunDebugOnErrorTraceRoute()'
        private bool RunDebugOnErrorTraceRoute()
            {
            var log            = Log as Logger;
            var iDebugOnError = _results.ResultsDataFinal as IDebugOnErrorTestResultsData;
            // Two views of the same results object. A target is chosen only when both are
            // non-null.
            var ddebugOnError = iDebugOnError as PrimaryBaseSyntheticNodeTestResultsData;
            byte transactionStepIndex     = _results.DebugOnErrorTransactionStepIndex;
            string hostname               = null;
            SyntheticNodeWaterfallMetric child = null;
            bool hasUserHostAddress       = false;
            IPAddress address             = null;
            Uri url;
            short pingAttempts            = PingUtility.AttemptsLight;
            AvailableMonitorType monitorType = AvailableMonitorType.TraceRoute;

            // TCP takes precedence over UDP; with neither flag, the plain TraceRoute type is used.
            if (GetTraceRouteTcpFlag(_results)) { monitorType = AvailableMonitorType.TraceRoute_Tcp; }
            else if (GetTraceRouteUdpFlag(_results)) { monitorType = AvailableMonitorType.TraceRoute_Udp; }

            // Primary
            if (null != ddebugOnError)
                {
                // Transaction, Step
                if (0 < transactionStepIndex)
                    {
                    // A non-zero step index switches to that transaction step's results instead of
                    // the top-level data.
                    ddebugOnError = (PrimaryBaseSyntheticNodeTestResultsData) _results.GetTestResultDataByTransactionStepIndex(transactionStepIndex);
                    iDebugOnError = ddebugOnError as IDebugOnErrorTestResultsData;
                    }

                if (null != ddebugOnError && null != iDebugOnError)
                    {
                    hasUserHostAddress = !String.IsNullOrEmpty(_results.UserHostAddress);

                    // There are three target sources: the always flag uses the test's own host and
                    // address; otherwise the debug-on-error host and address are used, or, with
                    // the first-child flag, the first failing child of an emulated test. In the
                    // first two cases a user host address replaces the hostname and leaves the
                    // address unset.
                    if (GetTraceRouteAlwaysFlag(_results))
                        {
                        hostname = ddebugOnError.Host;
                        if (hasUserHostAddress) { hostname = _results.UserHostAddress; }
                        else { address = ddebugOnError.Address; }
                        }
                    else if (!GetDebugOnErrorFirstChildFlag(_results))
                        {
                        hostname = ddebugOnError.HostForDebugOnErrorAny;
                        if (hasUserHostAddress) { hostname = _results.UserHostAddress; }
                        else { address = ddebugOnError.AddressForDebugOnError; }
                        }
                    else
                        {
                        var emulatedData = ddebugOnError as SyntheticNodeEmulatedTestResultsData;
                        if (null != emulatedData)
                            {
                            child   = emulatedData.GetDebugOnErrorFirstChildFailure();
                            if (null != child)
                                {
                                hostname = child.Name;
                                address  = child.Address;
                                }
                            }
                        }
                    }
                }

            if (null != hostname) { hostname = hostname.Trim(); }

            bool hasHostname = !String.IsNullOrEmpty(hostname);

            // With neither a hostname nor an address there is nothing to trace, so the run reports
            // false and leaves no trace data.
            if (!hasHostname && null == address) { _traceRouteData = null; return false; }

            // An absolute URL is reduced to its host part, so a full page address traces only its
            // server name.
            if (hasHostname && UrlUtility.UriTryCreate(hostname, UriKind.Absolute, out url))
                { hostname = url.Host; }

            // A hostname that is a literal IP becomes the address, so the trace runs on the
            // address and the hostname is kept as Host.
            if (null == address) { IPAddress.TryParse(hostname, out address); }


            bool result = true;

            LogResultsStart(log);

            if (null != address)
                {
                // The trace uses light ping attempts and is given whichever of the async job or
                // lookup job exists.
                _traceRouteData = TraceRouteUtility.TraceAny(monitorType, address.ToString(), log, pingAttempts, 0, _reverseIPAddressLookupJob, _traceRouteAsyncJob, true);
                _traceRouteData.Host = hostname;
                }
            else { _traceRouteData = TraceRouteUtility.TraceAny(monitorType, hostname, log, pingAttempts, 0, _reverseIPAddressLookupJob, _traceRouteAsyncJob, true); }


            // Traces not forced by the always flag are marked as coming from debug-on-failure.
            if (!GetTraceRouteAlwaysFlag(_results))
                { _traceRouteData.IsFromDebugOnFailure = true; }

            _traceRouteData.TraceRouteType = monitorType;

            iDebugOnError.TraceRoute = _traceRouteData;

            // ASN values are added only while that lookup job is active.
            if (AsnLookupJob.IsActive)
                { AsnLookupJob.AssignAsnValues(_traceRouteData, true); }

            // The run succeeds when the trace data reports no error.
            result = !_traceRouteData.HasError;

            LogResultsEnd(log, result);

            return result;
            }
        #endregion


        #region Private methods: 'RunDnsMonitorTraceRoute()'
        private bool RunDnsMonitorTraceRoute()
            {
            bool   result          = true;
            var log = Log as Logger;
            var dnsTrace = _results.ResultsDataFinal as SyntheticNodeDnsTraceTestResultsData;
            short  pingAttempts    = PingUtility.AttemptsLight;
            // Only TCP DNS traces use the user host address as a first hop; UDP ones pass null.
            string firstHop        =  (_resultsMonitorType == AvailableMonitorType.Dns_Trace_Tcp) ?
                                        _results.UserHostAddress : null;

            if (null != dnsTrace)
                {
                LogResultsStart(log);

                // The result is read back from dnsTrace.TraceRoute below; if that stays null, the
                // run still counts as successful because result starts as true.
                DnsTraceUtility.DnsTraceDiagnostics(_resultsMonitorType, dnsTrace.DnsTrace,
                    pingAttempts, 0, true, firstHop, true, log, true);

                _traceRouteData = dnsTrace.TraceRoute;
                if (null != _traceRouteData) { result = !_traceRouteData.HasError; }

                LogResultsEnd(log, result);
                }
            else { _traceRouteData = null; }

            return result;
            }
        #endregion
        }
    }
