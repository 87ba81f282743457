namespace MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects
{
    using System;

    /// <summary>
    /// Defines a collection of methods and properties used to track the results of requests made to Core servers for the TestSubscriptionWorker objects.
    /// </summary>
    internal interface ICoreServersTracker
    {
        /// <summary>
        /// Tracks a new request that has failed. This may result in switching to another Core server for subsequent test subscription requests based on the
        /// set of tracked requests and failures specified by the ICoreServersTrackerBoPolicy implementation.
        /// </summary>
        /// <param name="failedRequestUrl">The failed request URL, not including any query strings that may be used by test subscription requests.</param>
        /// <param name="failureContext">Additional context about what caused the request to fail.</param>
        /// <param name="exception">Additional exception and inner content detailsabout what caused the request to fail.</param>
        /// <returns>
        /// Indicates whether or not the new succeeded request count threshold has been reached and subsequent test requests should be routed to Core server
        /// specified by the NewServerAddress property. Note the property will not switch back to the original server until this method returns true again. Also note that
        /// this tracker business object only deals with DNS names and not IP addresses that may be contained in request URLs.
        /// </returns>
        bool TrackRequestFailed(Uri failedRequestUrl, string failureContext, Exception exception);

        /// <summary>
        /// Tracks a new Core request that has succeeded. This may result in switching back to another Core server for subsequent test subscription requests based on the
        /// set of tracked requests and failures specified by the ICoreServersTrackerBoPolicy implementation.
        /// </summary>
        /// <param name="succeededRequestUrl">The succeeded request URL, not including any query strings that may be used by test subscription requests.</param>
        /// <param name="successContext">Additional context about the succeeded request.</param>
        /// <returns>
        /// Indicates whether or not the new succeeded request count threshold has been reached and subsequent test requests should be routed back to the original Core server
        /// specified by the OriginalServerAddress property instead of the server specified by the NewServerAddress property. Note that this
        /// property will not switch back to the failure server until the failure request threshold is reached. In addition, NewServerAddress may return null when switching back
        /// to the original server. Also note that this tracker business object only deals with DNS names and not IP addresses that may be contained in request URLs.
        /// </returns>
        /// <example>
        /// Consider all TestSubscriptionWorker objects using the same instance of this tracker type. The register-website.js script pings TestSubscriptionWorker1 which routes the request to its
        /// configured first Core server. This Core server is crashed and pending workers that attempted to access it eventually fail on all the retries and call TrackRequestFailed.
        /// The failure failure count threshold is not reached, so the TestSubscriptionWorker1 continues to use the first Core server. The register-website.js script is pinged again to verify the Agent health. 
        /// TestSubscriptionWorker1 routes the request to the alternate Core server based on it's original server value set during the tracker business object constructor. As the result, the new succeeded request count threshold is
        /// reached and TestSubscriptionWorker1 returns true to the calling client whoever that may be (likely TestSubscriptionManager). The next test subscription request from any of the
        /// TestSubscriptionWorker objects will be sent to the alternate Core server instead of the first Core server because the new non-null server value is returned by NewServerAddress and not the configured test subscriber.
        /// 
        /// Consider all TestSubscriptionWorker objects using the same instance of this tracker type. The register-website.js script pings TestSubscriptionWorker2 which routes the request to its
        /// configured second Core server. This Core server is crashed and pending workers that attempted to access it eventually fail on all the retries and call TrackRequestFailed.
        /// Once the failure count threshold is reached, the TestSubscriptionWorker2 will return a non-null and different core server that it prefers over the default test subscriber. 
        /// For this example, that value is the alternate Core server.
        /// The register-website.js script is pinged again to verify the Agent health. TestSubscriptionWorker1 routes the request to the alternate Core server and TestSubscriptionWorker2 routes the request to the alternate Core server
        /// because that is the new core server returned by the NewServerAddress property. As the result, the new succeeded request count threshold is reached and each TestSubscriptionWorker returns true 
        /// to the calling client (likely TestSubscriptionManager). One test subscription worker (say TestSubscriptionWorker2) will return the alternate Core server, on it's ReturnedServer property now and the other workers will 
        /// return null. The next test subscription request from any of the TestSubscriptionWorker objects will be sent to the alternate Core server instead of the first or second Core server because the new non-null server value is returned by NewServerAddress 
        /// and not the configured test subscriber.
        /// </example>
        bool TrackRequestSucceeded(Uri succeededRequestUrl, string successContext);
    }
}
