using System.Diagnostics.CodeAnalysis;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.Messages.Models.CommEng
{
    /// <summary>
    /// The messages supplies statistics from a test run resulting from tests retrieved from the <see cref="ITestsAvailableMessage" />
    /// message type. The primary application is to count the number and proportion of values returned by this message. This is used
    /// to enable local statistics gathering for monitoring test failures and nature (some not test run is successful or not).
    ///
    /// The TestEng processes these for test engine-local stats. It also forwards them to the CommEng for similar purposes, but more
    /// global in nature since all test engines are intrinsically aggregated in the CommEng stats.
    /// </summary>
    [SuppressMessage("Performance", "CA1812:Avoid uninstantiated internal classes", Justification = "This is a private implementation. It is instantiated by the IOC container.")]
    internal class TestMonitorStatsMessage : Message, ITestMonitorStatsMessage
    {
        /// <summary>
        /// Access the primary monitor type of the test.
        /// </summary>
        [MessageDescription("The primary monitor type of the test run.")]
        public AvailableMonitorType MonitorType { get; set; }

        /// <summary>
        /// Gets the test ID to which the stats message is being sent against.
        /// </summary>
        [MessageDescription("The test ID corresponding to the stats from that test run.")]
        public TestId TestId { get; set; }

        /// <summary>
        /// Gets a time in milliseconds that the test run took to complete the test.
        /// </summary>
        [MessageDescription("Time it took for the test to execute to completion. Is in milleseconds.")]
        public Milliseconds TestTime { get; set; }

        /// <summary>
        /// Gets a flag indicating if test failure for the test run occurred.
        /// </summary>
        [MessageDescription("Flag indicating if there was a test failure.")]
        public bool HasFailure { get; set; }

        /// <summary>
        /// Gets if page failure occured. This field is relevant if this message is for website monitoring only.
        /// </summary>
        [MessageDescription("Flag indicating if there was a page failure. This is only relevant to web based tests.")]
        public bool HasPageFailure { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestMonitorStatsMessage" />
        /// class.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "This is a constructor for the IOC resolver.")]
        public TestMonitorStatsMessage()
        { }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TestMonitorStatsMessage" /> class with explicit values.
        /// </summary>
        /// <param name="receiverOwner">
        /// Gets or sets the microservice name or component name to which this message is dispatched.
        /// </param>
        /// <param name="testId">
        /// Gets the test ID for the test run.
        /// </param>
        /// <param name="monitorType">
        /// Gets the type of monitor the test run was processed with.
        /// </param>
        /// <param name="testTime">
        /// Gets the time that the test ran for in milliseconds.
        /// </param>
        /// <param name="hasFailure">
        /// Gets a flag indicating if there was a test failure.
        /// </param>
        /// <param name="hasPageFailure">
        /// Gets a flag indicating if there was a page failure. This is only relevant to website based tests.
        /// </param>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "This is a constructor for the IOC resolver.")]
        public TestMonitorStatsMessage(MicroserviceAddress receiverOwner,
            AvailableMonitorType monitorType,
            TestId testId,
            Milliseconds testTime,
            bool hasFailure,
            bool hasPageFailure)
            :base(typeof(TestMonitorStatsMessage), receiverOwner)
        {
            // Values are stored unchecked; an Invalid test id or zero test time is accepted, since
            // neither the factory nor this constructor checks them.
            MonitorType = monitorType;
            TestId = testId;
            TestTime = testTime;
            HasFailure = hasFailure;
            HasPageFailure = hasPageFailure;
        }
    }
}
