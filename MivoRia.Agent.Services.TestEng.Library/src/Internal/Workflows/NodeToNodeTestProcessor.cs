/*
 * Turns one target of a node-to-node test into a separate single-URL test envelope. The caller
 * passes the original envelope and one multi-test entry. The entry is checked, the envelope's
 * monitor flags are looked up in a fixed table of URI schemes, and a URI is built from that scheme
 * and the target address. A fresh builder then copies the original test into a new envelope of the
 * same test interface type. Invalid input is reported through an empty hook and a null result,
 * while lookup or URI failures throw.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;

#endregion


namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
  internal class NodeToNodeTestProcessor : INodeToNodeTestProcessor
  {
    private const string NodeToNodeAddressSeparator = ",";
    private const string MutableSuffixKey           = "Mutable";
    private const string TestKeyword                = "Test";

    /// <summary>
    /// Maps each supported node-to-node monitor flag to the URI scheme that carries it; flags
    /// missing from this table cause a NotSupportedException.
    /// </summary>
    private static readonly IReadOnlyDictionary<AvailableMonitorTypeFlags, string> MonitorTypeFlagsAndScheme =
        new Dictionary<AvailableMonitorTypeFlags, string>
        {
            {
                AvailableMonitorTypeFlags.NetworkPing, "cp-ping"
            },
            {
                AvailableMonitorTypeFlags.UdpPing, "cp-ping-udp"
            },
            {
                AvailableMonitorTypeFlags.TcpPing, "cp-ping-tcp"
            },
            {
                AvailableMonitorTypeFlags.TraceRoute, "cp-traceroute"
            },
            {
                AvailableMonitorTypeFlags.UdpTraceRoute, "cp-traceroute-udp"
            },
            {
                AvailableMonitorTypeFlags.TcpTraceRoute, "cp-traceroute-tcp"
            },
            {
                AvailableMonitorTypeFlags.TcpSackTraceRoute, "cp-traceroute-sack"
            },
            {
                AvailableMonitorTypeFlags.QuicTraceRoute, "cp-traceroute-quic"
            }
        };

    protected ITestEnvelopeBuilderFactory TestEnvelopeBuilderFactory { get; }

    public NodeToNodeTestProcessor(ITestEnvelopeBuilderFactory testEnvelopeBuilderFactory)
    {
      TestEnvelopeBuilderFactory = testEnvelopeBuilderFactory ?? throw new ArgumentNullException(nameof(testEnvelopeBuilderFactory));
    }

    /// <summary>
    /// Returns null after calling HandleTestFailure when the entry is unusable, and throws when the
    /// monitor type or address cannot form a URI.
    /// </summary>
    public ITestEnvelope BreakdownNodeToNodeTestToSingleUrlTest(ITestEnvelope testEnvelope, IMultiTestType multiTest)
    {
      ITestEnvelope testMessage = null;
      var           actualType  = testEnvelope.Test.GetType();
      var testId = TestEnvelopeUtility.GetTestId(testEnvelope);
      // The new test is created with the same public test interface as the original's runtime
      // type.
      var primaryTestInterfaceType  = GetTestType(actualType);

      // A null entry, a blank address or NodeId.Invalid skip this target without throwing; the
      // message uses multiTest?.NodeId so a null entry still formats.
      if(string.IsNullOrWhiteSpace(multiTest?.Address) || multiTest.NodeId == global::MivoRia.Agent.Domain.ValueTypes.Tests.NodeId.Invalid)
      {
          HandleTestFailure(testId, $"{nameof(multiTest)} is either null " +
                                    $"or contains invalid {nameof(multiTest.Address)} or {nameof(multiTest.NodeId)}, " +
                                    $"hence part of {nameof(AvailableTestType.NodeToNode)} test with {nameof(multiTest.NodeId)} " +
                                    $"({multiTest?.NodeId}) will not be run.");
          return testMessage;
      }

      // Keeps the table keys contained in the envelope's flags. SingleOrDefault throws if two keys
      // match, and when none match it yields the enum's default value, which goes to the
      // NotSupportedException branch unless that value is itself a key.
      var monitorTypeFlags = MonitorTypeFlagsAndScheme.Where(flagSchemes => TestEnvelopeUtility.GetMonitorTypeBitFlags(testEnvelope).HasFlag(flagSchemes.Key))
                                                      .Select(flagScheme => flagScheme.Key).SingleOrDefault();

      // The address is trimmed on the caller's own object, so the caller sees the shortened
      // address afterwards.
      var multiTestMutable = (IMultiTestTypeMutable) multiTest;

      // cp-ping test type allows use of units in address, but it only takes the number prefix from the unit, discarding the unit
      // hence, we get rid of any unit to prevent invalid url building exception
      multiTestMutable.Address = multiTestMutable.Address.Split(NodeToNodeAddressSeparator)[0];

      var urlsForTest       =  new List<Uri>();

      if(MonitorTypeFlagsAndScheme.TryGetValue(monitorTypeFlags, out var monitorScheme))
      {
        if(string.IsNullOrEmpty(monitorScheme))
            ThrowInvalidOperationException(nameof(monitorScheme), monitorScheme, multiTest.NodeId);

        // After splitting, an address such as ",64" becomes empty and is rejected here.
        if(string.IsNullOrEmpty(multiTest.Address))
            ThrowInvalidOperationException(nameof(multiTest.Address), multiTest.Address, multiTest.NodeId);

        try
        {
          var uriBuilder = new UriBuilder() {Scheme = monitorScheme, Host = multiTest.Address};
          urlsForTest.Add(uriBuilder.Uri);
        }
        catch(UriFormatException)
        {
            ThrowInvalidOperationException(nameof(Uri), $"Scheme={monitorScheme}, Host={multiTest.Address}", multiTest.NodeId);
        }
      }
      else
      {
        throw new NotSupportedException($"monitorTestType doest not exist in {nameof(MonitorTypeFlagsAndScheme)}.");
      }

      var testEnvelopeBuilder = TestEnvelopeBuilderFactory.Create();
      // Reset clears any state the resolved builder may already hold before the chain starts.
      testEnvelopeBuilder.Reset();
      testMessage = testEnvelopeBuilder.WithTestEnvelope(testEnvelope)
                                       .WithTestManagement(TestEnvelopeUtility.GetMonitorTypeBitFlags(testEnvelope), 
                                                           TestEnvelopeUtility.GetMonitorSetId(testEnvelope),
                                                           multiTest)
                                       .WithTestSettings(urlsForTest,
                                                         TestEnvelopeUtility.GetTestId(testEnvelope))
                                       .WithWebHookSettings()
                                       .WithBaseTest(primaryTestInterfaceType)
                                       .WithContext()
                                       .Build();

      return testMessage;
    }

    private static Type GetTestType(Type type)
    {
      // Picks the last interface whose name ends in "Test" but not "Mutable"; Last throws
      // InvalidOperationException if the runtime type has none.
      return type.GetInterfaces().Last(testInterface => !testInterface.Name.EndsWith(MutableSuffixKey) && testInterface.Name.EndsWith(TestKeyword));
    }

    private static void ThrowInvalidOperationException(String name, String value, NodeId nodeId)
    {
        // Always throws, so the code after a failed check in the caller never runs.
        throw new InvalidOperationException($"Received invalid value '{value}' for the field {name}, " +
                                            $"hence part of {nameof(AvailableTestType.NodeToNode)} test with {nameof(nodeId)} " +
                                            $"({nodeId}) will not be run.");
    }

        /// <summary>
        /// Empty extension point that receives the test id and reason whenever a target is skipped.
        /// </summary>
        protected virtual void HandleTestFailure(TestId testId, string testFailureMessage) {}
  }
}
