using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Services.Messages.Interfaces.CommEng;

/// <summary>
/// The envelopes that result from a <see cref="ISubscribeToTestsMessage" />
/// are fulfilled by this message type. The test notifications are immediately fulfilled if they could be retrieved
/// within the constraints of the <see cref="MicroserviceAddress.CommEng" /> instance's content providing services.
/// </summary>
[MessageDescription("Dispatched when one or more test envelopes have been retrieved and are available for processing.")]
[MessageStyle(MessageDirection.Outbound, MessageVisibility.External)]
public interface ITestsAvailableMessage : IMessage
{
    /// <summary>
    /// (BETA) Gets the dictionary of string key-value constant settings supplied by the server
    /// for handling a batch of test runs by this monitor ID.
    ///
    /// (UPGRADEABLE). The current implementation of this message-based API supports only agent start scripts, post-run storage
    /// scripts, and test enhancers supplied via the attachments. (AZU197432) proposes to support apply policy-controlled enforcement
    /// of digital signature sources that range from self-contained signer certificates to file system-resident signer certificates
    /// to separate DNS-based endpoints (like CRL DP or the AKI extension of server certificates) or preset HTTP header-based API
    /// values.
    /// </summary>
    IReadOnlyDictionary<string, string> Context { get; }
    
    /// <summary>
    /// Gets the monitor set ID object of the tests. This cannot be MonitorSetId.Invalid.
    /// </summary>
    MonitorSetId MonitorSet { get; }

    /// <summary>
    /// Gets the raw tests payload data, consisting of the test responses from the server. This is typically
    /// JSON. This must not be null or an empty array. Use the <see cref="TestsData" /> property to
    /// access the string-reconstituted version of this data.
    /// </summary>
    byte[] RawTestsData { get; }

    /// <summary>
    /// Gets the status message of an error. This is only valid if an atypical situation occurres, such as the
    /// less likely chances of the envelope cache exceeding its disk utilization quota or server
    /// content handling errors. For success in the retrieval of tests and context, this property
    /// is null.
    /// </summary>
    string StatusMessage { get; }
    
    /// <summary>
    /// Gets a timestamp value as to when the test and context data was received from the content-provider. This
    /// is distinct from a <see cref="MessageIssuer" /> instance's IssuedTimestamp property value, which
    /// may result in a later timestamp in the event that the test data had to cache to the local disk.
    /// </summary>
    Timestamp TestsReceived { get; }
}
