/*
 * Filter step that decides whether a test envelope is still current enough to pass. IsAllowed
 * first requires Test, Test.Test and TestManagement to be non-null and throws InvalidDataException
 * otherwise. If the envelope does not yet carry this step's context marker, the step applies
 * optional debug aging, runs the expiry check, and sets the marker only when the test has not
 * expired. An envelope that already carries the marker is allowed without another check. Ad hoc
 * tests are timed against their expected run; other tests are timed against their creation time
 * plus a policy limit.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using JetBrains.Annotations;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Submit;

internal class WfTestExpiryFilter : AbstractFilterWorkflowStep<ITestEnvelope>
{
    protected static readonly string ContextValueStepProcessed = string.Empty;

    /// <summary>
    /// The key is prefixed with the class name so it stays distinct from other steps' context
    /// entries. The stored value is an empty string, so only the presence of the key carries
    /// meaning.
    /// </summary>
    protected const string ContextKeyStepProcessed = "WfTestExpiryFilter:StepProcessed";

    protected ITestExpiryCalculatorPolicy Policy { get; }

    public WfTestExpiryFilter([NotNull] IWorkflowStep<ITestEnvelope> nextStep, [NotNull] ICancellationToken cancellationToken,
        [NotNull] ITestExpiryCalculatorPolicy policy) : base(nextStep, cancellationToken)
    {
        Policy = policy ?? throw new ArgumentNullException(nameof(policy));
    }

    protected override bool IsAllowed([NotNull] ITestEnvelope value)
    {
        ValidateTestEnvelope(value);

        var isProcessed = IsThisStepProcessed(value);
        if (isProcessed == false)
        {
            DebugForceTestAging(value);

            isProcessed = !IsTestExpired(value);
            if (isProcessed) MarkThisStepProcessed(value);
        }

        return isProcessed;
    }

    protected virtual bool IsThisStepProcessed(ITestEnvelope value) => TestEnvelopeUtility.HasContextSetting(value, ContextKeyStepProcessed);

    protected virtual void MarkThisStepProcessed(ITestEnvelope value) => ((ITestEnvelopeMutable)value).ContextSettings[ContextKeyStepProcessed] = ContextValueStepProcessed;

    /// <summary>
    /// The caller's reason is discarded and a fixed expiry message is passed to the base class
    /// instead.
    /// </summary>
    protected override void ThrowFailedProcessingException(string reason) =>
        base.ThrowFailedProcessingException("the test has expired and will be dropped");


    private bool IsTestExpired(ITestEnvelope value)
    {
        var result = false;

        var now = DateTime.UtcNow;
        var testSettings = value.Test.Test;
        var testManagement = value.Test.TestManagement;

        if (testSettings.TestId.IdType == Domain.ValueTypes.Tests.TestIdType.Adhoc)
        {
            // Example for an ad hoc test: ExpectedRuntime is 10:00 and RunMinutesFrequency is 5.
            // An adjusted time of 10:06 counts as expired, while 10:04 does not.
            var actualTime = now - testManagement.ActualRuntimeSpanOffset;
            // An unset ExpectedRuntime (MinValue) falls back to ReportWindowTime.
            var expectedTime = testManagement.ExpectedRuntime != DateTime.MinValue ? testManagement.ExpectedRuntime : testManagement.ReportWindowTime;
            result = expectedTime + new TimeSpan(0, testManagement.RunMinutesFrequency, 0) < actualTime;
        }
        else if (testManagement.CreationTime != DateTime.MinValue)
        {
            // Integer division by 60 drops the remainder, so 90 becomes 1 minute and any value
            // under 60 gives a zero span.
            var timeSpan = new TimeSpan(0, (int)((long)Policy.InstantTestExpiration / 60L), 0);
            result = testManagement.CreationTime + timeSpan < now;
        }

        return result;
    }

    private void ValidateTestEnvelope(ITestEnvelope value)
    {
        if (value.Test == null)
            throw new InvalidDataException("INTERNAL INTEGRITY FAILURE! The ITestEnvelope.Test field is null.");
        if (value.Test.Test == null)
            throw new InvalidDataException("INTERNAL INTEGRITY FAILURE! The ITestEnvelope.Test.Test field is null.");
        if (value.Test.TestManagement == null)
            throw new InvalidDataException("INTERNAL INTEGRITY FAILURE! The ITestEnvelope.Test.TestManagement field is null.");
    }

    private void DebugForceTestAging(ITestEnvelope testEnvelope)
    {
        var timeSpan = Policy.DebugForcedTestAging;
        // Seconds.MinValue means aging is switched off.
        if (timeSpan == Seconds.MinValue)
        {
            return;
        }
        var offset = new TimeSpan(0, 0, (int)(long)timeSpan);

        var testManagement = (Domain.Entities.Test.Interfaces.ITestManagementMutable)testEnvelope.Test.TestManagement;

        // Unset MinValue fields are skipped, because subtracting a positive offset from
        // DateTime.MinValue would throw ArgumentOutOfRangeException.
        if (testManagement.ActualRuntime != DateTime.MinValue) testManagement.ActualRuntime -= offset;
        if (testManagement.CreationTime != DateTime.MinValue) testManagement.CreationTime -= offset;
        if (testManagement.ExpectedRuntime != DateTime.MinValue) testManagement.ExpectedRuntime -= offset;
        if (testManagement.ReportWindowTime != DateTime.MinValue) testManagement.ReportWindowTime -= offset;
    }
}
