using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Workers
{
    /// <summary>
    /// Interface to the policy settings used to control a tests subscriber worker object.
    /// </summary>
    internal interface ITestsSubscriptionWorkerPolicy2 : ITestsSubscriptionWorkerPolicy
    {
        /// <summary>
        /// Gets the regulator for the number of tests that can be obtained from Core at any given time and across all test monitor sets. This setting is used as a regulator to help distribute test load across multiple Agent instances in a node. This must be a non-zero value.
        /// </summary>
        [PolicyDescriptionAttribute("This setting controls the maximum number of tests that can be obtained from Core at any given time and across all test monitor sets. This setting is used as a regulator to help distribute test load across multiple Agent instances in a node. This must be a non-zero value.")]
        uint MaxTestsToQuery { get; }

        /// <summary>
        /// Gets the timeout in milliseconds that the worker will wait to receive a response message from a dispatched tests query request message and not send out another tests query request message. This must be a positive, non-zero value.
        /// </summary>
        [PolicyDescriptionAttribute("Gets the timeout in milliseconds that the worker will wait to receive a response message from a dispatched tests query request message and not send out another tests query request message. This must be a positive, non-zero value.")]
        Milliseconds ResponseTimeout { get; }

        /// <summary>
        /// Gets the cooldown in milliseconds that the worker will wait after receiving a response to a tests query request message before it automatically sends out another auto-driven tests query request message. This is used to help prevent the worker from sending out too many tests query requests in a short period of time. This must be a positive, non-zero value.
        /// </summary>
        [PolicyDescriptionAttribute("Gets the amount of time in milliseconds that the worker will wait after receiving a response to a tests query request before it allows itself to send out another tests query request. This is used to help prevent the worker from sending out too many tests query requests in a short period of time. This must be a positive, non-zero value.")]
        Milliseconds TestRequestCooldown { get; }

        /// <summary>
        /// Gets the map of MonitorSetId's (i.e. "Zero/Production" versus emulated plus versus l1 canary monitor set ids) to their respective query request caps.
        /// This map is created by the <see cref="DynamicConfigProcessor"/> class by reading the query request cap in the dynamic config for each monitor set assigned
        /// to the agent (i.e. CS, CSx) as well as that global default request cap in the dynamic config's query_global sub-document. Each monitor set uses the "global default request cap" value to establish its base request cap.
        /// This is a LEGACY-support property used to support legacy monitor set ids being emulated.
        /// </summary>
        IReadOnlyDictionary<MonitorSetId, uint> MonitorSetIdToMaxTestsToQueryTable { get; }
    }
}
