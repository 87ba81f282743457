/*
 * Shared names for the test engine: three workflow step names, fixed monitor set identifiers, and
 * "TestEng:"-prefixed context keys for queue-time, execution-time and acknowledgement entries.
 */
using System.Collections.Generic;
using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Utility
{
    internal class Constants 
    {
        public const string ReceiveTest = "ReceiveTest";
        public const string ResultsPostProcessing = "ResultsPostProcessing";
        public const string SubmitTest = "SubmitTest";

        /// <summary>
        /// Each identifier wraps a fixed numeric value. The declaration order does not follow the
        /// numbers: 255 is declared before 254.
        /// </summary>
        public static readonly MonitorSetId BrowserMonitorSet = new MonitorSetId(value: 0);
        public static readonly MonitorSetId SingleObjectMonitorSet = new MonitorSetId(value: 2);
        public static readonly MonitorSetId EmulatedMonitorSet = new MonitorSetId(value: 3);
        public static readonly MonitorSetId NetworkMonitorSet = new MonitorSetId(value: 9);
        public static readonly MonitorSetId DnsMonitorSet = new MonitorSetId(value: 10);
        public static readonly MonitorSetId TestResultsMonitorSet = new MonitorSetId(value: 255);
        public static readonly MonitorSetId ChildTestMonitorSet = new MonitorSetId(value: 254);

        /// <summary>
        /// The queue-time and execution keys come as begin, end and duration triples, while
        /// acknowledgement has only a time and a duration.
        /// </summary>
        public const string ContextKeyTimeInQueueBegin = "TestEng:TimeInQueueBegin";
        public const string ContextKeyTimeInQueueEnd = "TestEng:TimeInQueueEnd";
        public const string ContextKeyTimeInQueueDuration = "TestEng:TimeInQueueDuration";
        public const string ContextKeyAgentTestExecutionBegin = "TestEng:AgentTestExecutionBegin";
        public const string ContextKeyAgentTestExecutionEnd = "TestEng:AgentTestExecutionEnd";
        public const string ContextKeyAgentTestExecutionDuration = "TestEng:AgentTestExecutionDuration";
        public const string ContextKeyAgentTestAckTime= "TestEng:AgentTestAckTime";
        public const string ContextKeyAgentTestAckDuration = "TestEng:AgentTestAckDuration";

        /// <summary>
        /// Lists the workflow names in submit, receive, post-processing order, which differs from
        /// the order of the constants above.
        /// </summary>
        internal static readonly IReadOnlyList<string> WorkflowNames =
            new List<string>()
            {
                SubmitTest,
                ReceiveTest,
                ResultsPostProcessing
            };
    }
}
