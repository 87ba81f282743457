namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

    /// <summary>
    /// Provides test filtering criteria for tests requested from the Core servers by a TestSubscriptionWorker object.
    /// </summary>
    internal interface ITestFilterCriteriaBo
    {
        /// <summary>
        /// Indicates whether or not the test should be filtered and routed to the legacy Agent under Agent-gateway mode for execution instead of being sent to a TestSubscriptionWorker object.
        /// </summary>
        /// <param name="test">The test to be filtered or optionally sent to the legacy Agent.</param>
        /// <returns>True if the test should be filtered and routed to the legacy Agent for execution; otherwise, false.</returns>
        bool IsFiltered(ISyntheticNodeTest test);
    }
}
