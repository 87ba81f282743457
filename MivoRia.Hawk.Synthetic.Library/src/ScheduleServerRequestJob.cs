using System;
using System.Collections.Generic;
using System.Globalization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Fetches browser tests from the schedule server and keeps them pending until a browser
    /// process of the <see cref="ChromeBrowserManagerJob"/> takes them. Tests a browser could not
    /// finish are put back ("busy pending") and handed out again first.
    /// </summary>
    public class ScheduleServerRequestJob : BaseScheduleServerRequestJob
    {
        #region Parameters

        private const string ParameterIsBrowserChromeActive = "ScheduleServerRequestJobIsBrowserChromeActive";
        private const string ParameterIsBrowserChromeActiveDescription = "If set, browser tests are run in Chrome.";
        private const string ParameterIsBrowserResponseListenerActive = "ScheduleServerRequestJobIsBrowserResponseListenerActive";
        private const string ParameterIsBrowserResponseListenerActiveDescription = "If set, browser results are verified by the browser instance's listener rather than by the node.";
        private const string ParameterRunFreqSec = "ScheduleServerRequestJobRunFreqSec";
        private const string ParameterRunFreqSecDescription = "Specifies the #-of-seconds between browser test requests to the Schedule-Server.";
        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits = new ConfigParameterIntegerLimits(20, 1, 300);

        private static bool _isBrowserChromeActive = true;
        private static bool _isBrowserResponseListenerActive = false;
        private static int _runFreqSec = ParameterRunFreqSecLimits.DefaultInt;

        #endregion

        #region Local Storage

        private static readonly object _lockObject = new object();
        private static ScheduleServerRequestJob _instance;

        private readonly bool _isIEBrowserInstance;
        private readonly byte _maxBrowserProcesses;
        private readonly int _applicationIndex;
        private readonly object _lockPending = new object();
        private readonly LinkedList<SyntheticNodeTest> _listPendingTestsChrome = new LinkedList<SyntheticNodeTest>();

        #endregion

        #region Properties

        public static ScheduleServerRequestJob Instance
        {
            get { return _instance; }
        }

        public static bool IsBrowserChromeActive
        {
            get { return _isBrowserChromeActive; }
        }

        public static bool IsBrowserResponseListenerActive
        {
            get { return _isBrowserResponseListenerActive; }
        }

        public bool IsIEBrowserInstance
        {
            get { return _isIEBrowserInstance; }
        }

        /// <summary>
        /// -1 for the node itself, else the index of the browser instance this job runs in.
        /// </summary>
        public int ApplicationIndex
        {
            get { return _applicationIndex; }
        }

        /// <summary>
        /// The manager whose Chrome processes run the fetched tests; resumed when tests arrive.
        /// </summary>
        public ChromeBrowserManagerJob ChromeManagerJob { get; set; }

        public int CountPendingTestsChrome
        {
            get
            {
                lock (_lockPending)
                {
                    return _listPendingTestsChrome.Count;
                }
            }
        }

        /// <summary>
        /// As many tests as there are browser processes without a pending test.
        /// </summary>
        protected override int MaxTestsToRequest
        {
            get { return Math.Max(0, _maxBrowserProcesses - CountPendingTestsChrome); }
        }

        #endregion

        #region Constructors and Initialization

        private ScheduleServerRequestJob(bool isIEBrowserInstance, byte maxBrowserProcesses, int applicationIndex, INotifyNetworkOutage notifyNetworkOutage)
            : base(notifyNetworkOutage, AvailableMonitorType.WebTest, _runFreqSec, 2500)
        {
            _isIEBrowserInstance = isIEBrowserInstance;
            _maxBrowserProcesses = maxBrowserProcesses;
            _applicationIndex = applicationIndex;
            OnValidWebResponse += ScheduleServerRequestJob_OnValidWebResponse;
        }

        public static void AddParameters(ConfigParameterContainer parameters, bool isBrowserInstance)
        {
            var param = new ConfigParameter(ParameterIsBrowserChromeActive, ParameterIsBrowserChromeActiveDescription, _isBrowserChromeActive);
            param.OnSetValue += (sender, e) => _isBrowserChromeActive = ((ConfigParameter)sender).ValueBool;
            parameters.Add(param);

            param = new ConfigParameter(ParameterIsBrowserResponseListenerActive, ParameterIsBrowserResponseListenerActiveDescription, _isBrowserResponseListenerActive);
            param.OnSetValue += (sender, e) => _isBrowserResponseListenerActive = ((ConfigParameter)sender).ValueBool;
            parameters.Add(param);

            // A browser instance polls at the node's pace; only the node lets it be changed.
            if (!isBrowserInstance)
            {
                param = new ConfigParameter(ParameterRunFreqSec, ParameterRunFreqSecDescription, ParameterRunFreqSecLimits);
                param.OnSetValue += (sender, e) => _runFreqSec = ((ConfigParameter)sender).ValueInt;
                parameters.Add(param);
            }
        }

        public static ScheduleServerRequestJob Init(bool isIEBrowserInstance, byte maxBrowserProcesses, int applicationIndex = -1, INotifyNetworkOutage notifyNetworkOutage = null)
        {
            lock (_lockObject)
            {
                if (_instance != null)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The '{0}' has already been initialized.", typeof(ScheduleServerRequestJob).Name));
                }

                _instance = new ScheduleServerRequestJob(isIEBrowserInstance, maxBrowserProcesses, applicationIndex, notifyNetworkOutage);
            }

            return _instance;
        }

        #endregion

        #region Pending tests

        /// <summary>
        /// Queues a test for the next free Chrome process; doResume wakes the manager at once.
        /// </summary>
        public void EnqueuePendingTestsChrome(SyntheticNodeTest test, bool doResume)
        {
            if (test == null)
            {
                return;
            }

            lock (_lockPending)
            {
                _listPendingTestsChrome.AddLast(test);
            }

            if (doResume)
            {
                ResumeChromeManager();
            }
        }

        /// <summary>
        /// Takes the next pending test, or null when there is none.
        /// </summary>
        public SyntheticNodeTest DequeuePendingTestChrome()
        {
            lock (_lockPending)
            {
                LinkedListNode<SyntheticNodeTest> first = _listPendingTestsChrome.First;
                if (first == null)
                {
                    return null;
                }

                _listPendingTestsChrome.RemoveFirst();
                return first.Value;
            }
        }

        /// <summary>
        /// A test that a browser took but could not finish is put in front of the pending tests so
        /// it runs next.
        /// </summary>
        public void ReassignToBusyPending(SyntheticNodeTest test, bool isChrome)
        {
            if (test == null)
            {
                return;
            }

            if (isChrome)
            {
                lock (_lockPending)
                {
                    _listPendingTestsChrome.AddFirst(test);
                }
                ResumeChromeManager();
            }
            else
            {
                RemoveFromInQueueDictionary(test);
            }
        }

        private void ResumeChromeManager()
        {
            ChromeBrowserManagerJob manager = ChromeManagerJob;
            if (manager != null && manager.IsInitialized)
            {
                manager.Resume();
            }
        }

        #endregion

        #region BaseScheduleServerRequestJob

        public override void ExecuteDirectTests(byte[] testPayload, byte monitorSetId, string workflowId, string testId, DateTime expectedRuntime)
        {
            ValidateResponseData(testPayload, monitorSetId, workflowId, testId, expectedRuntime);
        }

        protected override void ResumeWithoutPool()
        {
            base.Resume();
        }

        protected override bool HasMoreWebRequests()
        {
            if (!IsInTestMode && !CommonConfiguration.FreeStandingHarmonyEnabled && _isBrowserChromeActive && 0 < MaxTestsToRequest)
            {
                MakeRequest();
            }

            return base.HasMoreWebRequests();
        }

        private void ScheduleServerRequestJob_OnValidWebResponse(object sender, ScheduleServerRequestJobEventArgs e)
        {
            if (!IsInTestMode)
            {
                EnqueueTests(e.ListTests);
            }
        }

        /// <summary>
        /// Tests for the browser processes, from this job's own request or from the node's request
        /// made on their behalf; tests already queued are dropped.
        /// </summary>
        public void EnqueueTests(IList<SyntheticNodeTest> listTests)
        {
            if (!CheckInQueueDictionary(listTests))
            {
                return;
            }

            foreach (SyntheticNodeTest test in listTests)
            {
                EnqueuePendingTestsChrome(test, false);
            }
            ResumeChromeManager();
        }

        /// <summary>
        /// How many tests the node may ask for on behalf of the browser processes now, and whether
        /// tests still wait for a free process.
        /// </summary>
        public int UpdateMaxTestsToRequest(bool doLog, out bool hasPendingTests)
        {
            int countPending = CountPendingTestsChrome;
            hasPendingTests = 0 < countPending;
            int maxTests = _isBrowserChromeActive ? MaxTestsToRequest : 0;
            if (doLog)
            {
                Log?.Debug("{0}.UpdateMaxTestsToRequest - max {1}, pending {2}", GetType().Name, maxTests, countPending);
            }
            return maxTests;
        }

        #endregion
    }
}
