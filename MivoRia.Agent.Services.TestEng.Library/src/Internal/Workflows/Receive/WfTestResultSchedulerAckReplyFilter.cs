/*
 * Acts as a pass-through step for test envelopes that, as a side effect, sends an
 * acknowledge-test-run message for plain top-level runs. IsAllowed validates the envelope and
 * checks five envelope conditions. Only when none of them holds does it build the acknowledgement
 * and hand it to the message dispatcher. The acknowledgement carries the test id, the monitor set
 * id, the report window time and a set of global variables. CreateAckTestRunMessage reads those
 * variables from the first monitor result's OtherData, in either of two layouts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.Workflow.Library;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive
{
    internal class WfTestResultSchedulerAckReplyFilter : AbstractFilterWorkflowStep<ITestEnvelope>
    {
        protected virtual IAcknowledgeTestRunMessageFactory AcknowledgeTestRunMessageFactory { get; }
        protected virtual IMessageDispatcher MessageDispatcher { get; }

        public WfTestResultSchedulerAckReplyFilter(IWorkflowStep<ITestEnvelope> nextStep,
            IAcknowledgeTestRunMessageFactory acknowledgeTestRunMessageFactory,
            ICancellationToken cancellationToken, IMessageDispatcher messageDispatcher)
            : base(nextStep, cancellationToken)
        {
            AcknowledgeTestRunMessageFactory = acknowledgeTestRunMessageFactory;
            MessageDispatcher = messageDispatcher;
        }

        protected override bool IsAllowed(ITestEnvelope value)
        {
            // Both null checks throw InvalidDataException before any message is built, so an
            // invalid envelope never produces an acknowledgement.
            if (value == null) throw new InvalidDataException("ITestEnvelope value cannot be null.");
            if (value.GetTestResults() == null) throw new InvalidDataException("value.TestResults cannot be null.");

            // Null when the envelope does not implement ILoggableTestEnvelope, in which case the
            // info log below is skipped.
            var logger = (value as ILoggableTestEnvelope)?.Logger;
            var hasDispatchedChildTests = value.DidRunAddOnTests();
            var hasDispatchedDebugOnErrorTests = value.IsVerifyOnErrorTest();
            var isReentrantTest = value.IsReEntrantTest();
            var isChildTest = value.IsChildTest();
            var isPreAcked = value.IsPreAckedForContinuousTest();
            // Any single true condition suppresses the ack; for example a child test, or a parent
            // whose add-on tests were run, goes straight to returning true without dispatching
            // anything.
            if (!isReentrantTest && !hasDispatchedChildTests && !hasDispatchedDebugOnErrorTests && !isChildTest
                && !isPreAcked)
            {
                var ackMessage = CreateAckTestRunMessage(value);
                MessageDispatcher.DeliverMessage(ackMessage);
                logger?.Info("Test acknowledgement sent.");
            }

            // Returns true on every path that does not throw, so the only effect of this step is
            // the optional dispatched acknowledgement.
            return true;
        }

        private IAcknowledgeTestRunMessage CreateAckTestRunMessage(ITestEnvelope testEnvelope)
        {
            var testId = testEnvelope.GetTestId();
            var monitorSetId = testEnvelope.GetMonitorSetId();
            var testReportWindowTime = testEnvelope.GetTestReportWindowTime();
            var globalVariablesDictionary = new Dictionary<string, string>();
            // First() throws if MonitorResults is empty; only the first monitor result is
            // consulted for global variables.
            var monitorTestResults = testEnvelope.GetTestResults().MonitorResults.First();

            if (monitorTestResults.OtherData.TryGetValue(
                    "common.results.tx.global-variables", out var otherdata))
            {
                // The direct layout must be a Dictionary<string, object> whose values are strings
                // or null; any other type makes one of these casts throw InvalidCastException.
                var globalVars = (Dictionary<string, object>)otherdata;
                globalVariablesDictionary = globalVars.ToDictionary(
                    keyValue => keyValue.Key,
                    keyValue => (string)keyValue.Value);
            }
            else
            {
                // Fallback layout: parallel key and value lists paired by index. If either list is
                // missing or their counts differ, nothing is added and the ack carries an empty
                // variable set.
                if (monitorTestResults.OtherData.TryGetValue(
                        "common.results.tx.global-variables.keys.list-string",
                        out List<string> targetListString)
                    && monitorTestResults.OtherData.TryGetValue(
                        "common.results.tx.global-variables.values.list-string",
                        out List<string> valuesListString)
                    && targetListString.Count == valuesListString.Count)
                {
                    // Later duplicates overwrite earlier ones: keys ["a","a"] with values
                    // ["1","2"] yield a=2.
                    for (var i = 0; i < targetListString.Count; i++)
                        globalVariablesDictionary[targetListString[i]] = valuesListString[i];
                }
            }

            var globalVariables = new GlobalVariables(globalVariablesDictionary);
            return AcknowledgeTestRunMessageFactory.Create(
                testId, monitorSetId, testReportWindowTime, globalVariables);
        }
    }
}
