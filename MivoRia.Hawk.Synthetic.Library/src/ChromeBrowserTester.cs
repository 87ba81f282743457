/*
 * Runs queued synthetic tests one at a time in Chrome, serving each test to the browser over a
 * local WebSocket and passing what comes back to a shared results pool. AddTest fills a locked
 * queue. RunTests takes each test, stores it in the static _nextReadyTest, asks the browser
 * manager job to launch Chrome for it, then blocks until the results pool reports a finished test.
 * The WebSocket behaviour reads _nextReadyTest when the browser asks for work and sends returned
 * data to ProcessResultsFromExtension, which tags it with that same test. The manager job learns
 * the distributor URL only from StartTestDistributor.
 */
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using System;
using System.Net;
using System.Net.Sockets;
using WebSocketSharp.Server;

namespace MivoRia.Hawk.Synthetic.Library
{
    public class ChromeBrowserTester
    {
        private const int DefaultWebSocketPort = 50111;
        /// <summary>
        /// Shared by every tester instance; RunTests starts it the first time it is called.
        /// </summary>
        private static BrowserResultsQueueJobPool _browserResultsQueueJobPool = BrowserResultsQueueJobPool.Init(true);
        private static bool _hasBrowserResultsQueueJobPoolStarted = false;
        private static readonly object _testQueueLock = new object();

        private ILogger _log;
        private ChromeBrowserManagerJob _chromeBrowserManagerJob;
        private string _chromeVersionToUse;
        private WebSocketServer _wsServer;
        private int _webSocketPort = DefaultWebSocketPort;

        private Queue<SyntheticNodeTest> _queueTestsForTester = new Queue<SyntheticNodeTest>();
        /// <summary>
        /// Static, so GetReadyTest returns the test most recently set by any instance.
        /// </summary>
        private static SyntheticNodeTest _nextReadyTest;

        public ChromeBrowserTester(ILogger logger, string chromeVersion, int? webSocketPort = null)
        {
            _log = logger;
            _chromeVersionToUse = chromeVersion;

            if (webSocketPort.HasValue)
            {
                _webSocketPort = webSocketPort.Value;
            }

            // The behaviour class holds these statically, so the most recently constructed tester
            // receives every WebSocket message.
            ChromeTestWebsocketBehavior.SetLogger(_log);
            ChromeTestWebsocketBehavior.SetChromeTesterInstance(this);

            _chromeBrowserManagerJob = ChromeBrowserManagerJob.Init(1);
            _chromeBrowserManagerJob.Log = _log;
            _chromeBrowserManagerJob.UpdateChromeFileInfo();
        }

        public void StartTestDistributor()
        {
            // Stops a server that is already listening before a new one is created on the same
            // port.
            if (_wsServer != null && _wsServer.IsListening)
            {
                _wsServer.Stop();
            }

            var wsPort = _webSocketPort;
            // Bound to loopback only, so only processes on this machine can connect.
            _wsServer = new WebSocketServer(IPAddress.Loopback, wsPort);

            _wsServer.AddWebSocketService<ChromeTestWebsocketBehavior>("/chromeTests");
            _wsServer.Start();
            _chromeBrowserManagerJob.TestDistributorUrl = "ws://" + IPAddress.Loopback + ":" + wsPort + "/chromeTests";

            _log?.Info($"Chrome monitor test distributor started listening on port {wsPort}");
        }

        public void RunTests()
        {
            // The flag is static, so the pool is started once across all instances.
            if (!_hasBrowserResultsQueueJobPoolStarted)
            {
                _browserResultsQueueJobPool.Start();
                _hasBrowserResultsQueueJobPoolStarted = true;
            }

            // Only one test is in flight: the next test is dequeued only after the wait returns,
            // so _nextReadyTest stays the test the browser is working on.
            while (HasMoreTexts())
            {
                _nextReadyTest = GetNextTest();

                _chromeBrowserManagerJob.RunChromeTestForTester(_nextReadyTest, _chromeVersionToUse);
                WaitOneTestFinished();
            }
        }

        public void WaitOneTestFinished()
        {
            _browserResultsQueueJobPool.WaitOneTestFinished();
        }

        public void ProcessResultsFromExtension(string data)
        {
            var results = new Results();

            // Results are tagged with whichever test is current when the data arrives.
            var test = _nextReadyTest;
            var browserResults = new BrowserResultsData(test, data, null, DateTime.UtcNow);

            _browserResultsQueueJobPool.Enqueue(browserResults, true);
        }

        public void Stop()
        {
            // Throws NullReferenceException if StartTestDistributor has never been called.
            _wsServer.Stop();
        }

        public void AddTest(SyntheticNodeTest test)
        {
            lock (_testQueueLock)
            {
                _queueTestsForTester.Enqueue(test);
            }
        }

        private bool HasMoreTexts()
        {
            lock (_testQueueLock)
            {
                return _queueTestsForTester.Count > 0;
            }
        }

        private SyntheticNodeTest GetNextTest()
        {
            // Stays null when the queue is empty.
            SyntheticNodeTest result = null;
            lock (_testQueueLock)
            {
                if (_queueTestsForTester.Count > 0)
                {
                    result = _queueTestsForTester.Dequeue();
                }
            }

            return result;
        }

        public SyntheticNodeTest GetReadyTest()
        {
            return _nextReadyTest;
        }
    }
}
