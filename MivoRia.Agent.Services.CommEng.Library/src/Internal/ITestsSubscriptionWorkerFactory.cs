namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using MivoRia.Agent.Services.CommEng.Library.Internal.Workers;

    /// <summary>
    /// Defines a factory used to create ITestsSubscriptionWorker2 implementations.
    /// </summary>
    internal interface ITestsSubscriptionWorkerFactory
    {
        /// <summary>
        /// Creates an implementation of the ITestsSubscriptionWorker2 interface.
        /// </summary>
        /// <returns>The newly created ITestsSubscriptionWorker2 object.</returns>
        ITestsSubscriptionWorker2 CreateWorker();
    }
}
