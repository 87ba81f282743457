using System.Threading;
using MivoRia.Common.Core.Log;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Abstract base for the non-web test jobs (DNS trace, trace route, FTP, SSH, ...): the derived
    /// job runs the test and prepares its results data; this class turns it into <see cref="Results"/>,
    /// checks alerts, post-processes, logs and enqueues the results for the servers.
    /// </summary>
    public abstract class BaseTestJob : BaseJob
    {
        /// <summary>
        /// Gets the monitor specific data captured by the current run (for waterfall logging).
        /// </summary>
        protected virtual object MonitorObject
        {
            get { return null; }
        }

        /// <summary>
        /// Creates the results data of the current run, or null when the run produced none.
        /// </summary>
        protected virtual PrimaryBaseSyntheticNodeTestResultsData PrepareNewTestResultsData()
        {
            return null;
        }

        /// <summary>
        /// Checks the alerts of the current results. Returns true when the results went to the log server already.
        /// </summary>
        protected virtual bool CheckAlerts(Logger log)
        {
            return SyntheticNodeCheckUtility.CheckAlerts(_results, _test, log);
        }

        private static int _activeJobs;

        /// <summary>
        /// As the single-object and non-browser jobs: in test mode the last test job to finish
        /// signals the tester that the queue is empty.
        /// </summary>
        public override bool DoWork()
        {
            Interlocked.Increment(ref _activeJobs);
            bool result = base.DoWork();
            if (0 == Interlocked.Decrement(ref _activeJobs) && IsInTestMode)
            {
                SetEventTestModeQueueEmpty();
            }
            return result;
        }

        protected override void Initialize()
        {
            VerifyJobPoolQueues();
            base.Initialize();
        }

        protected override void ProcessResult(bool result)
        {
            Logger log = Log as Logger;
            AvailableMonitorType monitorType = MonitorType;
            PrimaryBaseSyntheticNodeTestResultsData data = PrepareNewTestResultsData();

            // A run that produced no data (e.g. a dropped DNS test) is not reported.
            if (data == null)
            {
                RemoveNextMonitorType();
                return;
            }

            data.AssignSyntheticNodeTestMembers(_test, true, _startTimeUtc);
            data.TotalTimeMSec = CalculateTotalTestTimeMSec();

            // A verify-on-error rerun is attached to the first results as secondary data.
            if (!_doVerifyOnError)
            {
                _results = new Results(_test, _startTimeUtc, monitorType, data);
            }
            else
            {
                _results.ResultsDataSecondary = data;
                _results.PrimaryBaseSyntheticNodeTestResults.NodeProcessingTimeMSec = ((PrimaryBaseSyntheticNodeTestResultsData)_results.ResultsData).NodeProcessingTimeMSec;
            }

            _doVerifyOnError = IsReadyForVerifyOnError && (!result || data.HasError);
            if (!_doVerifyOnError)
            {
                HarmonyAgentUtility.NotifyTestEndIfEnabled(_test);
                EnqueueForWebhook(log);
            }

            // Alerts are only checked on the final run.
            bool hasError = !_doVerifyOnError && CheckAlerts(log);

            DoPostProcessingNonWeb(monitorType, MonitorObject, data, _test, null, _doVerifyOnError, log, 0, true, false);
            _test.LogTestEnd(Log, _results, !_doVerifyOnError ? _timeIntervalMetricJob : null, TimeIntervalMetricPrefix, (byte)monitorType);

            EnqueueForServers(hasError);
        }
    }
}
