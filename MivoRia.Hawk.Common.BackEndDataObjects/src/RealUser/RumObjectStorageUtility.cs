/*
 * Builds and parses object storage keys for session replay data laid out as
 * divisions/{division}/sites/{site}/session-replay/data/, then a date path, then
 * {userId}-{sessionId}/, then a compact timestamp and .json. The prefix overloads build on one
 * another, each adding one level, and ConstructSessionEventKey appends the file name. The two
 * parsers work backwards from the last '/' and return (0, 0) or DateTime.MinValue instead of
 * throwing when the key does not match that shape.
 */
using System;

using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public static class RumObjectStorageUtility
    {
        public static string ConstructSessionEventKey(FeederGlimpseSite glimpseSite, DateTime timestamp, long userId, int sessionId)
        {
            return GetSessionReplayPrefix(glimpseSite.DivisionId, glimpseSite.Id, timestamp, userId, sessionId) + DateTimeUtility.GetString(timestamp, DateTimeUtility.Format.StringIsoCompact) + ".json";
        }

        public static string GetSessionReplayPrefix(int divisionId, int siteId)
        {
            return string.Format("{0}{1}{2}{3}{4}{5}{6}", "divisions/", divisionId, "/sites/", siteId, "/", "session-replay", "/data/");
        }

        public static string GetSessionReplayPrefix(int divisionId, int siteId, DateTime timestamp)
        {
            return GetSessionReplayPrefix(divisionId, siteId) + DateTimeUtility.GetString(timestamp, DateTimeUtility.Format.IsoDatePath) + "/";
        }

        public static string GetSessionReplayPrefix(int divisionId, int siteId, DateTime timestamp, long userId, int sessionId)
        {
            return GetSessionReplayPrefix(divisionId, siteId, timestamp) + userId + '-' + sessionId + "/";
        }

        public static (long UserId, int SessionId) GetUserSessionFromPrefix(string key)
        {
            // Parses the segment just before the last '/': for a key ending in "42-7/", the text
            // after the '-' gives SessionId 7 and the text after the preceding '/' gives UserId
            // 42. A missing separator or an unparseable number gives (0, 0).
            int lastIndexOf = key.LastIndexOf("/");
            if (lastIndexOf < 0)
            {
                return (0, 0);
            }
            int lastIndexOf2 = key.LastIndexOf("-", lastIndexOf - 1);
            if (lastIndexOf2 < 0 || !int.TryParse(key.Substring(lastIndexOf2 + 1, lastIndexOf - lastIndexOf2 - 1), out var result))
            {
                return (0, 0);
            }
            int lastIndexOf3 = key.LastIndexOf("/", lastIndexOf - 1);
            if (lastIndexOf3 < 0 || !long.TryParse(key.Substring(lastIndexOf3 + 1, lastIndexOf2 - lastIndexOf3 - 1), out var result2))
            {
                return (0, 0);
            }
            return (UserId: result2, SessionId: result);
        }

        public static DateTime GetTimestampFromSessionReplayKey(string objectStorageKey)
        {
            int lastIndexOf = objectStorageKey.LastIndexOf("/");
            if (lastIndexOf < 0)
            {
                return DateTime.MinValue;
            }
            // For example, in "a/b.json" the length is 8 and the last '/' is at 1; since 8 > 7,
            // the single character "b" is parsed. The extension itself is never checked.
            int length = objectStorageKey.Length;
            // The last five characters (".json") are cut off and the rest after the last '/' is
            // parsed as the timestamp. There must be at least one character left besides the
            // extension, or MinValue is returned.
            if (length > lastIndexOf + 5 + 1 && DateTimeUtility.TryParse(objectStorageKey.Substring(lastIndexOf + 1, length - lastIndexOf - 1 - 5), out var result))
            {
                return result;
            }
            return DateTime.MinValue;
        }

    }
}
