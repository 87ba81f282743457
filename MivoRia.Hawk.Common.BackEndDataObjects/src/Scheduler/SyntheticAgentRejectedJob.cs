using MivoRia.Common.Core.Utility;
using System;
using System.Globalization;
using System.Web;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// The schedule servers' list of the agents they rejected; the node-health job fetches it
    /// through the query built here.
    /// </summary>
    public static class SyntheticAgentRejectedJob
    {
        /// <summary>
        /// The query URL asking a schedule server (url ends with the query's "parameters=") for the
        /// agents rejected in the last maxLookbackHours, as JSON.
        /// </summary>
        public static string GetJsonSyntheticAgentRejectedUrl(string url, DateTime utcNow, int maxLookbackHours)
        {
            string parameters = string.Format(CultureInfo.InvariantCulture, "fmt=json|lb={0}|now={1}", maxLookbackHours, DateTimeUtility.GetString(utcNow, DateTimeUtility.Format.Timestamp));
            return url + HttpUtility.UrlEncode(parameters);
        }
    }
}
