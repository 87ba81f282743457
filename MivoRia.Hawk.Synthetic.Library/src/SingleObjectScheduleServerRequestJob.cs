/*
 * Fetches single-object tests from the schedule server and hands them to the
 * SingleObjectWinHttpJobPool singleton. Initialize binds the pool, and the first DoWork starts it.
 * Each HasMoreWebRequests call asks for more tests when the pool's queue is shorter than its job
 * count, and valid responses are enqueued into the pool through the OnValidWebResponse handler.
 * Pause, Resume and Terminate are forwarded to the pool. In test mode the pool is not started and
 * tests are neither requested nor queued.
 */
using System;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;

namespace MivoRia.Hawk.Synthetic.Library
{
    public class SingleObjectScheduleServerRequestJob : BaseScheduleServerRequestJob
    {
        private static object _lockObject = new object();
        private static SingleObjectScheduleServerRequestJob _instance;
        private SingleObjectWinHttpJobPool _singleObjectWinHttpJobPool;

        public static SingleObjectScheduleServerRequestJob Instance
        {
            get { return _instance; }
        }

        protected override int MaxTestsToRequest
        {
            get
            {
                // Zero until Initialize has bound the pool; after that the pool decides how many
                // tests may be requested.
                return _singleObjectWinHttpJobPool == null
                           ? 0
                           : _singleObjectWinHttpJobPool.MaxTestsToRequest;
            }
        }

        private SingleObjectScheduleServerRequestJob(INotifyNetworkOutage notifyNetworkOutage)
            : base(notifyNetworkOutage, AvailableMonitorType.SingleObject, CommonConfiguration.SingleObjectScheduleServerRequestJobRunFreqSec, 2500)
        {
            // Hooked at construction, so every valid response from the first request on reaches
            // the pool.
            OnValidWebResponse += SingleObjectScheduleServerRequestJob_OnValidWebResponse;
        }

        /// <summary>
        /// Allows one instance per process; a second call throws.
        /// </summary>
        public static SingleObjectScheduleServerRequestJob Init(INotifyNetworkOutage notifyNetworkOutage = null)
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new SingleObjectScheduleServerRequestJob(notifyNetworkOutage);
                }
                else
                {
                    throw new InvalidOperationException("The 'SingleObjectScheduleServerRequestJob' has already been initialized.");
                }
            }

            return _instance;
        }

        public override bool DoWork()
        {
            // Relies on Initialize having bound the pool. The pool is started once, on the first
            // iteration, and the start is skipped in test mode.
            if (_isFirstIteration)
            {
                if (!IsInTestMode)
                {
                    _singleObjectWinHttpJobPool.Start();
                }

                _isFirstIteration = false;
            }

            return base.DoWork();
        }

        public override void ExecuteDirectTests(byte[] testPayload, byte monitorSetId, string workflowId, string testId, DateTime expectedRuntime)
        {
            // Passes a supplied payload straight to response validation as if it came from the
            // server, with no web request.
            ValidateResponseData(testPayload, monitorSetId, workflowId, testId, expectedRuntime);
        }

        public override void Pause()
        {
            base.Pause();
            _singleObjectWinHttpJobPool.Pause();
        }

        public override void Resume()
        {
            base.Resume();
            _singleObjectWinHttpJobPool.Resume();
        }

        protected override void Initialize()
        {
            _singleObjectWinHttpJobPool = SingleObjectWinHttpJobPool.Instance;
            if (_singleObjectWinHttpJobPool == null)
            {
                throw new InvalidOperationException("The 'SingleObjectWinHttpJobPool' was not instantiated.");
            }

            base.Initialize();
        }

        /// <summary>
        /// Resumes the request job alone and leaves the pool paused.
        /// </summary>
        protected override void ResumeWithoutPool()
        {
            base.Resume();
        }

        protected override bool HasMoreWebRequests()
        {
            // When FreeStandingHarmonyEnabled is set, the job neither requests tests nor falls
            // back to the base check.
            if (CommonConfiguration.FreeStandingHarmonyEnabled)
            {
                return false;
            }

            var config = SyntheticNodeConfigurationJob.ConfigurationDataCurrent;
            var isJobsGroupSingleObjectEnabled = config == null
                                                     ? true //< Default to enabled.
                                                     : config.IsEnabledForMonitorTypeGroupSingleObject;

            if (!IsInTestMode && isJobsGroupSingleObjectEnabled)
            {
                // Requests only when fewer items are queued than there are jobs; for example, 3
                // queued with 5 jobs triggers a request, while 5 with 5 does not.
                if (_singleObjectWinHttpJobPool.CountQueue < _singleObjectWinHttpJobPool.CountJobs)
                {
                    MakeRequest();        
                }
            }

            return base.HasMoreWebRequests();
        }

        protected override void Terminate()
        {
            _singleObjectWinHttpJobPool.Stop();

            base.Terminate();
        }

        private void SingleObjectScheduleServerRequestJob_OnValidWebResponse(object sender, ScheduleServerRequestJobEventArgs e)
        {
            if (!IsInTestMode)
            {
                // In test mode the received tests are dropped rather than queued.
                _singleObjectWinHttpJobPool.Enqueue(e.ListTests);
            }
        }
    }
}
