/*
 * Expands one continuous test envelope into a series of heartbeat envelopes spread across the
 * test's run period. ScheduleHeartbeatTest works out how many continuous-frequency slots fit in
 * that period. For each slot it builds a fresh envelope through one reused builder, marks it as a
 * heartbeat with its own report window, and copies web-specific settings from the source test. The
 * first copy is sent at once as an execute message addressed to this service, while each later
 * copy is stored on the data shelf and registered with the tracker under a shared random key,
 * together with its delay. Empty virtual hooks let subclasses observe each dispatch or shelving.
 */
#region

using System;
using System.Linq;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Foundation.DateTime;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;

#endregion


namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
  internal class HeartbeatTestProcessor : IHeartbeatTestProcessor
  {
    /// <summary>
    /// Together with MillisecondsPerSecond, multiplies RunMinutesFrequency in ScheduleHeartbeatTest
    /// so the run period is in milliseconds before it is divided by the continuous frequency.
    /// </summary>
    private const Int32 MinutesPerHour = 60;
    private const Int32 MillisecondsPerSecond = 1000;

    protected IExecuteTestMessageFactory ExecuteTestMessageFactory { get; }

    protected IHeartbeatTestPolicy HeartbeatTestPolicy { get; }

    protected IMessageDispatcher MessageDispatcher { get; }

    protected IMonitorTypeSchemeIdTable MonitorTypeSchemeIdTable { get; }

    protected ITestEnvelopeBuilderFactory TestEnvelopeBuilderFactory { get; }

    protected ITestEnvelopeDataShelf TestEnvelopeDataShelf { get; }

    protected ITestEnvelopeTracker TestEnvelopeTracker { get; }

    protected ITestMonitorTypePrioritizerBo TypePrioritizer { get; }

    public HeartbeatTestProcessor(IExecuteTestMessageFactory executeTestMessageFactory,
                                  IHeartbeatTestPolicy       heartbeatTestPolicy,
                                  IMessageDispatcher         messageDispatcher,
                                  IMonitorTypeSchemeIdTable  monitorTypeSchemeIdTable,
                                  ITestEnvelopeBuilderFactory testEnvelopeBuilderFactory,
                                  ITestEnvelopeDataShelf     testEnvelopeDataShelf,
                                  ITestEnvelopeTracker       testEnvelopeTracker,
                                  ITestMonitorTypePrioritizerBo typePrioritizer)
    {
      // Every dependency is required, and a null argument fails construction with
      // ArgumentNullException instead of failing later during scheduling.
      ExecuteTestMessageFactory   = executeTestMessageFactory ?? throw new ArgumentNullException(nameof(executeTestMessageFactory));
      HeartbeatTestPolicy         = heartbeatTestPolicy ?? throw new ArgumentNullException(nameof(heartbeatTestPolicy));
      MessageDispatcher           = messageDispatcher ?? throw new ArgumentNullException(nameof(messageDispatcher));
      MonitorTypeSchemeIdTable = monitorTypeSchemeIdTable ?? throw new ArgumentNullException(nameof(monitorTypeSchemeIdTable));
      TestEnvelopeBuilderFactory  = testEnvelopeBuilderFactory ?? throw new ArgumentNullException(nameof(testEnvelopeBuilderFactory));
      TestEnvelopeDataShelf       = testEnvelopeDataShelf ?? throw new ArgumentNullException(nameof(testEnvelopeDataShelf));
      TestEnvelopeTracker         = testEnvelopeTracker ?? throw new ArgumentNullException(nameof(testEnvelopeTracker));
      TypePrioritizer             = typePrioritizer ?? throw new ArgumentNullException(nameof(typePrioritizer));
    }

    public void ScheduleHeartbeatTest(ITestEnvelope testEnvelope)
    {
      var testManagement = testEnvelope.Test.TestManagement;
      var testSettings   = testEnvelope.Test.Test;

      // Number of heartbeat copies to create, for example 5 minutes at 30000 ms gives 5 * 60 *
      // 1000 / 30000 = 10 copies; a zero ContinuousFrequencyMSec makes this division fail.
      var heartBeatFrequency = testManagement.RunMinutesFrequency * MinutesPerHour * MillisecondsPerSecond / testManagement.ContinuousFrequencyMSec;

      // One builder serves every iteration, which is why the loop resets it before each build.
      var testEnvelopeBuilder  = TestEnvelopeBuilderFactory.Create();
      var multiMonitorTypes    = TypePrioritizer.GetPrioritizedMonitorTypes(TestEnvelopeUtility.GetMonitorTypeBitFlags(testEnvelope));
      // Takes the highest-priority monitor type that is neither NodeToNode nor EmulatedWeb; First
      // throws InvalidOperationException when no such type exists, so nothing is scheduled.
      var multiMonitorTestType = multiMonitorTypes.First(monitorType => monitorType != AvailableMonitorTypeFlags.NodeToNode && monitorType != AvailableMonitorTypeFlags.EmulatedWeb);
      var primaryTestType      = MonitorTypeSchemeIdTable.GetPrimaryTestType(multiMonitorTestType);

      for(var i = 0; i < heartBeatFrequency; i++)
      {
        // Reset also clears the primary envelope, so WithTestEnvelope must come first in the chain
        // again.
        testEnvelopeBuilder.Reset();
        // The order matters: WithBaseTest attaches the management, settings and web-hook objects
        // created by the earlier calls, and WithContext wraps that base test, so moving a step
        // leaves null parts in the result.
        var baseHeartbeatTest = testEnvelopeBuilder.WithTestEnvelope(testEnvelope)
                                                   .WithTestManagement(TestEnvelopeUtility.GetMonitorTypeBitFlags(testEnvelope), 
                                                                       TestEnvelopeUtility.GetMonitorSetId(testEnvelope),
                                                                       TestEnvelopeUtility.GetTestTypeId(testEnvelope))
                                                   .WithTestSettings(testSettings.Urls.ToList(), 
                                                                     TestEnvelopeUtility.GetTestId(testEnvelope))
                                                   .WithWebHookSettings()
                                                   .WithBaseTest(primaryTestType)
                                                   .WithContext()
                                                   .Build();

        // The builder's output must implement the mutable interfaces, otherwise these casts throw
        // InvalidCastException.
        var mutableHeartbeatTest = (ITestEnvelopeMutable)baseHeartbeatTest;
        // The context flag is stored as the string "True". The next statements put each copy in
        // its own slot: the source's actual runtime is truncated to the policy interval, then i
        // times the frequency is added, so with 30000 ms copy 2 lands 60000 ms after the truncated
        // start. ActualRuntime is then set to that same time.
        mutableHeartbeatTest.ContextSettings["IsHeartbeatTest"] = true.ToString();
        ((ITestManagementMutable) mutableHeartbeatTest.Test.TestManagement).ReportWindowTime = TestEnvelopeUtility.GetTestActualRuntime(testEnvelope)
                                                                                                                  .TruncateToInterval(HeartbeatTestPolicy.TestRuntimeTruncateIntervalInSeconds)
                                                                                                                  .AddMilliseconds(testManagement.ContinuousFrequencyMSec * i);

        ((ITestManagementMutable) mutableHeartbeatTest.Test.TestManagement).ActualRuntime = ((ITestManagementMutable) mutableHeartbeatTest.Test.TestManagement).ReportWindowTime;

        // Runs after the builder so the web settings copied here from the source are not lost.
        MapMonitorSpecificProperties(mutableHeartbeatTest.Test, testEnvelope);

        // Only the first copy (i = 0) runs at once; every later copy waits on the shelf for its
        // offset.
        if( i > 0)
        {
          ShelveHeartbeatTests(testManagement.ContinuousFrequencyMSec, i, baseHeartbeatTest, TestEnvelopeUtility.GetTestActualRuntime(testEnvelope));
        }
        else
        {
          PostHeartbeatTestToSelf(baseHeartbeatTest, TestEnvelopeUtility.GetTestActualRuntime(testEnvelope));
        }
      }
    }

    /// <summary>
    /// Empty extension point that runs after each shelving, receiving the source's actual runtime
    /// plus the heartbeat's own actual runtime and report window.
    /// </summary>
    protected virtual void HandleHeartbeatTestShelving(TestId testId, DateTime actualRuntime, DateTime heartbeatActualRuntime, DateTime reportWindowTime) {}

    /// <summary>
    /// Empty extension point that runs after the first heartbeat is delivered, with the same time
    /// arguments as the shelving hook.
    /// </summary>
    protected virtual void HandleHeartbeatTestDispatch(TestId testId, DateTime actualRuntime, DateTime heartbeatActualRuntime, DateTime reportWindowTime) {}


    /// <summary>
    ///   Maps all the necessary monitor specific properties from an existing test to newly created test.
    /// </summary>
    private void MapMonitorSpecificProperties(IBaseTest baseTest, ITestEnvelope testEnvelope)
    {
      // Mapping web test-specific properties
      var baseTestEnvelope = testEnvelope;

      // Copies only when the new test is a web test, and then also casts the source test to
      // IWebTest, so both must be web tests.
      if(baseTest is IWebTest)
      {
        var webTest = (IWebTestMutable) baseTest;
        webTest.CertificateData             = ((IWebTest) baseTestEnvelope.Test).CertificateData;
        webTest.RequestPostDataFormatType   = ((IWebTest) baseTestEnvelope.Test).RequestPostDataFormatType;
        webTest.AuthenticationMethodTypeId  = ((IWebTest) baseTestEnvelope.Test).AuthenticationMethodTypeId;
        webTest.CertificatePassphrase       = ((IWebTest) baseTestEnvelope.Test).CertificatePassphrase;
        webTest.HttpTestSettings            = ((IWebTest) baseTestEnvelope.Test).HttpTestSettings;
        webTest.BandwidthThrottleSettings   = ((IWebTest) baseTestEnvelope.Test).BandwidthThrottleSettings;

        // The single-object check comes before the emulated one, so a test implementing both only
        // gets the single-object properties.
        if(baseTest is ISingleObjectTest)
        {
          var singleObjectTest                    = (ISingleObjectTestMutable) baseTest;
          singleObjectTest.HttpVerb               = ((ISingleObjectTest) baseTestEnvelope.Test).HttpVerb;
          singleObjectTest.ContinuousFrequencyMSec= ((ISingleObjectTest) baseTestEnvelope.Test).ContinuousFrequencyMSec;
        }
        else if(baseTest is IEmulatedTest)
        {
          // MaxStepRuntime is the frequency in whole seconds, for example 30000 ms becomes 30
          // seconds.
          var emulatedTest                        = (IEmulatedTestMutable) baseTest;
          emulatedTest.ContinuousFrequencyMSec    = ((IEmulatedTestMutable) baseTestEnvelope.Test).ContinuousFrequencyMSec;

          ((ITestSettingsMutable) emulatedTest.Test).MaxStepRuntime = new Seconds(((IEmulatedTestMutable) baseTestEnvelope.Test).ContinuousFrequencyMSec / 1000);
        }
      }
    }

    private void PostHeartbeatTestToSelf(ITestEnvelope testEnvelope, DateTime actualRuntime)
    {
      // The execute message is addressed to MicroserviceAddress.Self, so this service receives the
      // heartbeat like any other test to run.
      var executeMessage = ExecuteTestMessageFactory.Create(MicroserviceAddress.Self, testEnvelope);

      // N.B: Messages are delivered to self and not to parent directly here.
      MessageDispatcher.DeliverMessage(executeMessage);
      // The hook runs only after DeliverMessage returns, so it does not run if delivery throws.
      HandleHeartbeatTestDispatch(TestEnvelopeUtility.GetTestId(testEnvelope),
                                  actualRuntime,
                                  TestEnvelopeUtility.GetTestActualRuntime(testEnvelope),
                                  TestEnvelopeUtility.GetTestReportWindowTime(testEnvelope));
    }

    /// <summary>
    /// Stores a heartbeat copy for later execution, delayed by the multiplier times the frequency
    /// in milliseconds.
    /// </summary>
    private void ShelveHeartbeatTests(short     continuousFrequency,
                                      Int32     frequencyIntervalMultiplier,
                                      ITestEnvelope testEnvelope,
                                      DateTime actualRuntime)
    {
      // A fresh random key ties the shelved envelope to its tracker entry, so copies of the same
      // test never overwrite each other.
      var key = Guid.NewGuid();
      TestEnvelopeDataShelf.Put(key.ToString(), testEnvelope);
      // The stored delay is for example 3 * 30000 = 90000 ms for the fourth copy.
      TestEnvelopeTracker.Put(key.ToString(), frequencyIntervalMultiplier * continuousFrequency);
      HandleHeartbeatTestShelving(TestEnvelopeUtility.GetTestId(testEnvelope),
                                  actualRuntime,
                                  TestEnvelopeUtility.GetTestActualRuntime(testEnvelope),
                                  TestEnvelopeUtility.GetTestReportWindowTime(testEnvelope));
    }
  }
}
