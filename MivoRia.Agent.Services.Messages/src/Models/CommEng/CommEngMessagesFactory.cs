using System.Diagnostics.CodeAnalysis;
using Autofac;
using Autofac.Core;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.Messages.Models.CommEng
{
    // suppression reason: this is a concrete implementation
    [SuppressMessage("Performance", "CA1812:Avoid uninstantiated internal classes", Justification = "This is a private implementation. It is instantiated by the IOC container.")]
    internal class CommEngMessagesFactory : IAcknowledgeTestRunMessageFactory,
        IAcknowledgeTestRunResponseMessageFactory,
        IContentAvailableMessageFactory,
        IReportTestResultsMessageFactory,
        IRequestContentMessageFactory,
        ISubscribeToTestsMessageFactory,
        ITestsAvailableMessageFactory,
        ITestMonitorStatsMessageFactory
    {
        /// <summary>
        /// Gets the IOC container/scope to use to resolve messages being created.
        /// </summary>
        private ILifetimeScope _Container { get; }

        /// <summary>
        /// Gets the directory containing addresses of all microservices.
        /// </summary>
        private IMicroserviceDirectory _MicroserviceDirectory { get; }
        
        /// <summary>
        /// Gets a parameter for the microservice directory.
        /// </summary>
        private TypedParameter _MicroserviceDirectoryParameter 
            => new (_MicroserviceDirectory.GetType(), _MicroserviceDirectory);
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CommEngMessagesFactory" /> class.
        /// </summary>
        /// <param name="globalScope">
        /// The long-lived IOC container to use to resolve new message instances.
        /// </param>
        /// <param name="microserviceDirectory">
        /// The registry of microservice names to their addresses.
        /// </param>
        public CommEngMessagesFactory(ILifetimeScope globalScope, IMicroserviceDirectory microserviceDirectory)
        {
            // The scope is kept for the factory's lifetime and every message is resolved from it,
            // so resolved messages share whatever lifetime the registrations give them inside this
            // scope.
            _Container = globalScope;
            // The directory is read on each call rather than cached, so every message built here
            // picks up the CommEng address current at resolve time.
            _MicroserviceDirectory = microserviceDirectory;
        }

        /// <summary>
        /// Creates a new instance of the a new instance of the <see cref="IAcknowledgeTestRunMessage" />
        /// message type with the specified member field values.
        /// </summary>
        /// <param name="testId">
        /// Gets or sets the mode and id of the test to acknowledge from the <see cref="ITestsAvailableMessage" />
        /// handling of the CommEng. This must not be <see cref="TestId.Invalid" />.
        /// </param>
        /// <param name="monitorSet">
        /// Gets or sets the monitor set containing the test invocation to acknowledge.
        /// This must not be <see cref="MonitorSetId.Invalid" />.
        /// </param>
        /// <param name="utcReportTime">
        /// Gets or sets the UTC time of when the tests were published to the TestEng. Whenever
        /// this value is null, it leaves the CommEng to handle the tests retrieved in 
        /// accordance with the ReportImmediately property and the CommEngSettings.RunImmediateTestsASAP
        /// option.
        /// </param>
        /// <param name="globalVariables">
        /// Gets or sets any variable data for the test invocation from any source. This includes
        /// any key-value pairs that represent variables data, original row, and template set
        /// variables. This is a nullable property.
        /// </param>
        IAcknowledgeTestRunMessage IAcknowledgeTestRunMessageFactory.Create(TestId testId,
            MonitorSetId monitorSet, DateTime utcReportTime, GlobalVariables globalVariables)
        {
            // Validation runs before resolving so a bad argument surfaces as an ArgumentException
            // naming the caller's parameter rather than as a resolution failure inside the
            // container.
            VerifyValid(testId, nameof(testId));
            if (monitorSet == MonitorSetId.Invalid) throw new ArgumentException("Must be a valid monitor set id object.", nameof(monitorSet));
            // DateTime.MinValue is the default of an unset DateTime, so it is rejected as a
            // missing report time; any other value, including a non-UTC kind, passes.
            if (utcReportTime == DateTime.MinValue) throw new ArgumentException("Must be a valid report UTC timestamp", nameof(utcReportTime));
            // The destination is always the CommEng from the directory; callers cannot redirect an
            // acknowledgement elsewhere.
            return _Container.Resolve<IAcknowledgeTestRunMessage>(new Parameter[]
            {
                new TypedParameter(typeof(MicroserviceAddress), _MicroserviceDirectory.CommEng),
                new TypedParameter(testId.GetType(), testId),
                new TypedParameter(monitorSet.GetType(), monitorSet),
                new TypedParameter(utcReportTime.GetType(), utcReportTime),
                new TypedParameter(typeof(GlobalVariables), globalVariables),
            });
        }

        /// <summary>
        /// Creates a new instance of the <see cref="IAcknowledgeTestRunResponseMessage" /> message
        /// type with the specified member field values.
        /// </summary>
        /// <param name="destination">
        /// The microservice address to where any response is to be directed.
        /// </param>
        /// <param name="senderId">
        /// Gets the ID of the original message being responded to.
        /// </param>
        /// <param name="testId">
        /// The mode (scheduled or instant) and id of the test to acknowledge from the
        /// CommEng. This must not be <see cref="TestId.Invalid" />.
        /// </param>
        /// <param name="status">
        /// Gets or sets an integer indicating the status of the request and any auxiliary
        /// information as to what can be done by the recipient to remedy an error.
        /// </param>
        /// <returns>
        /// A new instance of the <see cref="IAcknowledgeTestRunResponseMessage" /> message
        /// type.
        /// </returns>
        IAcknowledgeTestRunResponseMessage IAcknowledgeTestRunResponseMessageFactory.Create(
            MicroserviceAddress destination,
            UniqueMessageId senderId,
            TestId testId,
            AcknowledgeTestRunStatus status)
        {
            // All three identifiers are checked against their Invalid sentinels; status is an enum
            // and is passed through unchecked.
            VerifyValid(destination, nameof(destination));
            VerifyValid(senderId, nameof(senderId));
            VerifyValid(testId, nameof(testId));
            // TypedParameter matches constructor parameters by type, so each supplied type here
            // must appear only once in the message constructor or Autofac cannot tell them apart.
            return _Container.Resolve<IAcknowledgeTestRunResponseMessage>(new Parameter[]
            {
                new TypedParameter(destination.GetType(), destination),
                new TypedParameter(senderId.GetType(), senderId),
                new TypedParameter(testId.GetType(), testId),
                new TypedParameter(status.GetType(), status),
            });
        }

        /// <summary>
        /// Creates a new instance of the <see cref="IContentAvailableMessage" /> message type with the specified
        /// member field values.
        /// </summary>
        /// <param name="destination">
        /// The microservice address to where any response is to be directed.
        /// </param>
        /// <param name="senderId">
        /// The ID of the original message being responded to.
        /// </param>
        /// <param name="content">
        /// The buffer containing the downloaded content.
        /// </param>
        /// <param name="filename">
        /// The name of the file being transferred. This may be null.
        /// </param>
        /// <param name="fileTimestamp">
        /// The timestamp that the file was last modified. This is a UTC value.
        /// </param>
        /// <param name="statusMessage">
        /// The status message of this operation. For HTTP responses, this is
        /// typically the verbatim HTTP response status value and may be
        /// null.
        /// </param>
        /// <param name="metadata">
        /// (TEMPORARY) Holds any response metadata received.
        /// </param>
        /// <returns>
        /// A new instance of the <see cref="IContentAvailableMessage" /> message type.
        /// </returns>
        IContentAvailableMessage IContentAvailableMessageFactory.Create(MicroserviceAddress destination,
            UniqueMessageId senderId,
            byte[] content,
            string filename,
            DateTime fileTimestamp,
            string statusMessage,
            IReadOnlyList<KeyValuePair<string, string>> metadata,
            Uri requestedEndpoint,
            System.Net.HttpStatusCode? httpStatusCode)
        {
            // Only the timestamp and sender id are checked; destination, content, filename, status
            // message and metadata may all reach the message unvalidated, including null.
            if (fileTimestamp == DateTime.MinValue) throw new ArgumentException("Must be a valid timestamp", nameof(fileTimestamp));
            VerifyValid(senderId, nameof(senderId));

            // filename and statusMessage are both strings, so they are passed by name; a
            // TypedParameter of string would match both constructor parameters and one would
            // receive the other's value.
            var message = _Container.Resolve<IContentAvailableMessage>(new Parameter[]
            {
                new TypedParameter(destination.GetType(), destination),
                new TypedParameter(senderId.GetType(), senderId),
                new TypedParameter(typeof(byte[]), content),
                new NamedParameter("filename", filename),
                new TypedParameter(fileTimestamp.GetType(), fileTimestamp),
                new NamedParameter("statusMessage", statusMessage),
                new TypedParameter(typeof(IReadOnlyList<KeyValuePair<string, string>>), metadata),
            });
            if (message is ContentAvailableMessage model)
            {
                model.RequestedEndpoint = requestedEndpoint;
                model.HttpStatusCode = httpStatusCode;
            }
            return message;
        }
        
        /// <summary>
        /// Creates a new instance of the <see cref="IReportTestResultsMessage" /> message type
        /// with the specified member field values.
        /// </summary>
        /// <param name="context">
        /// The dictionary of string-string pairs containing settings relating to the context of the necessary test run of matching enhancers and post-processors. 
        /// For legacy PTR tests, this dictionary contains 'Custom' and 'AssignedCustom' settings that are files that must be accepted by matching test enhancers.
        /// 'AssignedCustom' is a dynamically assigned enhancer that has been assigned in accordance with the global policy CPInternal.UseAssignedCustomPostRetrieval in the TestProcessingQueue instance that processed the tests.
        /// This must not be null.
        /// </param>
        /// <param name="monitorSet">
        /// The test monitor set ID of the test that generated these test results. This must not be MonitorSetId.Invalid.
        /// </param>
        /// <param name="testId">
        /// The mode (scheduled or instant) and id of the test that generated these test results. This must not be TestId.Invalid.
        /// </param>
        /// <param name="results">
        /// The test results object graph. This is represented in the Core Hawk data model and must not be null.
        /// </param>
        /// <returns>
        /// A new instance of an <see cref="IReportTestResultsMessage" /> message type.
        /// </returns>
        IReportTestResultsMessage IReportTestResultsMessageFactory.Create(IReadOnlyDictionary<string, string> context,
            MonitorSetId monitorSet,
            TestId testId,
            IResults results)
        {
            // No arguments are checked here; the ReportTestResultsMessage constructor rejects an
            // invalid monitor set or test id and a null context when Autofac invokes it.
            return _Container.Resolve<IReportTestResultsMessage>(new Parameter[]
            {
                new TypedParameter(typeof(MicroserviceAddress), _MicroserviceDirectory.CommEng),
                new TypedParameter(typeof(IReadOnlyDictionary<string, string>), context),
                new TypedParameter(typeof(MonitorSetId), monitorSet),
                new TypedParameter(typeof(TestId), testId),
                new TypedParameter(typeof(IResults), results)
            });
        }

        /// <summary>
        /// Creates a new instance of the <see cref="IRequestContentMessage" /> type with the specified
        /// member field values.
        /// </summary>
        /// <param name="providerEndpoints">
        /// A vector of content-providing URIs to download content (envelopes) from.
        /// </param>
        /// <param name="providerEndpointHeaders">
        /// A parameter vector containing headers to send on behalf of each content endpoint.
        /// The default if not supplied is to send no headers. A single header-set is copied
        /// to all endpoint URIs. Use the Utf8EncodeHeaders method to convert regular string-string
        /// vectors into byte array header vectors this property.
        /// </param>
        /// <param name="providerEndpointSendData">
        /// (BETA) A parameter vector containing body or request data to send on behalf of each
        /// content endpoint. For HTTP services, this is data carried on an HTTP POST request
        /// to the respective endpoint. Across HTTP services that GET from the endpoint, this
        /// data is processed as a query parameter. Across MP services that GET (download) content
        /// at the endpoint, this is processed as a path appended to the endpoint URI. The default
        /// if not supplied is to send no request data. A single request data is copied to all
        /// endpoint URIs.
        /// </param>
        IRequestContentMessage IRequestContentMessageFactory.Create(Uri[] providerEndpoints,
            KeyValuePair<string, string>[][] providerEndpointHeaders,
            IReadOnlyList<IReadOnlyList<byte>> providerEndpointSendData)
        {
            // An empty endpoint list is rejected because there would be nothing to request content
            // from.
            ArgumentNullException.ThrowIfNull(providerEndpoints);
            if (providerEndpoints.Length == 0) throw new ArgumentException("collection cannot be empty", nameof(providerEndpoints));
            // Headers may be null, one set shared by every endpoint, or one set per endpoint. With
            // 3 endpoints, lengths 1 and 3 pass and length 2 throws.
            if((providerEndpointHeaders != null) && (providerEndpointHeaders.GetLength(0) != providerEndpoints.Length) && (providerEndpointHeaders.GetLength(0) != 1))
                throw new ArgumentException("number of primary entries must match length of 'providerEndpoints' argument or be a single entry", nameof(providerEndpointHeaders));
            // Send data follows the same rule as headers: null, a single shared entry, or exactly
            // one entry per endpoint.
            if ((providerEndpointSendData != null) && (providerEndpointSendData.Count != providerEndpoints.Length) && (providerEndpointSendData.Count != 1))
                throw new ArgumentException("number of primary entries must either match length of 'providerEndpoints' argument or be a single entry", nameof(providerEndpointSendData));
            return _Container.Resolve<IRequestContentMessage>(new Parameter[]
            {
                new TypedParameter(typeof(MicroserviceAddress), _MicroserviceDirectory.CommEng),
                new TypedParameter(typeof(Uri[]), providerEndpoints),
                new TypedParameter(typeof(KeyValuePair<string, string>[][]), providerEndpointHeaders),
                new TypedParameter(typeof(IReadOnlyList<IReadOnlyList<byte>>), providerEndpointSendData),
            });
        }
        
        /// <summary>
        /// Creates a new <see cref="ISubscribeToTestsMessage" /> message type with the specified member field values.
        /// </summary>
        /// <param name="monitorSetsSubscription">
        /// The set of test monitor sets and their corresponding per-batch test request quantities.
        /// </param>
        /// <returns>
        /// A new instance of the <see cref="ISubscribeToTestsMessage" /> message type.
        /// </returns>
        ISubscribeToTestsMessage ISubscribeToTestsMessageFactory.Create(IReadOnlyDictionary<MonitorSetId, ushort> monitorSetsSubscription)
        {
            ArgumentNullException.ThrowIfNull(monitorSetsSubscription);
            // Only the keys are checked; a quantity of zero is accepted and passed through as
            // given.
            if (monitorSetsSubscription.Any((pair) => pair.Key == MonitorSetId.Invalid)) throw new ArgumentException("Must contain only valid monitor set ids", nameof(monitorSetsSubscription));
            return _Container.Resolve<ISubscribeToTestsMessage>(new Parameter[]
            {
                new TypedParameter(typeof(MicroserviceAddress), _MicroserviceDirectory.CommEng),
                new TypedParameter(typeof(IReadOnlyDictionary<MonitorSetId, ushort>), monitorSetsSubscription)
            });
        }

        /// <summary>
        /// Creates a new instance of the associated <see cref="ITestsAvailableMessage" />
        /// message type with the specified member field values to signal that an error occurred.
        /// </summary>
        /// <param name="destination">
        /// The microservice to receive this message. Typically this is the TestEng.
        /// </param>
        /// <param name="statusMessage">
        /// The status message of the failure. This becomes the Status property and must not
        /// be null or an empty string.
        /// </param>
        /// <returns>
        /// A new instance of the <see cref="ITestsAvailableMessage" /> type to signal an error.
        /// </returns>
        ITestsAvailableMessage ITestsAvailableMessageFactory.CreateErrorMessage(MicroserviceAddress destination, string statusMessage)
        {
            // IsNullOrWhiteSpace alone would reject null too, but the separate null check gives
            // callers an ArgumentNullException for null and an ArgumentException only for empty or
            // blank text.
            VerifyValid(destination, nameof(destination));
            ArgumentNullException.ThrowIfNull(statusMessage);
            if (string.IsNullOrWhiteSpace(statusMessage)) throw new ArgumentException("cannot be an empty or all-whitespace string", nameof(statusMessage));
            // An error message carries a null context, an Invalid monitor set, null test data and
            // the status text; receivers can tell it from a success message by StatusMessage being
            // non-null.
            return _Container.Resolve<ITestsAvailableMessage>(new Parameter[]
            {
                _MicroserviceDirectoryParameter,
                new TypedParameter(destination.GetType(), destination),
                new TypedParameter(typeof(IReadOnlyDictionary<string, string>), null),
                new TypedParameter(MonitorSetId.Invalid.GetType(), MonitorSetId.Invalid),
                new TypedParameter(typeof(byte[]), null),
                new TypedParameter(typeof(TestId[]), null),
                new TypedParameter(statusMessage.GetType(), statusMessage)
            });
        }
        
        /// <summary>
        /// Creates a new instance of the associated <see cref="ITestsAvailableMessage" />
        /// message type with the specified member field values.
        /// </summary>
        /// <param name="destination">
        /// The microservice to receive this message. Typically this is the TestEng.
        /// </param>
        /// <param name="context">
        /// (BETA) The dictionary of string key-value constant settings supplied by the
        /// server and translated to a context object to apply any context during test
        /// run processing. For example, the output serialization is often driven by these
        /// settings. This context object is determined by the monitor set context configuration
        /// in the <see cref="TestsAvailableMessage" />. This property will be null if
        /// no configuration exists for the monitor set ID carried in MonitorSetId.
        /// </param>
        /// <param name="monitorSet">
        /// The monitor set ID object of the tests. This cannot be MonitorSetId.Invalid.
        /// </param>
        /// <param name="rawTestsData">
        /// The raw tests payload data, consisting of the test responses from the server.
        /// This is typically JSON. This must not be null or an empty array. Use the TestsData
        /// property to access the string-reconstituted version of this data.
        /// </param>
        /// <param name="testsReceived">
        /// A timestamp value as to when the test and context data was received from the
        /// content-provider. This is distinct from a MessageIssuer instance's IssuedTimestamp
        /// property value, which may result in a later timestamp in the event that the
        /// test data had to cache to the local disk.
        /// </param>
        /// <returns>
        /// A new instance of the <see cref="ITestsAvailableMessage" /> message type.
        /// </returns>
        ITestsAvailableMessage ITestsAvailableMessageFactory.CreateMessage(MicroserviceAddress destination,
            IReadOnlyDictionary<string, string> context,
            MonitorSetId monitorSet,
            byte[] rawTestsData,
            Timestamp testsReceived)
        {
            VerifyValid(destination, nameof(destination));
            // Unlike the error form, a success message must carry a context dictionary, even if it
            // is empty.
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (monitorSet == MonitorSetId.Invalid)
                throw new ArgumentException("Must be a valid monitor set id", nameof(monitorSet));
            ArgumentNullException.ThrowIfNull(rawTestsData);
            // An empty payload is reported as out of range rather than as a plain argument error,
            // so callers catching ArgumentException still see it.
            if (rawTestsData.Length == 0) throw new ArgumentOutOfRangeException(nameof(rawTestsData), "cannot be an empty array");

            // The null string fills the status message slot so a success message always has
            // StatusMessage null.
            return _Container.Resolve<ITestsAvailableMessage>(new Parameter[]
            {
                _MicroserviceDirectoryParameter,
                new TypedParameter(destination.GetType(), destination),
                new TypedParameter(typeof(IReadOnlyDictionary<string, string>), context),
                new TypedParameter(monitorSet.GetType(), monitorSet),
                new TypedParameter(rawTestsData.GetType(), rawTestsData),
                new TypedParameter(typeof(string), null),
                new TypedParameter(testsReceived.GetType(), testsReceived)
            });
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ITestMonitorStatsMessage" /> message
        /// type with the specified member field values.
        /// </summary>
        /// <param name="monitorType">
        /// The primary monitor type of the test run.
        /// </param>
        /// <param name="testId">
        /// The test ID corresponding to the stats from that test run.
        /// </param>
        /// <param name="testTime">
        /// Time it took for the test to execute to completion. Is in milleseconds.
        /// </param>
        /// <param name="hasFailure">
        /// Flag indicating if there was a test failure.
        /// </param>
        /// <param name="hasPageFailure">
        /// Flag indicating if there was a page failure. This is only relevant to web based
        /// tests.
        /// </param>
        ITestMonitorStatsMessage ITestMonitorStatsMessageFactory.Create(AvailableMonitorType monitorType, TestId testId, Milliseconds testTime, bool hasFailure, bool hasPageFailure)
        {
            // The two bool flags share a type and are passed by name; they must match the
            // constructor parameter names or Autofac cannot bind them.
            return _Container.Resolve<ITestMonitorStatsMessage>(new Parameter[]
            {
                new TypedParameter(typeof(MicroserviceAddress), _MicroserviceDirectory.CommEng),
                new TypedParameter(monitorType.GetType(), monitorType),
                new TypedParameter(testId.GetType(), testId),
                new TypedParameter(testTime.GetType(), testTime),
                new NamedParameter(nameof(hasFailure), hasFailure),
                new NamedParameter(nameof(hasPageFailure), hasPageFailure)
            });
        }

        /// <summary>
        /// Verifies the microservice address object is valid. This routine is typically used to
        /// validate method parameters.
        /// </summary>
        /// <param name="microserviceAddress">
        /// The microservice address to validate.
        /// </param>
        /// <param name="paramName">
        /// The name of the parameter being validated.
        /// </param>
        protected virtual void VerifyValid(MicroserviceAddress microserviceAddress, string paramName)
        {
            // Comparison is against the Invalid sentinel only; whether the address is registered
            // in the directory is not checked.
            if (microserviceAddress == MicroserviceAddress.Invalid)
                throw new ArgumentException("Must be a valid microservice or component address object.", paramName);
        }
        
        /// <summary>
        /// Verifies a test id message object is valid. This is a general general validation that <paramref name="testId" /> is not
        /// TestId.Invalid. Further analysis may be performed in derived classes. 
        /// </summary>
        /// <param name="testId">
        /// The test id value to validate.
        /// </param>
        protected virtual void VerifyValid(TestId testId, string paramName)
        {
            // Virtual so derived factories can tighten test id checks; this base rejects only
            // TestId.Invalid.
            if (testId == TestId.Invalid) throw new ArgumentException("Must be a valid test id object.", paramName);
        }

        /// <summary>
        /// Checks message ids the same way as the other overloads, against the Invalid sentinel
        /// only.
        /// </summary>
        protected virtual void VerifyValid(UniqueMessageId messageId, string paramName)
        {
            if (messageId == UniqueMessageId.Invalid)
                throw new ArgumentException("Must be a valid unique message id object.", paramName);
        }
    }
}
