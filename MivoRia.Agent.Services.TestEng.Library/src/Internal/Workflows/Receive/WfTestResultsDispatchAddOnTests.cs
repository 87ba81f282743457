using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive
{
	/// <summary>
	/// Spawns one add-on test per extra monitor type of a tagged primary result, shelves the
	/// primary envelope under its KeyID and ends this workflow run by throwing.
	/// </summary>
	internal class WfTestResultsDispatchAddOnTests
		: AbstractWorkflowStep<ITestEnvelope>
	{
		private static readonly IReadOnlyList<AvailableMonitorTypeFlags> DnsMonitorTypeFlags = new List<AvailableMonitorTypeFlags>()
		{
			AvailableMonitorTypeFlags.Dns
		};

		private static readonly IReadOnlyList<AvailableMonitorTypeFlags> PingMonitorTypeFlags = new List<AvailableMonitorTypeFlags>()
		{
			AvailableMonitorTypeFlags.PingIcmp,
			AvailableMonitorTypeFlags.PingTcp,
			AvailableMonitorTypeFlags.PingUdp
		};

		private static readonly Random AddOnTestIdRandom = new Random();

		protected virtual IDtoEntityFactory DtoEntityFactory { get; }
		protected virtual IExecuteTestMessageFactory ExecuteTestMessageFactory { get; }
		protected virtual IMonitorTypeSchemeIdTable MonitorTypeSchemeIdTable { get; }
		protected virtual IMessageDispatcher MessageDispatcher { get; }
		protected virtual ITestEnvelopeDataShelf TestEnvelopeDataShelf { get; }
		protected virtual ITestEnvelopeFactory TestEnvelopeFactory { get; }
		protected virtual ITestEnvelopeTracker TestEnvelopeTracker { get; }
		protected virtual ITestMonitorTypePrioritizerBo MonitorTypePrioritizer { get; }
		protected virtual ITestObjectMapper TestObjectMapper { get; }

		public WfTestResultsDispatchAddOnTests(
			IWorkflowStep<ITestEnvelope> nextStep,
			ICancellationToken cancellationToken,
			IDtoEntityFactory dtoEntityFactory,
			IExecuteTestMessageFactory executeTestMessageFactory,
			IMessageDispatcher messageDispatcher,
			IMonitorTypeSchemeIdTable monitorTypeSchemeIdTable,
			ITestEnvelopeDataShelf testEnvelopeDataShelf,
			ITestEnvelopeFactory testEnvelopeFactory,
			ITestEnvelopeTracker testEnvelopeTracker,
			ITestMonitorTypePrioritizerBo monitorTypePrioritizer,
			ITestObjectMapper testObjectMapper
		) : base(nextStep, cancellationToken)
		{
			DtoEntityFactory = dtoEntityFactory;
			ExecuteTestMessageFactory = executeTestMessageFactory;
			MonitorTypeSchemeIdTable = monitorTypeSchemeIdTable;
			MessageDispatcher = messageDispatcher;
			TestEnvelopeDataShelf = testEnvelopeDataShelf;
			TestEnvelopeFactory = testEnvelopeFactory;
			TestEnvelopeTracker = testEnvelopeTracker;
			MonitorTypePrioritizer = monitorTypePrioritizer;
			TestObjectMapper = testObjectMapper;
		}

		public override void Process(ITestEnvelope value)
		{
			if (value == null)
				throw new InvalidDataException($"{nameof(ITestEnvelope)} value cannot be null.");
			if (value.TestResults == null)
				throw new InvalidDataException($"{nameof(value)}.{nameof(value.TestResults)} cannot be null.");

			var primaryTestId = value.Test.Test.TestId;
			var didRunAddOnTests = DidRunAddOnTests(value);
			var doRunAddOnTests = DoRunAddOnTests(value);
			var isAddOnTest = IsAddOnTest(value);

			// Runs only once per primary: AddOn-Tests-Have-Run blocks a rerun and AddOn-Test
			// blocks add-ons from spawning more add-ons.
			if (!didRunAddOnTests && doRunAddOnTests && !isAddOnTest)
			{
				var mutableTestEnvelope = (ITestEnvelopeMutable)value;

				// Recover the test key ID so we can recover the primary test from the data shelf.
				if (!TryGetContextKeyPrimaryTestIdentifier(value, out var testIdentifier))
					throw new NotSupportedException($"INTERNAL INTEGRITY FAILURE!{Environment.NewLine}KeyID was not found in the primary test result's context dictionary. This indicates a programming error!");

				var primaryTestMonitorBitFlags = value.Test.TestManagement.MonitorTypeBitFlags;
				var prioritizedMonitorTypes = MonitorTypePrioritizer.GetPrioritizedMonitorTypes(primaryTestMonitorBitFlags);
				// The highest-priority monitor type is taken as the primary's own type; First()
				// throws if the prioritizer returns nothing.
				var primaryTestMonitorFlags = prioritizedMonitorTypes.First();
				// The host is read before the context is marked, so a failure here leaves the
				// envelope untagged.
				var primaryTestHostNameOrIp = GetHostNameOrIpFromTestResults(value, primaryTestMonitorFlags);

				// mark the context that we have created the add-on tests and are dispatching
				// these to a worker process for test engine processing. Overwrite existing
				// add-on state markers.
				mutableTestEnvelope.ContextSettings["AddOn-Tests-Have-Run"] = true.ToString();
				IList<string> addOnTestKeys = new List<string>();
				// add-on tests are the remaining enumerated test monitor types
				// always discard the first monitor type
				foreach (var addOnMonitorFlags in prioritizedMonitorTypes.Skip(1))
				{
					// get the type and scheme of the add-on monitor type
					var testMonitorPrimaryType = MonitorTypeSchemeIdTable.GetPrimaryTestType(addOnMonitorFlags);
					var testMonitorSchema = MonitorTypeSchemeIdTable.GetTestMonitorSchema(addOnMonitorFlags);

					// use that monitor's scheme with the primary test's host
					// to be used as pingable endpoint URI for display in the
					// test observer
					var addOnTestEndpointUriBuilder = new UriBuilder(value.Test.Test.Urls[0]) {
						Scheme = testMonitorSchema,
						Host = primaryTestHostNameOrIp
					};
					var addOnTestEndpointList = new List<Uri>() { addOnTestEndpointUriBuilder.Uri };

					// create a minimal test management object to tag the
					// add-on test with the right monitor and test type
					var addOnTestManagement = DtoEntityFactory.Create<ITestManagement>();
					var mutableAddOnTestManagement = TestObjectMapper.MapTestManagement(addOnTestManagement, value);
					// Test type 0 together with the add-on flags identifies the new test as a
					// plain test of that monitor type.
					mutableAddOnTestManagement.TestTypeId = 0;
					mutableAddOnTestManagement.MonitorTypeBitFlags = addOnMonitorFlags;

					// create the test settings
					var addOnTestSettings = DtoEntityFactory.Create<ITestSettings>();
					var mutableAddOnTestSettings = TestObjectMapper.MapTestSettings(addOnTestSettings, value, addOnTestEndpointList);
					mutableAddOnTestSettings.TransactionScript = null;
					var addOnTestID = GenerateAddOnTestId();
					// The long ID is always 99999 followed by five digits; the processing step
					// finds add-on keys by the "M99999" prefix, which assumes TestId formats with
					// an M prefix.
					mutableAddOnTestSettings.TestId = new TestId(0, 0, addOnTestID);

					// create the web hook settings
					var addOnTestWebHookPublishSettings = DtoEntityFactory.Create<IWebHookPublishSettings>();
					TestObjectMapper.MapWebHookPublishSettings(addOnTestWebHookPublishSettings, value);

					// create a new entity of the test type
					var primaryTestType = DtoEntityFactory.Create(testMonitorPrimaryType) as IBaseTest;

					// set the properties on the new entity
					var mutablePrimaryTestType = (IBaseTestMutable)primaryTestType;
					mutablePrimaryTestType.Test = addOnTestSettings;
					mutablePrimaryTestType.TestManagement = addOnTestManagement;
					mutablePrimaryTestType.WebHookPublishSettings = addOnTestWebHookPublishSettings;

					// wrap it all in an envelope
					var addOnTestEnvelope = TestEnvelopeFactory.Create(primaryTestType, value.ContextSettings);

					// tag the envelope as an `add on test` just so that we can be sure
					// in the next leg of the workflow sequence that we process the
					// `here's my results` vs. the spawn add-on test request; what are the odds
					// that a worker somewhere will process a spawn request? Must all reduce to zero here.
					var mutableAddOnTestEnvelope = (ITestEnvelopeMutable)addOnTestEnvelope;
					// AddOn-Test marks this as an add-on result, so this step skips it and the
					// processing step merges it.
					mutableAddOnTestEnvelope.ContextSettings["AddOn-Test"] = true.ToString();

					//Add the primary test that have been spawned along with these addtional kinds of tests
					mutableAddOnTestEnvelope.ContextSettings["Primary-TestID"] = primaryTestId.ToString();

					// Accumulate the test key IDs that must be set to false
					addOnTestKeys.Add(addOnTestEnvelope.Test.Test.TestId.ToString());

					// ship it
					PostExecuteTestMessageToSelf(addOnTestEnvelope);
				}

				// Mark all of the add-on test envelopes with a context setting that
				// is the key ID for the corresponding test IDs. When all test IDs
				// are marked as complete, the primary test can be pulled off the
				// test envelope tracker and test result can be posted for the
				// primary test.
				foreach (var addOnTestEnvelopeKey in addOnTestKeys)
				{
					// Every add-on starts at "False"; the processing step sets its own key to
					// "True" and posts once no prefixed key is still false.
					mutableTestEnvelope.ContextSettings[addOnTestEnvelopeKey] = false.ToString();
				}

				// Stash the test envelope that we've tagged with all of the add-on tests
				// along with the primary test ID. When we pull off the *first* add-on test,
				// we will need to mutate this test envelope to contain the test results from
				// the add-on test. Then we will pull it from this place and track these when
				// all of the expected add-on tests are in this envelope.
				TestEnvelopeDataShelf.Put(testIdentifier, value);
				TestEnvelopeTracker.Put(testIdentifier);

				// Throwing cancels the rest of the workflow for the primary; its result is posted
				// later by the processing step.
				ThrowTestProcessingCompletedException(primaryTestId, "Add-on tests are dispatched for test {0} by workflow step {1}. This informs the TestEng to free up the workflow slot.");
			}
			else
				NextStep.Process(value);
		}

		private bool DoRunAddOnTests(ITestEnvelope value)
		{
			return value.ContextSettings.ContainsKey("Has-AddOn-Tests");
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

		private long GenerateAddOnTestId()
		{
			// Next(99999) returns 0 to 99998, padded with D5, so with 12345 the ID is 9999912345.
			// One shared instance is used, since instances created in quick succession can repeat values.
			int randomNumber;
			lock (AddOnTestIdRandom)
				randomNumber = AddOnTestIdRandom.Next(99999);
			var addOnTestIdString = long.Parse(99999.ToString() + randomNumber.ToString("D5"));
			return addOnTestIdString;
		}

		private string GetHostOrIpAddressForDnsTestResults(ITestEnvelope value)
		{
			string primaryTestHostNameOrIp = value.Test.Test.Urls[0].Host;
			// Indexes [0] throw when the lists are empty; ?. only guards null elements.
			var stepResultsOtherData = value.TestResults.MonitorResults[0]?.StepResults[0]?.OtherData;
			if (stepResultsOtherData != null && stepResultsOtherData.Any())
			{
				// The server address is preferred over the server name; the configured URL host
				// is returned when neither is present.
				if (stepResultsOtherData.TryGetValue<IPAddress>("cp-dns.results.server.address", out var addressDns))
					primaryTestHostNameOrIp = addressDns.ToString();
				else if (stepResultsOtherData.TryGetValue<string>("cp-dns.results.server.name", out var hostname))
					primaryTestHostNameOrIp = hostname;
			}

			return primaryTestHostNameOrIp;
		}

		private string GetHostOrIpAddressFromStepResults(ITestEnvelope value)
		{
			// Defaults to the configured URL host when no metric supplies a resolved address.
			string primaryTestHostNameOrIp = value.Test.Test.Urls[0].Host;
			if (value.TestResults.MonitorResults[0]?.StepResults[0]?.Metrics?.Any() ?? false)
			{
				var metricData = value.TestResults.MonitorResults[0].StepResults[0].Metrics[0].MetricData;
				// Host address wins over the waterfall URL host.
				if (metricData.TryGetValue<IPAddress>("common.results.host.address", out var hostNameOrIp))
					primaryTestHostNameOrIp = hostNameOrIp.ToString();
				else if (metricData.TryGetValue<Uri>("common.results.waterfall.url", out var waterfallUri))
					primaryTestHostNameOrIp = waterfallUri.Host;
			}

			return primaryTestHostNameOrIp;
		}

		// Used for ping monitor types, which report the host address in the
		// step result OtherData instead of the metrics.
		private string GetHostOrIpAddressFromStepResultsOtherData(ITestEnvelope value)
		{
			string primaryTestHostNameOrIp = value.Test.Test.Urls[0].Host;
			if (value.TestResults.MonitorResults[0]?.StepResults[0]?.OtherData?.Any() ?? false)
			{
				var otherData = value.TestResults.MonitorResults[0].StepResults[0].OtherData;
				if (otherData.TryGetValue<IPAddress>("common.results.host.address", out var hostNameOrIp))
					primaryTestHostNameOrIp = hostNameOrIp.ToString();
			}

			return primaryTestHostNameOrIp;
		}

		// If at all possible, use the actual (resolved) hostname or IP address of the
		// primary test's target for the add-on tests. Otherwise use the endpoint URL in
		// the original test specification.
		private string GetHostNameOrIpFromTestResults(ITestEnvelope value, AvailableMonitorTypeFlags primaryTestMonitorTypeFlags)
		{
			string primaryTestHostNameOrIp;

			// Use values in step result OtherData instead of Metrics for DNS test.
			if (DnsMonitorTypeFlags.Contains(primaryTestMonitorTypeFlags))
				primaryTestHostNameOrIp = GetHostOrIpAddressForDnsTestResults(value);
			// Similar treatment as DNS test
			else if (PingMonitorTypeFlags.Contains(primaryTestMonitorTypeFlags))
				primaryTestHostNameOrIp = GetHostOrIpAddressFromStepResultsOtherData(value);
			else
				primaryTestHostNameOrIp = GetHostOrIpAddressFromStepResults(value);

			return primaryTestHostNameOrIp;
		}

		private bool IsAddOnTest(ITestEnvelope value)
		{
			return value.ContextSettings.ContainsKey("AddOn-Test");
		}

		private bool TryGetContextKeyPrimaryTestIdentifier(ITestEnvelope testEnvelope, out string testIdentifier)
		{
			return testEnvelope.ContextSettings.TryGetValue("KeyID", out testIdentifier);
		}

		protected virtual void PostExecuteTestMessageToSelf(ITestEnvelope testEnvelope)
		{
			var addOnTestMessage = ExecuteTestMessageFactory.Create(MicroserviceAddress.Self, testEnvelope);
			MessageDispatcher.DeliverMessage(addOnTestMessage);
		}

		protected virtual void ThrowTestProcessingCompletedException(TestId testId, string message)
		{
			throw new WorkflowStepCancelledException(testId, nameof(WfTestResultsDispatchAddOnTests), message);
		}
	}
}
