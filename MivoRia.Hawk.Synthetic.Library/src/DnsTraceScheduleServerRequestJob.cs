/*
 * Acts as the single request job for DNS trace tests, asking a remote scheduler for work and
 * feeding the tests into the DNS trace test pool. Initialize binds DnsTraceTestJobPool.Instance
 * and throws if that pool has not been created, and the first DoWork starts the pool unless in
 * test mode. Each time HasMoreWebRequests runs, a request is made when the pool has fewer queued
 * tests than jobs and DNS monitoring is enabled. Valid responses are enqueued after the
 * queue-dictionary check. Pause, Resume and Terminate pass on to the pool, so Initialize must have
 * run before they are called.
 */
#region Imports

using System;
using System.Collections.Generic;

using MivoRia.Common.Core.Threading;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;

#endregion

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Calls remote URL at regular intervals and if found tasks
    /// gathers the list of tests, then either enqueues the resulting 'BaseSyntheticTest' tests into the 'BaseTestJobPool',
    /// sync/async (i.e. either waits for the test(s) to complete before continuing) the execution of the tests,
    /// or just forgets there was a response.
    /// </summary>
    public class DnsTraceScheduleServerRequestJob : BaseScheduleServerRequestJob
    {
        #region Data-Members

        private static DnsTraceScheduleServerRequestJob _instance;
        private static object _lockObject = new object();

        /// <summary>
        /// Stays null until Initialize runs; until then MaxTestsToRequest reports 0.
        /// </summary>
        private DnsTraceTestJobPool _dnsTraceTestJobPool = null;

        #endregion

        #region Properties

        public static DnsTraceScheduleServerRequestJob Instance {
            get { return _instance; }
        }

        protected override int MaxTestsToRequest {
            get {
                return (null == _dnsTraceTestJobPool) ? 0 : _dnsTraceTestJobPool.MaxTestsToRequest; 
            }
        }

        #endregion

        #region Methods

        private DnsTraceScheduleServerRequestJob(INotifyNetworkOutage notifyNetworkOutage) : base(notifyNetworkOutage, AvailableMonitorType.DNSTRACE, CommonConfiguration.DnsTraceScheduleServerRequestJobRunFreqSec, 2500) {
            // Tests from valid responses reach the pool only through this handler.
            base.OnValidWebResponse += DnsTraceScheduleServerRequestJob_OnValidWebResponse;
        }

        /// <summary>
        /// Throws on a second call instead of replacing the existing instance.
        /// </summary>
        public static DnsTraceScheduleServerRequestJob Init(INotifyNetworkOutage notifyNetworkOutage = null) {
            lock (_lockObject) {
                if (null == _instance) {
                    _instance = new DnsTraceScheduleServerRequestJob(notifyNetworkOutage);
                }
                else {
                    throw new InvalidOperationException("The 'DnsTraceScheduleServerRequestJob' has already been initialized.");
                }
            }

            return _instance;
        }

        public override bool DoWork() {
            // The pool is started once, on the first iteration; in test mode it is never started
            // here.
            if (_isFirstIteration) {
                if (!IsInTestMode) {
                    _dnsTraceTestJobPool.Start();
                }

                _isFirstIteration = false;
            }

            return base.DoWork();
        }

        public override void ExecuteDirectTests(byte[] testPayload, byte monitorSetId, string workflowId, string testId, DateTime expectedRuntime) {
            // Direct tests skip the web request and go straight into the response validation path.
            ValidateResponseData(testPayload, monitorSetId, workflowId, testId, expectedRuntime);
        }

        public override void Pause() {
            base.Pause();
            _dnsTraceTestJobPool.Pause();
        }

        public override void Resume() {
            base.Resume();
            _dnsTraceTestJobPool.Resume();
        }

        protected override void Initialize() {
            _dnsTraceTestJobPool = DnsTraceTestJobPool.Instance;

            if (null == _dnsTraceTestJobPool) {
                throw new InvalidOperationException("The 'DnsTraceTestJobPool' was not instantiated.");
            }

            base.Initialize();
        }

        /// <summary>
        /// Only the base job resumes; the pool is left in whatever state it is in.
        /// </summary>
        protected override void ResumeWithoutPool() {
            base.Resume();
        }

        protected override bool HasMoreWebRequests() {
            // In free-standing mode no scheduler requests are made at all.
            if(CommonConfiguration.FreeStandingHarmonyEnabled)
                return false;

            SyntheticNodeConfigurationData config = SyntheticNodeConfigurationJob.ConfigurationDataCurrent;

            // A missing configuration counts as enabled.
            bool isEnabled = (null == config) || config.IsEnabledForMonitorTypeGroupDns;

            // With 4 jobs and 3 queued tests a request is made; with 4 queued none is, so the
            // queue never runs ahead of the workers.
            if (!IsInTestMode && isEnabled && (_dnsTraceTestJobPool.CountQueue < _dnsTraceTestJobPool.CountJobs)) {
                MakeRequest();
            }

            return base.HasMoreWebRequests();
        }

        protected override void Terminate() {
            // The pool is stopped before the base job terminates.
            _dnsTraceTestJobPool.Stop();

            base.Terminate();
        }

        private void DnsTraceScheduleServerRequestJob_OnValidWebResponse(object sender, ScheduleServerRequestJobEventArgs e) {
            if (!IsInTestMode) {
                IList<SyntheticNodeTest> tests = e.ListTests;

                // Tests are enqueued only when CheckInQueueDictionary returns true for the batch.
                if (CheckInQueueDictionary(tests)) {
                    _dnsTraceTestJobPool.Enqueue(tests);
                }
            }
        }

        #endregion
    }
}
