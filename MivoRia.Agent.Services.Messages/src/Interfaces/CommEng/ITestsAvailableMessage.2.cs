/*
 * Declares the outbound message the CommEng sends to a test subscriber, one per monitor set. It
 * either carries a batch of tests or reports a subscription error. A receiver tells the cases
 * apart by MonitorSet: MonitorSetId.Invalid together with a StatusMessage means an error.
 * Otherwise RawTestsData, Context and TestsReceived describe the batch.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.Messages.Attribute;


namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng
{
    [MessageDescription("Sent by the CommEng to a component subscribing to tests via the ISubscribeToTestsMessage. Note that several of these messages may be sent simultaneous to a subscriber, one per test monitor set. See the descriptions of the individual properties for specific details on how a subscribing component should treat this message.")]
    [MessageStyle(MessageDirection.Outbound, MessageVisibility.External)]
    public interface ITestsAvailableMessage : IMessage
    {
        /// <summary>
        /// The dictionary is exposed as IReadOnlyDictionary, which has no mutators. A downstream
        /// component that appends keys must therefore build its own copy holding the existing
        /// entries and pass that copy along with the tests.
        /// </summary>
        [MessageDescription("This is the opaque context-specific data that is associated with a given set of tests. This property is only valid if the RawTestsData property is non-null and contains data. The subscriber must ensure this context data is carried in whole throughout the entire lifecycle of the enclosed test(s) and returned in whole back to the CommEng when reporting test results. Any downstream component may append values to this context dictionary as long as the existing values are preserved. It is recommended that any downstream components that append values to this dictionary also remove the same after their processing is completed. Any values that can be converted to string values are appropriate to store in this context dictionary. Avoid storing large objects if they need to cross process boundaries since that can negatively impact message serilization and transmit times.")]
        IReadOnlyDictionary<string, string> Context { get; }

        [MessageDescription("This is the monitor set identifier used for this subscription. If an error occurred with the original subscription request, this will be set to MonitorSetId.Invalidand the StatusMessage property will contain error details. All other properties will be null.")]
        MonitorSetId MonitorSet { get; }

        /// <summary>
        /// This message does not decode the bytes; turning the MessagePack payload into tests is
        /// left to the subscriber.
        /// </summary>
        [MessageDescription("This contains the raw binary , MessagePack-encoded test data as received from Core.")]
        byte[] RawTestsData { get; }

        [MessageDescription("If non-null, this contains details about subscription-related errors. This is a stop-gap measure at this time and will eventually be replaced by context-specific error codes.")]
        string StatusMessage { get; }

        [MessageDescription("This contains the absolute timestamp of when the enclosed test(s) were received by the CommEng. This is used by a subscriber to determine if the test(s) have expired past their expected execution time window. Refer to the documentation for the Timestamp struct for how to manage and compare this timestamp.")]
        Timestamp TestsReceived { get; }
    }
}
