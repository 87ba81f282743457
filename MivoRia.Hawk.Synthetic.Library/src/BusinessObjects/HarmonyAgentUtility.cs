/*
 * Sends plain-text notices to a local agent over a fixed Unix domain socket path: a network-outage
 * message, or, when free-standing mode is on, a comma-separated test key, monitor set id and
 * workflow id marking a test's end. Each message opens a new connection, sends its UTF-8 bytes
 * once and closes. Socket errors from the outage notice reach the caller; errors from the test-end
 * notice are logged and swallowed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using System.Text;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Mono.Posix;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal static class HarmonyAgentUtility
    {
        const string LegacySocketForHarmonyMessaging = "/var/tmp/MivoRia/legacycapacity.sock";
        const int LegacySocketMaxIoWait = 1000;
        const string NetworkOutageNotificationMessage = "LegacyNetworkOutageDetected";

        // DI
        static ILogger Log => LoggerSingleton.ILog;

        public static void NotifyNetworkOutage()
        {
            MessageHarmonyThroughSocket(NetworkOutageNotificationMessage);
        }

        public static void NotifyTestEndIfEnabled(SyntheticNodeTest test)
        {
            if (CommonConfiguration.FreeStandingHarmonyEnabled == false)
                return;

            // The message is built before validation so the malformed case can log exactly what
            // would have been sent; key "a", set 7 and workflow "w" give "a,7,w".
            var msg = string.Format("{0},{1},{2}", test.TestKey, test.MonitorSetId, test.ReservedWorkFlowId);

            var measure = string.Empty;

            try
            {
                // A blank key or workflow id is logged as a failure and nothing is sent.
                if (string.IsNullOrWhiteSpace(test.TestKey) || string.IsNullOrWhiteSpace(test.ReservedWorkFlowId))
                {
                    Log.From()
                       .Error("NOTIFY HARMONY FAILED! Harmony will reclaim capacity in a few minutes: " +
                              "malformed-msg=\"" + msg + "\"");
                    return;
                }

                // Used only for logging: it adds readable fields, the monitor type acronym and the
                // ISO 8601 UTC report window, that are not sent over the socket.
                measure = "id=" + test.TestKey +
                          ", m=" + MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeUtility.GetMonitorTypeAcronym((AvailableMonitorType)test.MonitorTypeId) + ", " +
                          string.Format("g={0}, ", test.MonitorSetId) +
                          "rpt-window=" + DateTimeUtility.GetString(
                              test.ReportWindowTime, DateTimeUtility.Format.Iso8601Utc) +
                          ", workflowId=" + test.ReservedWorkFlowId;

                Log.From().Info("NOTIFY HARMONY - release test workflow: " + measure);
                MessageHarmonyThroughSocket(msg);
            }
            catch (Exception ex)
            {
                // The logged measure is empty if the failure came before it was built.
                Log?.From().Error(ex, "NOTIFY HARMONY FAILED! Harmony will reclaim capacity in a few minutes: " + measure);
            }
        }

        static void MessageHarmonyThroughSocket(string message)
        {
            // we will let exception happen and be logged by the caller
            using (var socket = new Socket(AddressFamily.Unix, SocketType.Stream,
                                           ProtocolType.IP))
            {
                var endpoint = new UnixEndPoint(LegacySocketForHarmonyMessaging);
                // Connect throws if nothing listens at the path; the timeout is set afterwards, so
                // it bounds only Send, at 1000 ms.
                socket.Connect(endpoint);

                //the most we'd wait is 1 sec
                socket.SendTimeout = LegacySocketMaxIoWait;
                var bytes = Encoding.UTF8.GetBytes(message);

                socket.Send(bytes);
            }
        }
    }
}
