/*
 * Acts as a workflow filter on finished test envelopes. An errored test that carries the
 * VerifyOnError flag is stamped and sent back to this same service for a second run, and the
 * workflow stops for the first result. IsAllowed combines two checks. CheckDoVerifyOnError looks
 * for a real error code in the first monitor result or in its last step. CheckDidVerifyOnError
 * recognises the repeat run and moves its dispatch stamp from the context settings into the result
 * data. Add-on, re-entrant and child tests, and repeat runs, are allowed through.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive;

/// <summary>
/// Class employing Filter Step Workflow to conditionally verify tests that have resulted in error. 
/// </summary>
internal class WfTestResultsVerifyOnErrorFilter : AbstractFilterWorkflowStep<ITestEnvelope>
{
#region Properties

    protected virtual IExecuteTestMessageFactory ExecuteTestMessageFactory { get; }
    protected virtual IMessageDispatcher MessageDispatcher { get; }

#endregion //Properties

#region Constructors

    public WfTestResultsVerifyOnErrorFilter(IWorkflowStep<ITestEnvelope> nextStep,
                                            ICancellationToken           cancellationToken,
                                            IExecuteTestMessageFactory   executeTestMessageFactory,
                                            IMessageDispatcher           messageDispatcher) : base(nextStep, cancellationToken)
    {
        ExecuteTestMessageFactory = executeTestMessageFactory;
        MessageDispatcher         = messageDispatcher;
    }

#endregion //Constructors

    /// <summary>
    /// Returning false stops the workflow for this envelope, and the only path that returns false
    /// is the one that dispatches a repeat run.
    /// </summary>
    protected override bool IsAllowed(ITestEnvelope value) // value - is TestEnvelope
    {
        if (value == null)
        {
            throw new InvalidDataException("ITestEnvelope value cannot be null.");
        }
        if (value.GetTestResults() == null)
        {
            throw new InvalidDataException("value.TestResults cannot be null.");
        }

        // The logger is null when the envelope is not loggable, so every log call below uses ?.
        IAgentLogger logger = (value as ILoggableTestEnvelope)?.Logger;

        bool isAllowed = true;

        bool doVerifyOnError = this.CheckDoVerifyOnError(value, logger);
        // This runs for every envelope, not only when a repeat is due, so a repeat run's stamp is
        // moved into its results before any branch is chosen.
        bool didVerifyOnError = this.CheckDidVerifyOnError(value);
        bool isTestResultsFromAddOnTest = value.DidRunAddOnTests(); // results of our internal tests' automated challenges (wifi, etc.)
        bool isReEntrantTest            = value.IsReEntrantTest();
        bool isChildTest                = value.IsChildTest();

        // if test is already verify-on-error executed, isAllowed must be true;
        if (doVerifyOnError && !didVerifyOnError && !isTestResultsFromAddOnTest && !isReEntrantTest && !isChildTest)
        {   // if test is not verify-on-error executed and errorred, stop the workflow and dispatch new verify-on-error validation test;
            // This cast throws InvalidCastException for an envelope that is not mutable, unlike
            // the as-cast used for the logger.
            var testEnvelopeMutable = (ITestEnvelopeMutable)value;
            
            // set verify-on-error to true
            testEnvelopeMutable.ContextSettings["common.results.verify-on-error"] = true.ToString();
            // ToBinary keeps the UTC kind, and CheckDidVerifyOnError turns the value back into a
            // DateTime with FromBinary on the repeat run.
            testEnvelopeMutable.ContextSettings["Verify-On-Error-Actual-Runtime"] = DateTime.UtcNow.ToBinary().ToString(CultureInfo.InvariantCulture);
            
            // The same envelope, carrying the two settings just added, is addressed to this
            // service itself.
            var executeTestMessage = this.ExecuteTestMessageFactory.Create(MicroserviceAddress.Self,
                                                                           value);
            
            // send failed test to test engine worker
            this.MessageDispatcher.DeliverMessage(executeTestMessage);
            
            logger?.Warning("Verify-On-Error - Test dispatched.");
       
            isAllowed = false;
        }

        return isAllowed; // if this function returns true, the workflow shall continue to next step.
    }

    private bool CheckDidVerifyOnError(ITestEnvelope envelope)
    {
        var didVerifyOnError = envelope.IsVerifyOnErrorTest();
        // The repeat-run status is returned either way. Results are changed only when the test is
        // not a web browser test and the stamp is present and parses as a long.
        if (didVerifyOnError && !(envelope.Test is IWebBrowserTest) && // WebBrowserTest results cannot be added to monitor results
            envelope.TryGetContextSetting("Verify-On-Error-Actual-Runtime", out var actualRuntimeContextValue) &&
            long.TryParse(actualRuntimeContextValue, CultureInfo.InvariantCulture, out var actualRuntimeTicks))
        {
            var actualRuntime = DateTime.FromBinary(actualRuntimeTicks);

            // add verify-on-error-actual-runtime to TestResults.OtherData
            var testResults = (ITestResultsMutable)envelope.GetTestResults();
            ((IMonitorTestResultsMutable) testResults.MonitorResults.Last()).OtherData["Verify-On-Error-Actual-Runtime"] = actualRuntime;

            // remove verify-on-error-actual-runtime from ContextSettings so that other verify-on-error actions of the same test can be allowed to proceed.
            var envelopeMutable = (ITestEnvelopeMutable)envelope;
            // Removing the stamp stops it from being copied into the results again if the same
            // envelope passes through this filter later.
            envelopeMutable.ContextSettings.Remove("Verify-On-Error-Actual-Runtime");
        }
        
        return didVerifyOnError;
    }

    private bool CheckDoVerifyOnError(ITestEnvelope envelope, IAgentLogger logger)
    {
        var testResults = envelope.GetTestResults();
        // First() and Last() throw InvalidOperationException when there are no monitor results or
        // the first one has no steps, so results must hold at least one of each.
        var monitorOtherData = testResults.MonitorResults.First().OtherData;
        var stepOtherData = testResults.MonitorResults.First().StepResults.Last().OtherData;

        var monitorErrorCode = GetErrorCode(monitorOtherData);
        var stepErrorCode = GetErrorCode(stepOtherData);

        // A response-code-failure code does not count as an error. For example, that monitor code
        // together with an empty step code gives no repeat run.
        var hasMonitorError = !string.IsNullOrEmpty(monitorErrorCode) &&
                              monitorErrorCode != "common.results.error.other.response-code-failure";
        var hasStepError = !string.IsNullOrEmpty(stepErrorCode) &&
                              stepErrorCode != "common.results.error.other.response-code-failure";

        var isVerifyOnError = envelope.HasTestFlag(AvailableTestFlag.VerifyOnError);

        if (isVerifyOnError)
        {
            if (hasMonitorError)
            {
                logger?.Warning("Verify-On-Error - Monitor error: {MonitorErrorCode}.", monitorErrorCode);
            }
            if (hasStepError)
            {
                logger?.Warning("Verify-On-Error - Step error: {StepErrorCode}.", stepErrorCode);
            }

        }
        
        // Both the flag and an error are required, and the warnings above are logged only when the
        // flag is set.
        return (hasMonitorError || hasStepError) && isVerifyOnError;
    }

    private static string GetErrorCode(IReadOnlyDictionary<string, object> otherData)
    {
        // A missing key and a non-string value both give null, which counts as no error.
        return otherData.TryGetValue("common.results.error-code", out var errorCode)
            ? errorCode as string
            : null;
    }
}
