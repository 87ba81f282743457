namespace MivoRia.Agent.Services.CommEng.Library.Internal.Workers
{
    /// <summary>
    /// Defines the version 2 type of worker that periodically requests test subscriptions from a Core server and sends replies to a microservice
    /// host configured as its test subscriber with the test subscriptions data. This interface extends the version 1 interface and adds a new method
    /// to trigger the worker to check for new Tests by sending a request to the core server on-demand.
    /// </summary>
    internal interface ITestsSubscriptionWorker2 : ITestsSubscriptionWorker
    {
        /// <summary>
        /// Checks for any new Tests available by sending a request to a core server on-demand.
        /// </summary>
        void CheckForTests();
    }
}
