/*
 * Implements a test session that does no network work. Initialize does nothing, Get only records
 * the URL, and EndSession stamps the end time on results that were created at construction from
 * the context's current timestamp.
 */
using System;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using System.Net;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor
{
    internal class PortLoopBackTestSession : WebDriverSessionBase
    {
        public const string TestMonitorName = "Mivoria Network Port TCP/UDP Loopback Test Monitor";

        private readonly PortMonitorContext _context;
        private Uri _currentUrl;
        private readonly PortTestResults _results;

        private static readonly IPAddress HostAddress = new IPAddress(0);
        private const string HostName = "mivoria.loopback.test";
        private static readonly TimeFrame DnsTiming, ReceiveTiming;

        static PortLoopBackTestSession()
        {
            // The counter builds consecutive one-unit frames: DnsTiming spans timestamps 0 to 1,
            // and ReceiveTiming spans 1 to 2.
            int idx = 1;
            DnsTiming = MakeTimeFrame(idx++);
            ReceiveTiming = MakeTimeFrame(idx++);
        }

        private static TimeFrame MakeTimeFrame(int v) => new TimeFrame(new Timestamp(v - 1), new Timestamp(v));
        
        public PortLoopBackTestSession(PortMonitorContext context) : base(TestMonitorName, context.LoggerServices, ResourceManagementStrategy.Managed, PortTestResults.Create(context.CurrentTimestamp))
        {
            _context = context;
            // The cast holds because the base constructor was given a PortTestResults.
            _results = (PortTestResults) TestResults;
        }

        public override Uri CurrentUrl
        {
            get { return _currentUrl; }
        }

        public override ITestResults EndSession()
        {
            _results.SetEndTime(_context.CurrentTimestamp);
            return _results;
        }

       public override void Initialize(ITestMonitorCapabilities desiredCapabilities)
        {
        }

        /// <summary>
        /// Nothing is resolved or connected; CurrentUrl only reflects the last URL passed.
        /// </summary>
        public override void Get(Uri url)
        {
            _currentUrl = url;
        }
    }
}
