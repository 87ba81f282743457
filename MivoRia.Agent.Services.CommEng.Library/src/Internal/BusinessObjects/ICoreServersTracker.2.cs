using System;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects
{
    /// <summary>
    /// Interface to an object for tracking and aggregating core-server availability and respectively firing states changes when respective thresholds are met.
    /// </summary>
    /// <remarks>
    /// Currently, this object is used to aid in detecting perceived connectivity issues with core servers and thus help drive if a node agent should entering/exiting low-availability failover mode.
    /// <para />
    /// Viewing this as a per-instance API, the object tracks request-failures for a particular requested URL; each "instance-level tracker" keeps track
    /// of failures, but only in the context of trying to decide whether a specific URL/IP is low in availability. If there are non-recoverable failures for a specific URL,
    /// it will fire a failed state change which marks that this particular URL is low in availability. Hence, decisions about availability and when respective availability
    /// state-events are fired are made on a per-URL/IP basis.
    /// </remarks>
    internal interface ICoreServersTracker
    {
        /// <summary>
        /// Informs the receiver that an attempt to make a request failed.
        /// </summary>
        /// <param name="failedRequestUrl">The URL that was passed into a failed transport request.</param>
        /// <param name="failureContext">Supplemental text that can be used to give context about where the below exception was encountered.</param>
        /// <param name="exception">The exception that caused the request to fail.</param>
        /// <returns><c>true</c> if the failure signals that communication with the core server(s) are in unavailable; <c>false</c> otherwise.</returns>
        /// <remarks>
        /// This is the primary trigger that informs the tracker that a server is failing. When this method is called, the receiver will perform an analytics check including whether
        /// or not the exception is categorized as recoverable. Also, if no (server) request-failure result was already recorded, a new request-failure result is created
        /// with its TimeOfFailure property recorded as now(!) and the tracker will fire an event signaling that requests are failing if the request failure threshold(s) are breached.
        /// </remarks>
        bool TrackRequestFailed(Uri failedRequestUrl, string failureContext, Exception exception);

        /// <summary>
        /// Informs the receiver that an attempt to make a request succeeded.
        /// </summary>
        /// <param name="succeededRequestUrl">The URL that was passed into a succeeded transport request.</param>
        /// <param name="successContext">Supplemental text that can be used to give context about where the successful request occurred.</param>
        /// <returns><c>true</c> if the success signals that communication with the core server(s) are now available; <c>false</c> otherwise.</returns>
        /// <remarks>
        /// This method is the one used to possibly trigger the firing of an event that communication with the core servers has recovered from previous failures. When this
        /// method is called, if there is a request-failure result recorded for a matching URL, said the failure result is marked with the TimeOfSuccess property noting when the
        /// success occurred (i.e. now). The tracker will only the fire an event that server communication has succeeded if the success threshold(s) is/are breached.
        /// </remarks>
        bool TrackRequestSucceeded(Uri succeededRequestUrl, string successContext);
    }
}
