using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// Interface to workers that request tests from a Core server to pass back to a subscriber.
    /// </summary>
    internal interface ITestsSubscriptionWorker : IWorker
    {
        /// <summary>
        /// Gets the currently maximum number of tests to request from a Core server at any given time.
        /// </summary>
        /// <remarks>Note that this value can at times be less than zero and should not necessarily be used to try to allocate objects Ex.</remarks>
        int CurrentMaxTestsQueryCount { get; }

        /// <summary>
        /// Gets the monitor set this object is to obtain tests for.
        /// </summary>
        MonitorSetId MonitorSet { get; }

        /// <summary>
        /// Gets the address of the subscriber this object will pass tests back to.
        /// </summary>
        MicroserviceAddress Subscriber { get; }

        /// <summary>
        /// Starts the worker that will perform test requests and pass the tests back to a subscriber.
        /// </summary>
        /// <param name="subscriberAddress">The address of the subscriber to respond to test requests.</param>
        /// <param name="monitorSet">The monitor set to obtain tests for.</param>
        void Start(MicroserviceAddress subscriberAddress, MonitorSetId monitorSet);

        /// <summary>
        /// Updates the state of this object.
        /// </summary>
        /// <remarks>This is temporary to help with transition between different ways of managing test availability between the Agent and the CommEng.</remarks>
        /// <param name="currentMaxTestsQueryCount">
        /// The current maximum new test-query count; for each test-monitor-type that can be subscribed to, this is
        /// the current roughly amount of tests of that test-monitor-type that can be queried.<para /> For example, if there are
        /// still going to be 1 total HTTP, 2 total SNMP tests, and 3 total DNS tests that can be queried, this method should be
        /// passed a value of 6.
        /// </param>
        void UpdateState(int currentMaxTestsQueryCount);
    }
}
