/*
 * Listens on a domain socket endpoint named by the policy and turns each payload it receives into
 * a direct test run. Start creates a new cancellation source and hands RunDirectTests to the
 * socket server as its callback. Stop cancels and disposes that source, so Stop needs a prior
 * Start. Each payload is decoded as UTF-8 JSON into a LegacyTestPayload on a background task and
 * checked by TryValidatePayload. A valid payload is logged and passed to a schedule-server job: on
 * enterprise nodes always the non-browser job, otherwise the job chosen by the monitor set id.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.Policies;
using Newtonsoft.Json;

namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{
    internal class HarmonyTestListener : IHarmonyTestListener
    {
        private IDomainSocketServer DirectTestSocket { get; }
        /// <summary>
        /// Replaced on every Start and disposed by Stop; the socket server holds only its token.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; set; }
        private IHarmonyTestListenerPolicy HarmonyTestListenerPolicy { get; set; }
        private ILogger Log { get; }

        public HarmonyTestListener(IDomainSocketServer domainSockerServer,
            IHarmonyTestListenerPolicy harmonyTestListenerPolicy, ILogger log)
        {
            this.DirectTestSocket = domainSockerServer ?? throw new ArgumentNullException(nameof(domainSockerServer));
            this.HarmonyTestListenerPolicy = harmonyTestListenerPolicy ??
                                             throw new ArgumentNullException(nameof(harmonyTestListenerPolicy));
            this.Log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public void Start()
        {
            // A new source is needed on each Start because Stop disposes the previous one, and a
            // disposed source cannot be reused.
            this.CancellationTokenSource = new CancellationTokenSource();
            this.Log.From().Info("Starting Harmony test listener on {0}", this.HarmonyTestListenerPolicy.EndpointName);
            this.DirectTestSocket.Start(this.HarmonyTestListenerPolicy.EndpointName, RunDirectTests,
                this.CancellationTokenSource.Token);
        }

        public void Stop()
        {
            // Cancel runs before Dispose so the token handed to the socket server is seen as
            // cancelled. Before any Start this property is null.
            this.CancellationTokenSource.Cancel();
            this.Log.From().Info("Stopping Harmony test listener on {0}", this.HarmonyTestListenerPolicy.EndpointName);
            this.CancellationTokenSource.Dispose();
        }

        /// <summary>
        /// This method handles the Direct test asynchronously.
        /// </summary>
        /// <param name="payload"></param>
        protected void RunDirectTests(byte[] payload)
        {
            // Both checks are read on the calling thread before Task.Run, so the task uses the
            // node type and job presence as they were when the payload arrived.
            bool isEnterpriseNode = SyntheticNodeConfigurationJob.ConfigurationDataCurrent?.IsSyntheticNetworkTypeEnterprise ?? false;
            bool hasNonBrowserScheduleServerRequestJob = NonBrowserScheduleServerRequestJob.Instance != null;
            // call SsrJob method to run Direct tests, which should not wait for a V2 response.
            Task.Run(() =>
            {
                // The work runs on the thread pool so the socket callback returns at once. A null
                // or empty payload is dropped without a log entry.
                if (payload == null || !payload.Any())
                {
                    return;
                }

                // Text that is only whitespace is also dropped silently.
                var payloadString = Encoding.UTF8.GetString(payload);

                if (string.IsNullOrWhiteSpace(payloadString))
                {
                    return;
                }

                LegacyTestPayload legacyTest;
                try
                {
                    // JSON text of null deserializes to a null object rather than throwing;
                    // TryValidatePayload rejects it.
                    legacyTest = JsonConvert.DeserializeObject<LegacyTestPayload>(payloadString);
                }
                catch (Exception e)
                {
                    this.Log.From().Error("Error deserializing the payload. " + e.Message);
                    return;
                }

                // Validation logs every problem itself, so the caller only has to return.
                if (!TryValidatePayload(legacyTest, out DateTime expectedRuntime, out DateTime messageDateTime))
                {
                    return;
                }

                // The elapsed time is now minus the message timestamp; for example, a timestamp
                // 250 ms before UtcNow logs 250 ms.
                this.Log.From().Info("Test Payload received. " +
                                     $"id={legacyTest.TestId}, " +
                                     $"g={legacyTest.MonitorSetId}, " +
                                     $"expected-runtime={DateTimeUtility.GetString(expectedRuntime, DateTimeUtility.Format.FileName)}, " +
                                     $"workflow-id={legacyTest.WorkFlowId} " +
                                     $"message-timestamp={DateTimeUtility.GetString(messageDateTime, DateTimeUtility.Format.FullDate)} " +
                                     $"elapsed-post-time={(DateTime.UtcNow-messageDateTime).TotalMilliseconds} ms" +
                                     ".");

                // Enterprise nodes skip the monitor-type switch. Every test goes to the
                // non-browser job whatever its MonitorSetId, and the task returns here whether or
                // not the test ran.
                if (isEnterpriseNode)
                {
                    if (hasNonBrowserScheduleServerRequestJob)
                    {
                        NonBrowserScheduleServerRequestJob.Instance.ExecuteDirectTests(legacyTest.Payload, (byte) legacyTest.MonitorSetId,
                            legacyTest.WorkFlowId, legacyTest.TestId, expectedRuntime);
                    }
                    else
                    {
                        this.Log.From().Error("NonBrowserScheduleServerRequestJob is not instantiated for the Enterprise Node. Dropping the test.");
                    }
                    return;
                }

                BaseScheduleServerRequestJob instance;
                // Values with no matching case, and jobs whose Instance is null, both lead to the
                // error log below.
                switch ((AvailableMonitorType)legacyTest.MonitorSetId)
                {
                    case AvailableMonitorType.WebTest:
                        instance = ScheduleServerRequestJob.Instance;
                        break;
                    case AvailableMonitorType.BasicTest:
                        instance = SingleObjectScheduleServerRequestJob.Instance;
                        break;
                    case AvailableMonitorType.EmulatedTest:
                        instance = EmulatedScheduleServerRequestJob.Instance;
                        break;
                    case AvailableMonitorType.Traceroute:
                        instance = TraceRouteScheduleServerRequestJob.Instance;
                        break;
                    case AvailableMonitorType.DnsTrace:
                        instance = DnsTraceScheduleServerRequestJob.Instance;
                        break;
                    default:
                        instance = null;
                        break;
                }

                if (instance != null)
                {
                    instance.ExecuteDirectTests(legacyTest.Payload, (byte)legacyTest.MonitorSetId,
                        legacyTest.WorkFlowId, legacyTest.TestId, expectedRuntime);
                }
                else
                {
                    // nameof(instance) puts the literal word "instance" in the message, not the
                    // job type.
                    this.Log.From()
                        .Error($"{nameof(instance)} is not instantiated for the Monitor Set: {(byte)legacyTest.MonitorSetId}. Dropping the test.");
                }

            });
        }

        /// <summary>
        /// Checks every field instead of stopping at the first failure, so one payload can log
        /// several errors; only a null payload returns early. Both out values start at
        /// DateTime.MinValue, and a failed TryParse also leaves them at that value.
        /// </summary>
        private bool TryValidatePayload(LegacyTestPayload legacyTest, out DateTime expectedRuntime, out DateTime messageDateTime)
        {
            bool retVal = true;

            expectedRuntime = DateTime.MinValue;
            messageDateTime = DateTime.MinValue;

            if (legacyTest == null)
            {
                Log.From().Error("LegacyTestPayload is null. Dropping the tests.");
                return false;
            }

            // With RoundtripKind, a value ending in Z parses with Kind Utc, a value with an offset
            // is converted to local time, and a value with neither has Kind Unspecified.
            if (string.IsNullOrWhiteSpace(legacyTest.ExpectedRuntime) ||
                !DateTime.TryParse(legacyTest.ExpectedRuntime, null, System.Globalization.DateTimeStyles.RoundtripKind,
                    out expectedRuntime))
            {
                Log.From().Error(
                    "ExpectedRuntime is invalid. ExpectedRuntime is mandatory for processing direct tests. Dropping the tests.");
                retVal = false;
            }

            if (string.IsNullOrWhiteSpace(legacyTest.WorkFlowId))
            {
                Log.From().Error(
                    "WorkFlowId is null. Workflow ID is mandatory for processing direct tests. Dropping the tests.");
                retVal = false;
            }

            if (string.IsNullOrWhiteSpace(legacyTest.TestId))
            {
                Log.From().Error(
                    "TestId is not passed in the request. TestId is mandatory for processing direct tests. Dropping the tests.");
                retVal = false;
            }

            // Only null is rejected here; an empty byte array passes.
            if (legacyTest.Payload == null)
            {
                Log.From().Error(
                    "Error with Direct test processing. The binary test payload is null and could not be processed further. Dropping the tests.");
                retVal = false;
            }

            // The same parsing rules as ExpectedRuntime apply, and the parsed value feeds the
            // elapsed-time figure in the log.
            if (string.IsNullOrWhiteSpace(legacyTest.MessageTimeStamp) ||
                !DateTime.TryParse(legacyTest.MessageTimeStamp, null,
                    System.Globalization.DateTimeStyles.RoundtripKind, out messageDateTime))
            {
                Log.From().Error(
                    "ExpectedRuntime is invalid. Message timestamp is tampered. Dropping the tests.");
                retVal = false;
            }

            return retVal;
        }
    }
}
