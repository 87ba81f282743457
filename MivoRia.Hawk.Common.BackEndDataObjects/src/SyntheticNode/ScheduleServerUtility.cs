/*
 * Builds the string keys that name schedule time intervals and turns a map of monitor group to
 * maximum test count into a text form and back. The key builders format numbers with the invariant
 * culture, so a key comes out the same under any thread culture. CreateMonitorGroupDetailsString
 * and ParseMonitorGroupDetailsString share the '-' and ',' separators, so text written by the
 * first can be read back by the second. The parser empties its target dictionary first, drops
 * pairs it cannot read and clamps the counts it keeps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public static class ScheduleServerUtility
    {
        /// <summary>
        /// Highest monitor group key the parser keeps; the check is inclusive, so keys 0 through 10
        /// are accepted.
        /// </summary>
        public const byte MaxMonitorGroupNumber = 10;

        public enum ResponseFormatType { JsonArray, Binary, JsonDictionary, Bson, ProtoBuf }

        private const string TimeIntervalKeyRequest = "request";

        private const string TimeIntervalKeyRequestCount = "request-count";

        private const string TimeIntervalKeyRequestManual = "request-manual";

        /// <summary>
        /// request, request-manual
        /// </summary>
        public static string GetTimeIntervalRequestKey(bool isManual)
        {
            if (isManual)
                return TimeIntervalKeyRequestManual;

            return TimeIntervalKeyRequest;
        }

        #region JSON Schedule

        private const string TimeIntervalKeyResponse = "response";

        /// <summary>
        /// Monitor Type Count - one per monitor type
        /// </summary>
        public static string GetTimeIntervalResponseKey(byte monitorTypeId)
        {
            // Appends the monitor type id to the base key, e.g. id 3 gives "response-3".
            return
                String.Format(
                    CultureInfo.InvariantCulture, "{0}-{1}", TimeIntervalKeyResponse, monitorTypeId);
        }

        private const string TimeIntervalKeyResponseCount = "response-count";

        public static string GetTimeIntervalRequestCountKey()
        {
            return TimeIntervalKeyRequestCount;
        }

        [SuppressMessage("Microsoft.Design", "CA1024")]
        public static string GetTimeIntervalResponseCountKey()
        {
            return TimeIntervalKeyResponseCount;
        }

        #endregion

        private const string TimeIntervalKeyInstantaneousOutput = "instant-output";

        private const string TimeIntervalKeyInstantaneousRequest = "instant-request";

        /// <summary>
        /// instant-output-monitortype, instant-request-monitortype
        /// </summary>
        public static string GetTimeIntervalInstantaneousKey(byte monitorTypeId, bool isRequest)
        {
            // Picks the prefix by isRequest and appends the id, e.g. (5, true) gives
            // "instant-request-5" and (5, false) gives "instant-output-5".
            return
                String.Format(
                    CultureInfo.InvariantCulture, "{0}-{1}", isRequest ? TimeIntervalKeyInstantaneousRequest : TimeIntervalKeyInstantaneousOutput, monitorTypeId);
        }


        private const string TimeIntervalKeyEmulatedPlusResponseScheduled = "sneplus-scheduled";

        private const string TimeIntervalKeyEmulatedPlusResponseInstant = "sneplus-instant";

        /// <summary>
        /// sneplus-scheduled, sneplus-instant
        /// </summary>
        public static string GetTimeIntervalEmulatedPlusKey(bool isInstantaneous)
        {
            if (!isInstantaneous)
                return TimeIntervalKeyEmulatedPlusResponseScheduled;

            return TimeIntervalKeyEmulatedPlusResponseInstant;
        }

        private const string TimeIntervalKeyFeoResponseScheduled = "feo-scheduled";

        public static string GetTimeIntervalFeoKey()
        {
            return TimeIntervalKeyFeoResponseScheduled;
        }

        #region Monitor Group Details


        private const char SeparatorMonitorGroupKeyValue = '-';

        private const char SeparatorMonitorGroupPair = ',';

        /// <summary>
        /// A null map gives an empty string, the same as an empty map. Pairs appear in the
        /// dictionary's enumeration order, e.g. {1:4, 2:8} gives "1-4,2-8".
        /// </summary>
        public static string CreateMonitorGroupDetailsString(IDictionary<byte, byte> dictionaryMonitorGroupMaxTests)
        {
            if (null == dictionaryMonitorGroupMaxTests)
                return string.Empty;
            StringBuilder builder = new StringBuilder(32);
            foreach (var monitorGroupMaxTests in dictionaryMonitorGroupMaxTests)
            {
                // The pair separator goes only before the second and later pairs, so the text has
                // no leading or trailing comma.
                if (0 < builder.Length)
                    builder.Append(SeparatorMonitorGroupPair);
                builder.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}{2}", monitorGroupMaxTests.Key, SeparatorMonitorGroupKeyValue, monitorGroupMaxTests.Value);
            }
            return builder.ToString();
        }

        /// <summary>
        /// The dictionary must not be null because it is cleared before anything else, and it stays
        /// empty for null or empty text. The result is true only if at least one pair was kept.
        /// Example: "1-4,12-3,2-99,x-1" gives {1:4, 2:64}, since 12 is above the maximum group and
        /// "x" is not a byte.
        /// </summary>
        public static bool ParseMonitorGroupDetailsString(string details, IDictionary<byte, byte> dictionaryMonitorGroupMaxTests)
        {
            dictionaryMonitorGroupMaxTests.Clear();

            if (string.IsNullOrEmpty(details))
                return false;

            string[] monitorGroupMaxTestPairs = details.Split(new [] { SeparatorMonitorGroupPair });
            foreach (string monitorGroupMaxTestPair in monitorGroupMaxTestPairs)
            {
                string[] monitorGroupMaxTests = monitorGroupMaxTestPair.Split(new [] { SeparatorMonitorGroupKeyValue });
                byte key;
                byte value;
                // A pair needs at least two parts, and any parts after the second are ignored, so
                // "1-2-3" reads as key 1 with value 2. A value above 255 fails TryParse and drops
                // the pair.
                if (1 < monitorGroupMaxTests.Length
                    && byte.TryParse(monitorGroupMaxTests[0], out key)
                    && key <= MaxMonitorGroupNumber
                    && byte.TryParse(monitorGroupMaxTests[1], out value))
                {
                    // Clamps the count to 1..64, so 0 becomes 1 and 99 becomes 64. Assigning
                    // through the indexer lets a repeated key keep its last value.
                    dictionaryMonitorGroupMaxTests[key] = (byte)Math.Max(1, Math.Min(64, (int)value));
                }
            }

            return 0 < dictionaryMonitorGroupMaxTests.Count;
        }
        #endregion
    }
}
