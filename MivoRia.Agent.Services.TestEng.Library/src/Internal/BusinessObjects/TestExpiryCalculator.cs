using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using System;
using System.IO;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects;

/// <summary>
/// PROGRAMMER WARNING: DO NOT DERIVE THIS CLASS AND OVERRIDE METHODS, or introduce instance level state
/// </summary>
internal class TestExpiryCalculator : ITestExpiryCalculator
{
	#region constructors

	//PRORGRAMMER NOTE:	All inferfaces that you want your object to use should be passed into the constructor
	//					as arguments.  This is done so that you can unit test more easily becaues
	//					you can pass in mocked objects for testing.  Also, this pattern allows for
	//					alternate implementations of your objects by defining new interface extensions
	public TestExpiryCalculator(ITestExpiryCalculatorPolicy policy)
	{
		this.Policy = policy ?? throw new System.ArgumentNullException(nameof(policy));
	}

	#endregion

	#region ITestExpiryCalculator

    /// <summary>
    /// A test whose envelope carries this context key is a child test and never expires.
    /// </summary>
    private const string ContextKeySubmitWorkFlowId = "TestEng:SubmitWorkFlowId";

    /// <summary>
    /// Decides whether a queued test is too old to run; a test with no usable times is never
    /// expired.
    /// </summary>
    public bool IsTestExpired(ITestEnvelope testEnvelope)
	{
		// Throws before any checks when the envelope or its Test, settings or management parts are
		// null.
		this.ValidateTestEnvelope(testEnvelope);

		// PROGRAMMING NOTE: if this is a job that does it's jobby in a single run, and is a child of some parent, then it can never be considered expired
        if (TestEnvelopeUtility.HasContextSetting(testEnvelope, ContextKeySubmitWorkFlowId))
        {
            return false;
        }

        // PROGRAMMING NOTE: This will force the valid test as being expired, only large negative values recognized as test age.
        this.DebugForceTestAging(testEnvelope);

        // PROGRAMMING NOTE: Set calculated age for the current test.
        bool calculatedTestAge = false;

        // PROGRAMMING NOTE: set reference to UTC time on the current node.
        DateTime utcNow = DateTime.UtcNow;

        // PROGRAMMING NOTE: set to testSettings of existing test
        ITestSettings testSettings = testEnvelope.Test.Test;

        // PROGRAMMING NOTE: set to testManagement of existing test.
        ITestManagement testManagement = testEnvelope.Test.TestManagement;

        // A MegaTest expires once its scheduled time plus one run interval is older than now minus
        // the runtime offset, e.g. scheduled 10:00 every 5 minutes with no offset expires after
        // 10:05.
        if (testSettings.TestId.IdType == TestIdType.MegaTest) 
        {
            DateTime expiredOnUTC = utcNow - testManagement.ActualRuntimeSpanOffset;
            // ReportWindowTime is the fallback when no expected runtime is set.
            DateTime scheduledTime = testManagement.ExpectedRuntime != DateTime.MinValue 
                ? testManagement.ExpectedRuntime 
                : testManagement.ReportWindowTime;
            calculatedTestAge = scheduledTime != DateTime.MinValue && scheduledTime + new TimeSpan(0, testManagement.RunMinutesFrequency, 0) < expiredOnUTC;
        }
        // PROGRAMMING NOTE: We've been asked to calculate state of expiration of the current test, for choosing lowest test on stack
        else if (testManagement.CreationTime != DateTime.MinValue)
        {
            const int NumberSecondsInMinutes = 60;
            // Integer division drops leftover seconds, e.g. 150 seconds gives a 2 minute expiry.
            TimeSpan testAgeTimespan = new TimeSpan(0, (int)((long)this.Policy.InstantTestExpiration / NumberSecondsInMinutes), 0);
            calculatedTestAge = testManagement.CreationTime + testAgeTimespan < utcNow;
        }

        return calculatedTestAge;
	}

    #endregion

	#region internal methods

	private void ValidateTestEnvelope(ITestEnvelope testEnvelope)
	{
		if (null == testEnvelope) throw new System.ArgumentNullException(nameof(testEnvelope), "The test envelope cannot be null.");

		if (null == testEnvelope.Test) throw new InvalidDataException("INTERNAL INTEGRITY FAILURE! The ITestEnvelope.Test field is null.");
		if (null == testEnvelope.Test.Test) throw new InvalidDataException("INTERNAL INTEGRITY FAILURE! The ITestEnvelope.Test.Test field is null.");
		if (null == testEnvelope.Test.TestManagement) throw new InvalidDataException("INTERNAL INTEGRITY FAILURE! The ITestEnvelope.Test.TestManagement field is null.");
	}

	/// <summary>
	/// When set, moves all set times of the test back by the given seconds so that it looks older;
	/// this changes the envelope itself.
	/// </summary>
	private void DebugForceTestAging(ITestEnvelope testEnvelope)
	{
		Seconds forcedAging = this.Policy.DebugForcedTestAging;
		// Seconds.MinValue means no forced aging.
		if (Seconds.MinValue == forcedAging) return;

		TimeSpan modifierToTestAgingAsTimespan = new TimeSpan(0, 0, (int)(long)forcedAging);
		ITestManagementMutable testManagement = (ITestManagementMutable)testEnvelope.Test.TestManagement;
		// Unset times, held as DateTime.MinValue, are skipped, since subtracting from them would
		// throw.
		if (DateTime.MinValue != testManagement.ActualRuntime) testManagement.ActualRuntime -= modifierToTestAgingAsTimespan;
		if (DateTime.MinValue != testManagement.CreationTime) testManagement.CreationTime -= modifierToTestAgingAsTimespan;
		if (DateTime.MinValue != testManagement.ExpectedRuntime) testManagement.ExpectedRuntime -= modifierToTestAgingAsTimespan;
		if (DateTime.MinValue != testManagement.ReportWindowTime) testManagement.ReportWindowTime -= modifierToTestAgingAsTimespan;
	}

	#endregion

	#region protected properties

	protected ITestExpiryCalculatorPolicy Policy { get; }

	#endregion
}
