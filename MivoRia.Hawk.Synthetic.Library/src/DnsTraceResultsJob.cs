/*
 * Runs a DNS trace on the host behind a failed test result and attaches the trace to that result.
 * Run takes the dequeued results, finds the host either from the result's debug-on-error host or
 * from the name of the first failing child, reduces a URL to its host name, and traces it. The
 * trace lives in _dnsTraceData, which drives the reported total test time and the details text.
 * Close returns the results to the pool only in test mode.
 */
#region Imports

using System;
using System.Globalization;

using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Synthetic.Library
{
    public class DnsTraceResultsJob : BaseResultsJob
    {
        #region Data-Members

        /// <summary>
        /// Holds the trace from the latest Run, and is null when Run bailed out;
        /// CalculateTotalTestTimeMSec and GetDetails read it.
        /// </summary>
        private DnsTraceData _dnsTraceData;

        #endregion

        #region Properties

        protected override int MaxAddOnTestAgeSec {
            get { return BaseResultsJobPool<DnsTraceResultsJob>.MaxAddOnTestAgeSec; }
        }

        protected override int PoolElapsedSeconds {
            get { return _dnsTraceResultsJobPool.TimeBaseElapsedSeconds; }
        }

        protected override string TimeIntervalMetricPrefix {
            get { return "DnsTraceTestResults"; }
        }

        public override AvailableMonitorType MonitorTypeDefault {
            get { return AvailableMonitorType.DNSTRACE; }
        }

        #endregion

        #region Methods

        public DnsTraceResultsJob() : base() {
        }

        /// <summary>
        /// Returns false when the pool has nothing queued, leaving _results null.
        /// </summary>
        protected override bool Dequeue() {
            _results = _dnsTraceResultsJobPool.Dequeue();
            return (null != _results);
        }

        protected override int CalculateTotalTestTimeMSec() {
            if (null == _dnsTraceData) {
                return 0;
            }

            return _dnsTraceData.SpanMSec;
        }

        protected override bool Run() {
            if (!base.Run()) {
                // The old trace is cleared so that time and details do not report a previous run.
                _dnsTraceData = null;

                return false;
            }

            Logger log = Log as Logger;

            string host = null;

            IDebugOnErrorTestResultsData dataWithDebugOnError = _results.ResultsDataFinal as IDebugOnErrorTestResultsData;

            // resultsData stays null unless the final data supports debug-on-error, so no host is
            // found in that case.
            PrimaryBaseSyntheticNodeTestResultsData resultsData = (null != dataWithDebugOnError) ? dataWithDebugOnError as PrimaryBaseSyntheticNodeTestResultsData : null;

            byte transactionStepIndex = _results.DebugOnErrorTransactionStepIndex;

            if (null != resultsData) {
                // A nonzero step index picks that transaction step's data instead; the direct cast
                // throws if that data is of another type.
                if (0 < transactionStepIndex) {
                    resultsData = (PrimaryBaseSyntheticNodeTestResultsData) _results.GetTestResultDataByTransactionStepIndex(transactionStepIndex);
                    dataWithDebugOnError = resultsData as IDebugOnErrorTestResultsData;
                }

                if ((null != resultsData) && (null != dataWithDebugOnError)) {
                    // When the first-child flag is set, the host is the name of the first failing
                    // waterfall child, which exists only for emulated test results; otherwise the
                    // data's debug-on-error host is used.
                    if (!BaseResultsJob.GetDebugOnErrorFirstChildFlag(_results))
                    {
                        host = resultsData.HostForDebugOnErrorAny;
                    }
                    else {
                        SyntheticNodeEmulatedTestResultsData emulatedTestResultsData = resultsData as SyntheticNodeEmulatedTestResultsData;

                        if (null != emulatedTestResultsData) {
                            SyntheticNodeWaterfallMetric swm = emulatedTestResultsData.GetDebugOnErrorFirstChildFailure();

                            if (null != swm) {
                                host = swm.Name;
                            }
                        }
                    }

                    if (null != host) {
                        host = host.Trim();
                    }
                }
            }

            // Without a host no trace is run, and the job reports failure.
            if (string.IsNullOrEmpty(host)) {
                _dnsTraceData = null;

                return false;
            }

            bool mivoRiaFlag = GetMivoRiaFlag(_results);

            // The flag chooses between the full and the light ping attempt counts passed to the
            // trace.
            short attempts = mivoRiaFlag ? PingUtility.AttemptsFull : PingUtility.AttemptsLight;

            Uri uri;

            // A host given as an absolute URI is reduced to its host name; text that does not
            // parse stays as it is.
            if (UrlUtility.UriTryCreate(host, UriKind.Absolute, out uri)) {
                host = uri.Host;
            }

            LogResultsStart(log);

            _dnsTraceData = DnsTraceUtility.DnsTrace(host, mivoRiaFlag, attempts, 0, log, AvailableMonitorType.DNSTRACE, true, false, false, false, false, null);

            if (null != _dnsTraceData) {
                // dataWithDebugOnError is non-null here, because a host can only be found when it
                // is set.
                _dnsTraceData.IsFromDebugOnFailure = true;

                dataWithDebugOnError.DnsTrace = _dnsTraceData;
            }

            // Success needs both a trace and no error in that trace.
            bool isGood = (null != _dnsTraceData) && !_dnsTraceData.HasError;

            LogResultsEnd(log, isGood);

            return isGood;
        }

        protected override string GetDetails() {
            return string.Format(CultureInfo.InvariantCulture, "DNSTRACE - {0}", (null != _dnsTraceData) ? _dnsTraceData.ToString() : "NA");
        }

        internal override void Close() {
            if (IsInTestMode) {
                _dnsTraceResultsJobPool.DoOnJobDone(_results);
            }
        }

        #endregion
    }
}
