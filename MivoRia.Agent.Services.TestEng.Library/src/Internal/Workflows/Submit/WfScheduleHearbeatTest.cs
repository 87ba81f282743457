using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;

using System;
using System.IO;


using MivoRia.Agent.Domain.ValueTypes.Tests;

using MivoRia.Agent.Foundation.String;
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Submit;


/// <summary>
///     Schedules a heartbeat test for eligible tests and ends their processing.
/// </summary>
/// <seealso cref="IWorkflowStep{ITestEnvelope}" />
internal class WfScheduleHearbeatTest : AbstractWorkflowStep<ITestEnvelope>
{
    protected IHeartbeatTestProcessor HeartbeatTestProcessor { get; }

    ///<inheritdoc />
    public WfScheduleHearbeatTest(IWorkflowStep<ITestEnvelope> nextStep, ICancellationToken cancellationToken,
        IHeartbeatTestProcessor heartbeatTestProcessor) : base(nextStep, cancellationToken)
    {
        // A null processor fails at construction, so Process never has to check it.
        HeartbeatTestProcessor = heartbeatTestProcessor ?? throw new ArgumentNullException(nameof(heartbeatTestProcessor));
    }

    ///<inheritdoc />
    public override void Process(ITestEnvelope testEnvelope)
    {
        // Test envelope cannot be null.
        if (testEnvelope == null)
        {
            // A null envelope stops the chain here instead of reaching the next step.
            throw new InvalidDataException("ITestEnvelope testEnvelope cannot be null.");
        }


      // All three must hold to schedule: the test is single-object or emulated, it carries flag
      // 52, and its context has no "IsHeartbeatTest" key. The last check keeps a test already
      // marked as a heartbeat run from being scheduled again and passes it on instead.
      if((testEnvelope.Test is ISingleObjectTest || testEnvelope.Test is IEmulatedTest) &&
         testEnvelope.Test.Test.TestBitFlags.HasTestFlag((AvailableTestFlag)52L) &&
         !testEnvelope.ContextSettings.ContainsKey("IsHeartbeatTest"))
        {
            // Schedule the heartbeat test.
            HeartbeatTestProcessor.ScheduleHeartbeatTest( testEnvelope);
            // Marking the test as finihsed and exiting this chain.
            ThrowTestProcessingCompletedException(testEnvelope.Test.Test.TestId);
        }
        else
        {

            // Forward it to the next step.
            NextStep.Process(testEnvelope);
        }
    }

    /// <summary>
    /// Stops the processing of a test and sets a flag that signals the puller to remove the test from the queue.
    /// </summary>
    /// <param name="testId">id of the test to remove from the queue.</param>
    /// <exception cref="WorkflowStepCancelledException">Always thrown.</exception>
    protected virtual void ThrowTestProcessingCompletedException(TestId testId)
    {
        // Ends the chain by throwing, not returning, so no later step sees the test; the step name
        // is passed so the puller can tell where processing stopped.
        throw new WorkflowStepCancelledException(testId, nameof(WfScheduleHearbeatTest));
    }
}
