using MivoRia.Agent.Services.CommEng.Library.Internal.Workers;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// Factory interface for <see cref="ITestsSubscriptionWorker"/> objects.
    /// </summary>
    internal interface ITestsSubscriptionWorkerFactory
    {
        /// <summary>
        /// Creates a new <see cref="ITestsSubscriptionWorker2"/> object.
        /// </summary>
        /// <returns>The newly created <see cref="ITestsSubscriptionWorker2"/> object.</returns>
        ITestsSubscriptionWorker2 CreateWorker();
    }
}
