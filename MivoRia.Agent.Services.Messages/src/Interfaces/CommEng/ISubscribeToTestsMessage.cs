using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng;

/// <summary>
/// Indicates to the <see cref="MicroserviceAddress.CommEng" /> instance that the sender is subscribing or resubscribing
/// monitor sets with a dispatch period and per-dispatch quantity vector. This message may be issued at any time to change
/// the rate of test retrievals by monitor set or to indicate if test subscription should be paused or resumed. The message
/// is nominally targeted to multiple CommEng instances. The CommEng instances are assumed to coordinate the multiple
/// test engines sending this message through their shared file-based caches and the content providers.
///
/// The TestEng processes these by content-provider, monitor set IDs by sending this signal to the CommEng message bus processor.
/// The CommEng is assumed to work out what the respective rate limits are and how that is handled in source-specific
/// test engines. No total messages in flight to a test engine can assert that such a test engine is not in schedule by
/// monitor set, respectively.
///
/// Handlers that dispatch this message must set the subscribe timer to 15s by default in their internal timing subsystem.
/// This is to prevent expiration of these subscriptions, per the specification of the common engine. This may prove moot
/// under the billing center process, but harmless if tests were not being otherwise requested.
/// </summary>
[MessageDescription("A message to subscribe to a content provider's batch of tests, which are either scheduled or instantly retrieved.")]
[MessageStyle(MessageDirection.Inbound, MessageVisibility.External)]
public interface ISubscribeToTestsMessage : IMessage
{
    /// <summary>
    /// Gets the set of test monitor sets and their corresponding per-batch test request quantities. The common engine
    /// will attempt to automatically converge on test counts such that any number of test engines are subscribed to
    /// the specified monitor set ids with respective quantities such that no monitor set id is over-subscribed and
    /// each monitor set id with supplied quantities receive slots to test.
    /// 
    /// This vector may not be null or contain a MonitorSetId.Invalid key.
    /// </summary>
    IReadOnlyDictionary<MonitorSetId, ushort> MonitorSetsSubscription { get; }
}
