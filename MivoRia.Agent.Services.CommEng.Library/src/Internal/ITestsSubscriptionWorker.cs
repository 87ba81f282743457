namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using MivoRia.Agent.Domain.ValueTypes.Tests;
    using MivoRia.Agent.Services.Messages;

    /// <summary>
    /// Defines a type of worker that periodically requests test subscriptions from a Core server and sends replies to a microservice
    /// host configured as its test subscriber with the test subscriptions data.
    /// </summary>
    internal interface ITestsSubscriptionWorker : IWorker
    {
        /// <summary>
        /// Gets the test subscription address of the test subscriber.
        /// </summary>
        MicroserviceAddress Subscriber { get; }

        /// <summary>
        /// Gets the ID of the test monitor set.
        /// </summary>
        MonitorSetId MonitorSet { get; }

        /// <summary>
        /// Start the test subscription worker task that will request tests subscription from Core server and sends back to the microservice host
        /// configured as its test subscriber.
        /// </summary>
        /// <param name="subscriberAddress">The test subscription address of the test subscriber.</param>
        /// <param name="monitorSet">The ID of the test monitor set.</param>
        void Start(MicroserviceAddress subscriberAddress, MonitorSetId monitorSet);

        /// <summary>
        /// Gets the current maximum tests query count value.
        /// </summary>
        int CurrentMaxTestsQueryCount { get; }

        /// <summary>
        /// Updates the current maximum tests query count value used by the worker.
        /// </summary>
        /// <param name="currentMaxTestsQueryCount">The new maximum tests query count to use by the worker.</param>
        void UpdateState(int currentMaxTestsQueryCount);
    }
}
