using System.Diagnostics.CodeAnalysis;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.Messages.Models.CommEng
{
    /// <summary>
    /// Represents a completed transmittal of test results from a test engine to the common engine. The
    /// <see cref="IReportTestResultsMessage" /> type supplies the context settings, test payload
    /// under test, and associated test results as a single payload. It is used as a means to generate
    /// post-run storage and client notifications. 
    /// </summary>
    [SuppressMessage("Performance", "CA1812:Avoid uninstantiated internal classes", Justification = "This type is instantiated by the IOC container.")]
    internal class ReportTestResultsMessage : Message, IReportTestResultsMessage
    {
        /// <summary>
        /// Gets the string-string dictionary containing any context settings associated with the test to
        /// which <see cref="Results" /> belongs. Any context settings originally supplied by the
        /// common engine with a test should be provided in this dictionary. This property must
        /// not be null.
        /// </summary>
        public IReadOnlyDictionary<string, string> Context { get; set; }
        
        /// <summary>
        /// Gets the test monitor set ID of the test that generated these test results. This must not
        /// be <see cref="MonitorSetId.Invalid" />.
        /// </summary>
        public MonitorSetId MonitorSet { get; set; }
        
        /// <summary>
        /// Gets the mode (scheduled or instant) and ID of the test that generated these test results. This must not
        /// be <see cref="TestId.Invalid" />.
        /// </summary>
        public TestId TestId { get; set; }
        
        /// <summary>
        /// Gets the test results object graph. This is represented in the Core Hawk data model
        /// and must not be null.
        ///
        /// (TEMPORARY) This property is not yet implemented and is expected to be null until
        /// AZU196300 is implemented.
        /// </summary>
        public IResults Results { get; set; }
        
        /// <summary>
        /// Initializes an instance of this message type with the default member field values.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "This is a constructor for the IOC resolver.")]
        public ReportTestResultsMessage()
        { }

        /// <summary>
        /// The message is sent to receiverOwner; the base call here takes no separate destination,
        /// unlike messages built from the microservice directory.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "This is a constructor for the IOC resolver.")]
        public ReportTestResultsMessage(MicroserviceAddress receiverOwner,
            IReadOnlyDictionary<string, string> context,
            MonitorSetId monitorSet,
            TestId testId,
            IResults results)
            : base(typeof(ReportTestResultsMessage), receiverOwner)
        {
            // These checks run on every container construction, so they hold even when the
            // factory, which checks none of them, is bypassed.
            if (monitorSet == MonitorSetId.Invalid) throw new ArgumentOutOfRangeException(nameof(monitorSet), "parameter is invalid");
            if (testId == TestId.Invalid) throw new ArgumentOutOfRangeException(nameof(testId), "parameter is invalid");
            // Context is rejected when null but may be empty; Results is stored even when null.
            Context = context ?? throw new ArgumentNullException(nameof(context));
            MonitorSet = monitorSet;
            TestId = testId;
            Results = results;
        }
    }
}
