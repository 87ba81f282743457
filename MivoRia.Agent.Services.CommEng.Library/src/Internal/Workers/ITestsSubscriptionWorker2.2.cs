namespace MivoRia.Agent.Services.CommEng.Library.Internal.Workers
{
    /// <summary>
    /// Interface to workers that request tests from a Core server to pass back to a subscriber.
    /// </summary>
    /// <remarks>
    /// This interface name is temporary in name only.
    /// ITestsSubscriptionWorker is used by DynamicPolicyController!
    /// </remarks>
    internal interface ITestsSubscriptionWorker2 : ITestsSubscriptionWorker
    {
        /// <summary>
        /// This method is a temporary method that causes the worker to check for new tests, constrained by requirements of the CommEng.
        /// It does not make sense to call this method until the CommEng has received at least one successful request for dynamic config.
        /// Otherwise, the CommEng will be constrained by limiting checks to being disabled and periodically requesting a dynamic policy.
        /// </summary>
        void CheckForTests();
    }
}
