using System;
using System.Globalization;
using System.IO;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive
{
	/// <summary>
	/// Workflow step that tags a multi-endpoint result so the dispatch step later spawns add-on
	/// tests for it; it never dispatches anything itself and always passes the envelope on.
	/// </summary>
	internal class WfTestResultsCheckForDebugOnErrorOrAddOnTests
		: AbstractWorkflowStep<ITestEnvelope>
	{
		private const string DateTimeRoundTripFormat = "o";
		private const string GuidDigitsOnlyFormat = "N";
		private const string TestKeyIdSeparator = "_";

		public WfTestResultsCheckForDebugOnErrorOrAddOnTests(
			IWorkflowStep<ITestEnvelope> nextStep,
			ICancellationToken cancellationToken
		) : base(nextStep, cancellationToken)
		{
		}

		public override void Process(ITestEnvelope value)
		{
			if (value == null)
				throw new InvalidDataException($"{nameof(ITestEnvelope)} value cannot be null.");
			if (value.TestResults == null)
				throw new InvalidDataException($"{nameof(value)}.{nameof(value.TestResults)} cannot be null.");

			var doesContainAddOnTests = DoesContainAddOnTests(value);
			var didRunAddOnTests = DidRunAddOnTests(value);
			var isInstantTest = IsInstantTest(value);

			// Tagging is skipped for envelopes that already ran add-on tests and for instant
			// tests, so an add-on result is never tagged for a second round of add-ons.
			if (!didRunAddOnTests && doesContainAddOnTests && !isInstantTest)
			{
				// Mark this test that it had add-on tests and when those add-on tests
				// do eventually run in the downstream workflow that we skip those and
				// not tag either add-on tests or primary tests with *another* set of
				// add-on tests.
				var mutableTestEnvelope = (ITestEnvelopeMutable)value;
				mutableTestEnvelope.ContextSettings["Has-AddOn-Tests"] = true.ToString();
				// The KeyID set here is what the dispatch step reads back; that step throws if it
				// finds Has-AddOn-Tests without a KeyID, so both keys must be written together.
				mutableTestEnvelope.ContextSettings["KeyID"] = GenerateKeyId(value);
			}

			NextStep.Process(value);
		}

		private bool DoesContainAddOnTests(ITestEnvelope value)
		{
			// More than one URL counts as having add-on tests; a null URL list gives a null
			// comparison, which is false.
			return value.Test.Test.Urls?.Count > 1;
		}

		// Guard against potential infinite loop creating add-on on add-on tests.
		// If we haven't run the add-on tests yet, create a test key value for
		// the test. When we post add-on tests for a test, grab its primary test
		// ID and stash that along with the test key value. When we finally have
		// processed this test's add-on tests (which are the only tests that can
		// make it here), recover the primary test ID and return to that workflow
		// via the post test result available mechanism.
		private bool DidRunAddOnTests(ITestEnvelope value)
		{
			return value.ContextSettings.ContainsKey("AddOn-Tests-Have-Run");
		}

		private string GenerateKeyId(ITestEnvelope value)
		{
			string runTimeGuid;
			// Without a valid test ID and test management, the key falls back to a bare GUID with
			// hyphens.
			var testId = value.Test?.Test?.TestId ?? TestId.Invalid;
			if (value.Test != null && testId != TestId.Invalid && value.Test.TestManagement != null)
			{
				var runTimeActual = value.Test.TestManagement.ActualRuntime.ToString(DateTimeRoundTripFormat, CultureInfo.InvariantCulture);
				var runTimeUnixEpoch = Guid.NewGuid().ToString(GuidDigitsOnlyFormat);
				// Example: "<testId>_2024-01-01T00:00:00.0000000Z_<32 hex digits>". The trailing
				// GUID keeps keys unique when two runs share the same ID and runtime.
				runTimeGuid = $"{testId}{TestKeyIdSeparator}{runTimeActual}{TestKeyIdSeparator}{runTimeUnixEpoch}";
			}
			else
				runTimeGuid = Guid.NewGuid().ToString();

			return runTimeGuid;
		}

		private bool IsInstantTest(ITestEnvelope value)
		{
			// Assumes Test and Test.Test are non-null, unlike GenerateKeyId, which tolerates
			// nulls.
			return value.Test.Test.TestId.IdType == TestIdType.CagemonInstant;
		}
	}
}
