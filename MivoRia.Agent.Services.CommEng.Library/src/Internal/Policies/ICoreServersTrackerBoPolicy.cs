namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies
{
    using MivoRia.Agent.Domain.ValueTypes.Time;

    /// <summary>
    /// Provides values to use with the ICoreServersTracker implementation.
    /// </summary>
    internal interface ICoreServersTrackerBoPolicy
    {
        /// <summary>
        /// Gets the failure count limit to reach before the tracker switches to its new server address to use for 
        /// test subscription and query requests. This must be a greater than zero.
        /// </summary>
        int FailureCountThreshold { get; }

        /// <summary>
        /// Gets the amount of time after a new core-server has been tasked by the tracker and persisted before
        /// requests start using it. The tracker will wait this amount of time before allowing requests to be sent to the new core-server
        /// to allow for dynamic config to be applied. (The tracker persists and would start using the new core-servers for requests immediately,
        /// only for requests to failover to the original core-server if they encounter an error - which is a waste of time.) Note that his is in seconds
        /// and should really only be used for short periods of time during testing. For production environments, a value of 0 (zero) should be specified as the default and the
        /// tracker will wait for the native policy update mechanism to proceed. That is, the call to the Core POLICIES verb will flow the
        /// SetManagedPolicyUpdates method of IManagementProcessPolicy and that method will specify whether or not FailureTimeThreshold should be overridden 
        /// with the value of this setting (a value greater than zero). Ultimately, allowing for tests driving tests to have predicable interactions with Core.
        /// </summary>
        Seconds FailureTimeThreshold { get; }

        /// <summary>
        /// Gets the success count limit to reach before the tracker switches to its new server address to use for 
        /// test subscription and query requests. This must be a greater than zero.
        /// </summary>
        int SuccessCountThreshold { get; }

        /// <summary>
        /// Gets the amount of time after a new core-server has been tasked by the tracker and persisted before the tracker will allow
        /// requests to the original core-server to again allow for dynamic config to be applied. (The tracker persists the changes immediately, but if that new 
        /// core-server being used is down or is no longer responding or has issues, requests would fail on the new core-server. This prevents thrashing back and forth between core server choices.)
        /// Note that his is in seconds and should really only be used for short periods of time during testing. For production environments, a value of 0 (zero) should be specified as the default and the
        /// tracker will wait for the native policy update mechanism to proceed.That is, the call to the Core POLICIES verb will flow the
        /// SetManagedPolicyUpdates method of IManagementProcessPolicy and that method will specify whether or not FailureTimeThreshold should be overridden 
        /// with the value of this setting (a value greater than zero). Ultimately, allowing for tests driving tests to have predicable interactions with Core.
        /// </summary>
        Seconds SuccessTimeThreshold { get; }
    }
}
