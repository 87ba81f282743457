/*
 * Swaps the base worker's periodic test polling for a pull from an in-process holder of filtered
 * tests. The base CheckForTests is overridden to do nothing. When a request would be dispatched to
 * a URL, the worker calls the TestsQueryRequestsDisabled hook, then takes all filtered tests for
 * its monitor set and serializes them. If any were taken, it dispatches a tests-available message
 * to its subscriber; if none, it calls the NoHarmonyTestsAvailable hook. UpdateState passes each
 * new count to the balancer before running the base update.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Tasks.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.BusinessObjects.Legacy;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Messages;
using MivoRia.Agent.Services.CommEng.Library.Internal.Workers.Legacy;
using MivoRia.Agent.Services.CommEng.Library.Internal.Workers.Messages;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using System;
using System.Linq;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Workers.Legacy
{
    /// <summary>
    /// Both hooks are empty here, so subclasses can override them to react to each dispatch cycle.
    /// </summary>
    internal class TempTestsSubscriptionWorker : TestsSubscriptionWorker
    {
        /// <summary>
        /// Receives the same count as base.UpdateState on every UpdateState call, keyed by the
        /// monitor set.
        /// </summary>
        protected ITemporaryTestQueryCountBalancer Balancer { get; }
        /// <summary>
        /// Source of the tests this worker reports; each dispatch drains it for the current monitor
        /// set.
        /// </summary>
        protected IFilteredTestsHolder FilteredTestsHolder { get; }
        protected ISerializer TestsSerializer { get; }

        public TempTestsSubscriptionWorker(ICancellationToken cancellationToken, ITestsSubscriptionWorkerPolicy policy,
            ICoreServersPolicy coreServersPolicy, ITestsSubscriptionWorkerGateway workerGateway,
            IDynamicResponseMessagingGateway responseMessagingGateway, IMicroserviceDirectory microserviceDirectory,
            IMessageDispatcher messageDispatcher, IRepeatingTask repeatingTask,
            Messages.ICoreServerRequestContentMessageFactory requestContentMessageFactory,
            IFilteredTestsHolder filteredTestsHolder, ISerializer testsSerializer,
            ITestsAvailableMessageFactory testsAvailableMessageFactory,
            ITemporaryTestQueryCountBalancer balancer)
            : base(cancellationToken, policy, coreServersPolicy, workerGateway,
                  responseMessagingGateway, microserviceDirectory, messageDispatcher,
                  repeatingTask, requestContentMessageFactory, testsAvailableMessageFactory)
        {
            this.Balancer = balancer;
            this.FilteredTestsHolder = filteredTestsHolder;
            this.TestsSerializer = testsSerializer;
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        public override void CheckForTests()
        {
        }

        /// <summary>
        /// Update the current state with the current max test count
        /// </summary>
        /// <param name="currentMaxTestsQueryCount">Number of tests requested by AgentManager</param>
        public override void UpdateState(int currentMaxTestsQueryCount)
        {
            // The balancer gets the new count for this monitor set before the base class applies
            // it, so it never runs behind the base state.
            this.Balancer.SetCurrentHarmonyCount(this.MonitorSet, currentMaxTestsQueryCount);
            base.UpdateState(currentMaxTestsQueryCount);
        }

        /// <summary>
        /// Dispatch a HTTP request message for Tests
        /// </summary>
        /// <param name="url">AgentManager URL</param>
        protected override void DispatchHttpRequestMessage(Uri url)
        {
            // Runs on every dispatch, before the holder is read and whether or not tests turn out
            // to be available.
            TestsQueryRequestsDisabled(this.MonitorSet);
            // The url argument is not read; the data comes from FilteredTestsHolder rather than
            // from a network reply.
            var (count, serializedTests) = this.CheckForHarmonyTests(this.MonitorSet);
            if (count > 0)
            {
                // For example, three held tests give count 3, and their serialized bytes go out
                // with the subscriber, the monitor set and the value of TemporaryGetTimestamp.
                this.DispatchTestsAvailableMessage(this.Subscriber, this.MonitorSet, serializedTests, this.TemporaryGetTimestamp());
            }
            else
            {
                // Reached when the holder returned null or an empty sequence.
                this.NoHarmonyTestsAvailable(this.MonitorSet);
            }
        }

        /// <summary>
        /// Check for Harmony tests
        /// </summary>
        /// <param name="monitorSet">Monitor set ID</param>
        /// <returns>Test count and serialized test set</returns>
        protected virtual (int count, byte[] testList) CheckForHarmonyTests(MonitorSetId monitorSet)
        {
            // Takes the tests out of the holder, passing -1 as the second argument.
            var filteredTests = this.FilteredTestsHolder.TakeFilteredTests(monitorSet, -1);

            // Null and 0 are the defaults returned when nothing was taken, so callers must test
            // count before using the bytes.
            byte[] serializedTests = null;
            int count = 0;
            // A null result is checked before Any(), so a holder with nothing for this set does
            // not throw here.
            if(filteredTests != null && filteredTests.Any())
            {
                serializedTests = this.TestsSerializer.Serialize(filteredTests);
                count = filteredTests.Count();
            }

            return (count, serializedTests);
        }

        /// <summary>
        /// No Harmony tests available
        /// </summary>
        /// <param name="monitorSet">Monitor set ID</param>
        protected virtual void NoHarmonyTestsAvailable(MonitorSetId monitorSet)
        {
        }

        #region Monitors

        /// <summary>
        /// Tests query requests are disabled because a Temp worker is running.
        /// </summary>
        /// <param name="monitorSet">Monitor set associated with tests</param>
        protected virtual void TestsQueryRequestsDisabled(MonitorSetId monitorSet)
        {
        }
        #endregion
    }
}
