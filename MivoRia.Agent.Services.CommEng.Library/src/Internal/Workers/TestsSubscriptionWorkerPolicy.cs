namespace MivoRia.Agent.Services.CommEng.Library.Internal.Workers
{
    using System.Collections.Generic;

    using MivoRia.Agent.Domain.ValueTypes.Tests;
    using MivoRia.Agent.Domain.ValueTypes.Time;
    using MivoRia.Agent.Foundation.Policy.Attributes;
    using MivoRia.Agent.Services.CommEng.Library.Interfaces;

    /// <summary>
    /// Policy settings used to control and configure the ITestsSubscriptionWorker2 implementations. This supersedes the version 1 interface type; however,
    /// version 2 extends the version 1 interface for better maintainability.
    /// </summary>
    internal interface ITestsSubscriptionWorkerPolicy2 : ITestsSubscriptionWorkerPolicy
    {
        /// <summary>
        /// This setting controls the maximum number of tests that can be obtained from Core at any given time and across all test monitor sets.
        /// This setting is used as a regulator to help distribute test load across multiple Agent instances in a node. This must be a non-zero value.
        /// </summary>
        [PolicyDescription("This setting controls the maximum number of tests that can be obtained from Core at any given time and across all test monitor sets. This setting is used as a regulator to help distribute test load across multiple Agent instances in a node. This must be a non-zero value.")]

        uint MaxTestsToQuery { get; }

        /// <summary>
        /// Gets the timeout in milliseconds that the worker will wait to receive a response message from a dispatched tests query request message and not send out 
        /// another tests query request message. This must be a positive, non-zero value.
        /// </summary>
        [PolicyDescription("Gets the timeout in milliseconds that the worker will wait to receive a response message from a dispatched tests query request message and not send out another tests query request message. This must be a positive, non-zero value.")]
        Milliseconds ResponseTimeout { get; }

        /// <summary>
        /// Gets the amount of time in milliseconds that the worker will wait after receiving a response to a tests query request before it allows itself to send out another tests query request. This is
        /// used to help prevent the worker from sending out too many tests query requests in a short period of time. This must be a positive, non-zero value.
        /// </summary>
        [PolicyDescription("Gets the amount of time in milliseconds that the worker will wait after receiving a response to a tests query request before it allows itself to send out another tests query request. This is used to help prevent the worker from sending out too many tests query requests in a short period of time. This must be a positive, non-zero value.")]
        Milliseconds TestRequestCooldown { get; }

        /// <summary>
        /// Gets the table of custom maximum test queries by test monitor set.
        /// </summary>
        IReadOnlyDictionary<MonitorSetId, uint> MonitorSetIdToMaxTestsToQueryTable { get; }
    }
}
