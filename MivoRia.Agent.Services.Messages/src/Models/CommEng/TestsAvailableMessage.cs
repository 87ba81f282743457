using System.Diagnostics.CodeAnalysis;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.Messages.Models.CommEng
{
    /// <summary>
    /// Indicate test envelopes (test data) are available from the CommEng, or that an error is present.
    /// </summary>
    [SuppressMessage("Performance", "CA1812:Avoid uninstantiated internal classes", Justification = "This is a private implementation. It is instantiated by the IOC container.")]
    internal class TestsAvailableMessage : Message, ITestsAvailableMessage
    {
        /// <summary>
        /// Gets or sets the dictionary of string key-value constant settings supplied by the server and translated
        /// to a context object to apply any context during test run processing. For example, the output serialization
        /// is often driven by these settings. This context object is determined by the monitor set context
        /// configuration in the <see cref="TestsAvailableMessage" />. This property will be
        /// null if no configuration exists for the monitor set ID carried in <see cref="MonitorSet" />.
        ///
        /// (UPGRADEABLE). The current implementation of this message-based API supports only agent start scripts, post-run storage
        /// scripts, and test enhancers supplied via the attachments. (AZU197432) proposes to support apply policy-controlled enforcement
        /// of digital signature sources that range from self-contained signer certificates to file system-resident signer certificates
        /// to separate DNS-based endpoints (like CRL DP or the AKI extension of server certificates) or preset HTTP header-based API
        /// values.
        /// </summary>
        public IReadOnlyDictionary<string, string> Context { get; set; }

        /// <summary>
        /// Gets or sets the monitor set ID object of the tests. This cannot be MonitorSetId.Invalid.
        /// </summary>
        public MonitorSetId MonitorSet { get; set; }
        
        /// <summary>
        /// Gets or sets the raw tests payload data, consisting of the test responses from the server. This is typically
        /// JSON. This must not be null or an empty array. Use the <see cref="TestsData" /> property to
        /// access the string-reconstituted version of this data.
        /// </summary>
        public byte[] RawTestsData { get; set; }
        
        /// <summary>
        /// Gets or sets the status message of an error. This is only valid if an atypical situation occurres, such as the
        /// less likely chances of the envelope cache exceeding its disk utilization quota or server
        /// content handling errors. For success in the retrieval of tests and context, this property
        /// is null.
        /// </summary>
        public string StatusMessage { get; set; }
        
        /// <summary>
        /// Gets a timestamp value as to when the test and context data was received from the content-provider. This
        /// is distinct from a <see cref="MessageIssuer" /> instance's IssuedTimestamp property value, which
        /// may result in a later timestamp in the event that the test data had to cache to the local disk.
        /// </summary>
        public Timestamp TestsReceived { get; set; }

        /// <summary>
        /// Initializes an instance of this message type with the default member field values.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "This is a constructor for the IOC resolver.")]
        public TestsAvailableMessage()
        { }

        /// <summary>
        /// One constructor serves both the success and error forms; which fields are null depends
        /// on which factory method resolved it.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "This is a constructor for the IOC resolver.")]
        public TestsAvailableMessage(IMicroserviceDirectory microserviceDirectory,
            MicroserviceAddress destination,
            IReadOnlyDictionary<string, string> context,
            MonitorSetId monitorSet,
            byte[] rawTestsData,
            string statusMessage,
            Timestamp testsReceived)
            : base(typeof(TestsAvailableMessage), microserviceDirectory.CommEng, destination)
        {
            // No validation here: the success or error invariants for context, monitor set,
            // payload and status come solely from the factory methods.
            Context = context;
            MonitorSet = monitorSet;
            RawTestsData = rawTestsData;
            // A non-null StatusMessage marks the error form; the success factory path always
            // passes null.
            StatusMessage = statusMessage;
            TestsReceived = testsReceived;
        }
    }
}
