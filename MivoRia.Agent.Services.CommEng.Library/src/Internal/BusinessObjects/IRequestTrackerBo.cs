/*
 * Contract for recording a failed request's URL, error status code and failure details.
 */
using System;
using System.Net;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects
{
    internal interface IRequestTrackerBo
    {
        void TrackFailedRequest(
            Uri failedRequestUrl,
            HttpStatusCode httpResponseCode,
            string failureDetails);
    }
}
