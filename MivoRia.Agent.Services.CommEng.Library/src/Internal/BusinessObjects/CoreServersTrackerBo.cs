/*
 * Counts failed HTTP requests against core server families. TrackFailedRequest checks the URL and
 * error code, resolves the URL to a ServerFamilyTracker through IsACoreServerRequest, and raises
 * that tracker's failure count. The constructor stores the policies and cancellation token.
 */
using System;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.CommEng.Library.Internal.Policies;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using System.Net;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects
{
    internal partial class CoreServersTrackerBo :
        IRequestTrackerBo
    {
        public CoreServersTrackerBo(
            ICancellationToken cancellationToken,
            IPolicyDictionary policyDictionary,
            ICoreServersListsPolicy coreServersListsPolicy,
            ICoreServersTrackerBoPolicy policy)
        {
            CancellationToken = cancellationToken;
            PolicyDictionary = policyDictionary;

            CoreServersListsPolicy = coreServersListsPolicy;
            Policy = policy;
        }

        public void TrackFailedRequest(Uri failedRequestUrl, HttpStatusCode httpResponseCode, string failureDetails)
        {
            if (failedRequestUrl == null)
            {
                throw new ArgumentNullException(nameof(failedRequestUrl));
            }

            // Codes below 400 are not errors, so 200 or 302 is rejected here, while 400 and every
            // 5xx code pass.
            if (httpResponseCode < HttpStatusCode.BadRequest)
            {
                throw new ArgumentOutOfRangeException(nameof(httpResponseCode), "must be an error HTTP response code");
            }

            ServerFamilyTracker targetTrack;

            // A URL that matches no core server family is ignored without error; only a match
            // yields a tracker to increment.
            if (this.IsACoreServerRequest(failedRequestUrl, out targetTrack))
            {
                targetTrack.IncrementFailureCount();
            }
        }

        protected ICoreServersListsPolicy CoreServersListsPolicy { get; }

        protected ICoreServersTrackerBoPolicy Policy { get; }

        protected IPolicyDictionary PolicyDictionary { get; }

        protected ICancellationToken CancellationToken { get; }

        protected partial class ServerFamilyTracker
        {
        }
    }
}
