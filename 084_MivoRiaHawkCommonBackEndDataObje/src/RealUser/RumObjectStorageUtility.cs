/*
 * Builds and parses object-storage keys for session replay data, nested as division, site, hour,
 * user-session folder and then a timestamped .json object. The GetSessionReplayPrefix overloads
 * chain, each one appending one level to the shorter prefix.
 */
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public static class RumObjectStorageUtility
    {
        public static string ConstructSessionEventKey(FeederGlimpseSite glimpseSite, DateTime timestamp, long userId, int sessionId)
        {
            // The user-session prefix already ends in "/", so the timestamp string becomes the
            // object name.
            return GetSessionReplayPrefix(glimpseSite.DivisionId, glimpseSite.Id, timestamp, userId, sessionId) + DateTimeUtility.GetString(timestamp, DateTimeUtility.Format.Precision_2_Seconds) + ".json";
        }

        public static string GetSessionReplayPrefix(int divisionId, int siteId)
        {
            return $"divisions/{divisionId}/sites/{siteId}/session-replay/data/";
        }

        public static string GetSessionReplayPrefix(int divisionId, int siteId, DateTime timestamp)
        {
            return GetSessionReplayPrefix(divisionId, siteId) + DateTimeUtility.GetString(timestamp, DateTimeUtility.Format.AddiHourOfDay) + "/";
        }

        public static string GetSessionReplayPrefix(int divisionId, int siteId, DateTime timestamp, long userId, int sessionId)
        {
            return $"{GetSessionReplayPrefix(divisionId, siteId, timestamp)}{userId}-{sessionId}/";
        }

        public static (long userId, int sessionId) GetUserSessionFromPrefix(string key)
        {
            // Expects a prefix ending in "/": for "a/42-7/" the slash at 6 and the dash at 4 give
            // session 7, and the slash at 1 gives user 42. A missing separator or an unparsable
            // number returns (0, 0).
            var endingSlashIndex = key.LastIndexOf("/");
            if (endingSlashIndex < 0)
                return (0, 0);

            var userSessionEnd = key.LastIndexOf("-", endingSlashIndex - 1);
            if (userSessionEnd < 0 || !int.TryParse(key.Substring(userSessionEnd + 1, endingSlashIndex - userSessionEnd - 1), out var sessionId))
                return (0, 0);

            var userSessionBeg = key.LastIndexOf("/", endingSlashIndex - 1);
            if (userSessionBeg < 0 || !long.TryParse(key.Substring(userSessionBeg + 1, userSessionEnd - userSessionBeg - 1), out var userId))
                return (0, 0);

            return (userId, sessionId);
        }

        public static DateTime GetTimestampFromSessionReplayKey(string objectStorageKey)
        {
            var endIndex = objectStorageKey.LastIndexOf("/");
            if (endIndex < 0)
                return DateTime.MinValue;

            var extensionBeg = objectStorageKey.Length;

            // Assumes a five-character extension such as ".json": the name after the last slash
            // must be longer than five characters, and the part before the extension is parsed.
            // Otherwise the result is MinValue.
            if (extensionBeg > endIndex + 5 + 1 &&
                DateTimeUtility.TryParse(objectStorageKey.Substring(endIndex + 1, extensionBeg - endIndex - 1 - 5), out var ts))
            {
                return ts;
            }
            else
            {
                return DateTime.MinValue;
            }
        }
    }
}
