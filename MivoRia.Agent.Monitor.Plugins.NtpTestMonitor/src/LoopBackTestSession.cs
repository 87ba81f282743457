using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using System;
using System.Linq;
using System.Net;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor
{
    /// <summary>
    /// This is what does the work during an execution.
    /// </summary>
    internal class LoopBackTestSession : WebDriverSessionBase
    {
        /// <summary>
        /// The name of this test monitor.
        /// </summary>
        public const string TestMonitorName = "Mivoria Network Time Protocol (NTP) Loopback Test Monitor";

        /// <summary>
        /// Create an instance of a test session that uses this test.
        /// </summary>
        /// <param name="context">Defines the context of this execution.</param>
        public LoopBackTestSession(NtpMonitorContext context)
            : base(
                TestMonitorName,
                context.LoggerServices,
                ResourceManagementStrategy.None,
                NtpTestResults.Create(context.CurrentTimestamp))
        {
            _context = context;
            // The base class holds the results as ITestResults; the cast is valid because the
            // constructor passes in an NtpTestResults, and keeping the typed copy lets EndSession
            // set the end time.
            _results = (NtpTestResults) TestResults;
        }

        /// <summary>
        /// The page that takes the place of a destination web page.
        /// </summary>
        public NtpMonitorTestResults CurrentPage { get; } = new NtpMonitorTestResults();

        /// <summary>
        /// The step that is currently being executed.
        /// </summary>
        public NtpStepResults CurrentStep => CurrentPage.CurrentStep;

        /// <summary>
        /// The current url of the current page.
        /// </summary>
        public override Uri CurrentUrl
        {
            // Null until Get has been called.
            get { return _currentUrl; }
        }

        /// <summary>
        /// Complete this test session and return the test results.
        /// </summary>
        /// <returns>Returns the results of this test session.</returns>
        public override ITestResults EndSession()
        {
            // The end time is read from the context at the moment the session ends, not when it
            // was created, so the results cover the whole session.
            _results.SetEndTime(_context.CurrentTimestamp);
            return _results;
        }

        /// <summary>
        /// Start a session with the specified capabilities.
        /// </summary>
        /// <param name="desiredCapabilities">Defines specific capabilities that will be used for this session.</param>
        public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
        {
        }

        /// <summary>
        /// Simulate the navigate to this url.
        /// </summary>
        /// <param name="url">Defines the current url.</param>
        public override void Get(Uri url)
        {
            _currentUrl = url;
            // Only the last metric of the current step is filled; with no metrics yet the step is
            // left unchanged and only the URL is recorded.
            var currentMetric = (NtpMetrics)(CurrentStep.Metrics.Count > 0 ? CurrentStep.Metrics.Last() : null);

            if (currentMetric != null)
            {
                currentMetric.Address = HostAddress;
                currentMetric.Port = HostAddressPort;
                currentMetric.HostName = HostName;
                currentMetric.DnsTiming = DnsTiming;
                currentMetric.ReceiveTiming = ReceiveTiming;
                currentMetric.LocalClockOffset = LocalClockOffset;
                currentMetric.RoundTripDelay = RoundTripDelay;
                currentMetric.RootDelay = RootDelay;
                currentMetric.RootDispersion = RootDispersion;
            }
        }

        #region internal members

        /// <summary>
        /// Every visit reports this same fixed address whatever URL is given; the URL only changes
        /// CurrentUrl.
        /// </summary>
        private static readonly IPAddress HostAddress = new IPAddress(0x0);

        private static readonly TimeFrame DnsTiming;
        private static readonly TimeMetric LocalClockOffset;

        /// <summary>
        /// 123 is the standard NTP port.
        /// </summary>
        private const ushort HostAddressPort = 123;

        private static readonly TimeFrame ReceiveTiming;
        private static readonly TimeMetric RootDelay;
        private static readonly TimeMetric RootDispersion;
        private static readonly TimeMetric RoundTripDelay;

        static LoopBackTestSession()
        {
            // These canned values are distinct (10 to 13), so each can be told apart in the
            // reported results.
            LocalClockOffset = new TimeMetric(13);
            RootDelay = new TimeMetric(10);
            RootDispersion = new TimeMetric(11);
            RoundTripDelay = new TimeMetric(12);

            int counter = 1;
            // The post-increment hands 1 to the DNS frame and 2 to the receive frame, so DNS spans
            // timestamps 0 to 1 and receive spans 1 to 2, back to back.
            DnsTiming = MakeTimeFrame(counter++);
            ReceiveTiming = MakeTimeFrame(counter++);
        }

        /// <summary>
        /// Builds a frame that ends at v and starts one unit earlier; for v = 2 that is 1 to 2.
        /// </summary>
        private static TimeFrame MakeTimeFrame(int v)
        {
            return new TimeFrame(new Timestamp(v - 1), new Timestamp(v));
        }

        private readonly NtpMonitorContext _context;

        private const string HostName = "mivoria.loopback.test";

        private Uri _currentUrl;

        private readonly NtpTestResults _results;

        #endregion internal members
    }
}
