/*
 * Declares the inbound message that replaces the Agent's whole test subscription in one go. Any
 * monitor set left out is cancelled, so a sender must list every set it wants to keep, including
 * paused ones.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Attribute;


namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng
{
    [MessageDescription("Communicates the complete set of monitor sets to which the Agent must be subscribed. The provided list represents the full current subscription for the subscriber; any previously active subscriptions not included in this list must be cancelled.")]
    [MessageStyle(MessageDirection.Inbound, MessageVisibility.External)]
    public interface ISubscribeToTestsMessage : IMessage
    {
        /// <summary>
        /// Example: {A: 5, B: 0} keeps A active, asking for five tests per query, and keeps B
        /// subscribed but paused. Leaving B out would cancel it. As a ushort, the counter runs from
        /// 0 to 65535.
        /// </summary>
        [MessageDescription("List of monitor sets and their associated subscription state. For compatibility with different handlers of this message, the counter associated with a MonitorSet represents the number of tests the Agent expects when querying Core for new tests. A subscription counter value greater than 0 means that the Agent is actively requesting tests, while a value of 0 means that test requests for that specific monitor set are paused (i.e., no tests are requested from that monitor set).")]
        IReadOnlyDictionary<MonitorSetId, ushort> MonitorSetsSubscription { get; }
    }
}
