/*
 * Singleton that requests trace-route tests from the schedule server and feeds them into the
 * TraceRouteTestJobPool. Initialize() binds the pool, which must already exist, and DoWork()
 * starts it on the first pass. Pause(), Resume() and Terminate() also act on the pool.
 * HasMoreWebRequests() asks for more tests while the pool has fewer queued items than jobs, and
 * the OnValidWebResponse handler enqueues each accepted list into the pool. In test mode the pool
 * is not started, no requests are made here, and no tests are enqueued.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Hawk.Common.BackEndDataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Synthetic.Transaction;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;



namespace MivoRia.Hawk.Synthetic.Library
    {
    /// <summary>
    /// Daemonized trace-route job.
    /// </summary>
    public class TraceRouteScheduleServerRequestJob : BaseScheduleServerRequestJob
        {
        #region Private variables
        private static readonly object _lockObject = new object();
        private static TraceRouteScheduleServerRequestJob _instance;
        private TraceRouteTestJobPool _traceRouteTestJobPool;
        #endregion


        #region Properties
        /// <summary>
        /// Returns singleton instance.
        /// </summary>
        public static TraceRouteScheduleServerRequestJob Instance { get { return _instance; } }

        /// <summary>
        /// The max-# of tests to request per web-request.
        /// </summary>
        protected override int MaxTestsToRequest
            { get { if (null == _traceRouteTestJobPool) return 0; return _traceRouteTestJobPool.MaxTestsToRequest;} }
        #endregion


        #region Constructors
        /// <summary>
        /// Private constructor.
        /// </summary>
        private TraceRouteScheduleServerRequestJob( INotifyNetworkOutage notifyNetworkOutage)
            : base(notifyNetworkOutage, AvailableMonitorType.TraceRoute, CommonConfiguration.TraceRouteScheduleServerRequestJobRunFreqSec, 2500)
            {
            // Hooks up the handler that moves received tests into the pool.
            this.OnValidWebResponse += new EventHandler<ScheduleServerRequestJobEventArgs>(TraceRouteScheduleServerRequestJob_OnValidWebResponse);
            }
        #endregion


        #region Public methods
        /// <summary>
        /// Returns the singleton instance.
        /// </summary>
        public static TraceRouteScheduleServerRequestJob Init(INotifyNetworkOutage notifyNetworkOutage = null)
            {
            lock(_lockObject)
                {
                // A second Init() throws instead of replacing the instance, and the lock keeps two
                // threads from both creating one.
                if (null == _instance) { _instance = new TraceRouteScheduleServerRequestJob(notifyNetworkOutage); }
                else { throw new InvalidOperationException("The 'TraceRouteScheduleServerRequestJob' has already been initialized."); }
                }

            return _instance;
            }


        /// <summary>
        /// See 'Job.DoWork()'.
        /// </summary>
        public override bool DoWork()
            {
            if (_isFirstIteration)
                {
                // The pool is started only on the first pass and not in test mode; the flag is
                // cleared either way.
                if (!IsInTestMode) { _traceRouteTestJobPool.Start(); }
                _isFirstIteration = false;
                }

            return base.DoWork();
            }


        /// <summary>
        /// Executes the given tests directly, by validating the test payload as a response.
        /// </summary>
        public override void ExecuteDirectTests(Byte[] testPayload, Byte monitorSetId, String workflowId, String testId, DateTime expectedRuntime)
            {
            // Direct tests go through the same validation as a server response.
            ValidateResponseData(testPayload, monitorSetId, workflowId, testId, expectedRuntime);
            }
   

        /// <summary>
        /// Pauses the scheduling of new test-server requests, and the subservient pool.
        /// </summary>
        public override void Pause()
            {
            base.Pause();
            // The pool is paused together with the request job; ResumeWithoutPool() below resumes
            // only the request job.
            _traceRouteTestJobPool.Pause();
            }

        
        /// <summary>
        /// Resumes the scheduling of new test-server requests, and the subservient pool.
        /// </summary>
        public override void Resume()
            {
            base.Resume();
            _traceRouteTestJobPool.Resume();
            }  
        #endregion


        #region Polymorphism: 'BaseJob', 'Job'
        protected override void Initialize()
            {
            _traceRouteTestJobPool = TraceRouteTestJobPool.Instance;
            // Throws when TraceRouteTestJobPool has not been initialized before this job.
            if (null == _traceRouteTestJobPool) { throw new InvalidOperationException("The 'TraceRouteTestJobPool' was not instantiated."); }

            base.Initialize();
            }


        protected override void ResumeWithoutPool()
            {
            base.Resume();
            }


        protected override bool HasMoreWebRequests()
            {
            // In free-standing mode no requests are made and none are reported as pending.
            if (CommonConfiguration.FreeStandingHarmonyEnabled) { return false; }

            SyntheticNodeConfigurationData data = SyntheticNodeConfigurationJob.ConfigurationDataCurrent;

            // Data is null on start-up until the configuration is first retrieved.
            bool itemsAreEnabled = (null == data) ? true : data.IsEnabledForMonitorTypeGroupTraceRoute;

            // More tests are requested only while the queue holds fewer items than the pool's job
            // count; null configuration data at start-up counts as enabled.
            if (!IsInTestMode && itemsAreEnabled && _traceRouteTestJobPool.CountQueue < _traceRouteTestJobPool.CountJobs)
                { MakeRequest(0L, false); }

            return base.HasMoreWebRequests();
            }


        protected override void Terminate()
            {
            // The pool is stopped before the base termination runs.
            _traceRouteTestJobPool.Stop();
            base.Terminate();
            }
        #endregion


        #region Private methods
        private void TraceRouteScheduleServerRequestJob_OnValidWebResponse(object sender, ScheduleServerRequestJobEventArgs e)
            {
            if (!IsInTestMode)
                {
                IList<SyntheticNodeTest> listTests = e.ListTests;
                // Tests are enqueued only when CheckInQueueDictionary accepts the list.
                if (CheckInQueueDictionary(listTests))
                    { _traceRouteTestJobPool.Enqueue(listTests, true); }
                }
            }
        #endregion
        }
    }
