/*
 * Serves the WebSocket endpoint the browser talks to, using text messages made of a code,
 * optionally followed by a space and a payload. On GET_TEST it replies with SEND_TEST and the JSON
 * of the tester's current test. On TEST_RESULTS it strips the code and passes the payload to the
 * tester. The logger and tester are static and set by ChromeBrowserTester's constructor, so every
 * connection shares them.
 */
using MivoRia.Common.Interfaces.Core;
using System;
using WebSocketSharp;
using WebSocketSharp.Server;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.IO;

namespace MivoRia.Hawk.Synthetic.Library
{
    public class ChromeTestWebsocketBehavior : WebSocketBehavior
    {
        private static ILogger _log;
        private static ChromeBrowserTester _chromeBrowserTesterInstance;

        private static object _lockPendingTests = new object();

        private const string MessageCodeGetTest = "GET_TEST";
        private const string MessageCodeSendTest = "SEND_TEST";
        private const string MessageCodeTestResults = "TEST_RESULTS";

        public static void SetLogger(ILogger logger) {
            _log = logger;
        }

        public static void SetChromeTesterInstance(ChromeBrowserTester tester)
        {
            _chromeBrowserTesterInstance = tester;
        }

        protected override void OnOpen()
        {
            _log?.Info(typeof(ChromeTestWebsocketBehavior).Name + " - Connected to Chrome.");
            base.OnOpen();
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            // Only text frames are handled; binary and control frames are ignored.
            if (e.Type == Opcode.Text)
            {
                if (!e.IsSend)
                {
                    // Matches when the message starts with the code, so both "GET_TEST" and
                    // "GET_TEST x" are accepted.
                    if (e.Data.IndexOf(MessageCodeGetTest) == 0)
                    {
                        _log?.Info(typeof(ChromeTestWebsocketBehavior).Name + " - Received GET_TEST message.");
                        SyntheticNodeTest test = _chromeBrowserTesterInstance.GetReadyTest();
                        // No reply is sent when there is no current test.
                        if (test != null)
                        {
                            string test_msg = JsonObject.ToJson<SyntheticNodeTest>(test, null, false);
                            Send(MessageCodeSendTest + " " + test_msg);
                        }
                        return;
                    }

                    if (e.Data.IndexOf(MessageCodeTestResults) == 0)
                    {
                        _log?.Info(typeof(ChromeTestWebsocketBehavior).Name + " - Received TEST_RESULTS message.");

                        // Replace removes every occurrence of "TEST_RESULTS " anywhere in the
                        // text; for example, "TEST_RESULTS {...}" becomes "{...}".
                        string test_results = e.Data.Replace(MessageCodeTestResults + " ", string.Empty);
                        // Throws if no ChromeBrowserTester has been constructed, because the
                        // static instance would still be null.
                        _chromeBrowserTesterInstance.ProcessResultsFromExtension(test_results);
                    }
                }
            }
        }

        protected override void OnError(ErrorEventArgs e)
        {
            _log?.Info(typeof(ChromeTestWebsocketBehavior).Name + " - Error: " + e.Message + ".");
            base.OnError(e);
        }

        protected override void OnClose(CloseEventArgs e)
        {
            _log?.Info(typeof(ChromeTestWebsocketBehavior).Name + " - Close: " + e.Reason + " code: " + e.Code + ".");
            base.OnClose(e);
        }
    }
}
