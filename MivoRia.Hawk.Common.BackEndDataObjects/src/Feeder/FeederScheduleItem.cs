/*
 * Holds a recurring run schedule and decides whether a UTC timestamp falls inside it. The schedule
 * is a set of bit-flag masks, one each for minute of hour, hour, day of week, day of month, month,
 * week of month and week of year, where a mask of zero or below filters nothing. On top of those
 * masks sit an optional date range, an optional inclusive minute-of-day window and a JSON array of
 * half-open minute-of-day intervals. The ScheduleIntervals setter keeps the JSON string and its
 * parsed list in step, so code that reads, constructs or randomizes an item goes through that
 * setter or rebuilds both at once. Binary Write and Read share one version-gated field order,
 * switching to BSON above version 4, while CompareTo and Equals walk the same fields in their own
 * orders.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    ///     <p>
    ///         Encapsulates a Feeder-Schedule-Item.
    ///     </p>
    /// </summary>
    /// <seealso cref="BaseVersionedData" />
    [DataContract]
    public class FeederScheduleItem : BaseVersionedData, IComparable<FeederScheduleItem>, IDataValidator, IEquatable<FeederScheduleItem>, IRandomize
    {
        /// <summary>
        ///     The last version of this class.
        /// </summary>
        public const byte CurrentVersionValue = 6;

        /// <summary>
        /// Prefix for every Randomize key below, so each key reads as
        /// "FeederScheduleItem.&lt;Member&gt;".
        /// </summary>
        public const string ClassName = "FeederScheduleItem";


        /// <summary>
        /// Keys inside each object of the ScheduleIntervals JSON array; both values are "HH:MM"
        /// strings parsed by RegexScheduleIntervalTimeFormat.
        /// </summary>
        public const string JsonKeyScheduleIntervalEnd = "end";
        public const string JsonKeyScheduleIntervalStart = "start";


        /// <summary>
        /// This key also tells RandomizeUtility.GetVersionParameters which parameter carries the
        /// version.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCountScheduleIntervalsKey = ClassName + ".CountScheduleIntervals";
        public const string RandomizeDayOfMonthBitFlagsKey = ClassName + ".DayOfMonthBitFlags";
        public const string RandomizeDayOfWeekBitFlagsKey = ClassName + ".DayOfWeekBitFlags";
        public const string RandomizeHasMinuteOfDayRangeKey = ClassName + ".HasMinuteOfDayRange";
        public const string RandomizeHasRangesKey = ClassName + ".HasRanges";
        public const string RandomizeHourOfDayBitFlagsKey = ClassName + ".HourOfDayBitFlags";
        public const string RandomizeMinuteOfDayEndKey = ClassName + ".MinuteOfDayEnd";
        public const string RandomizeMinuteOfDayStartKey = ClassName + ".MinuteOfDayStart";
        public const string RandomizeMinuteOfHourBitFlagsKey = ClassName + ".MinuteOfHourBitFlags";
        public const string RandomizeMonthOfYearBitFlagsKey = ClassName + ".MonthOfYearBitFlags";
        public const string RandomizeRangeEndKey = ClassName + ".RangeEnd";
        public const string RandomizeRangeStartKey = ClassName + ".RangeStart";
        public const string RandomizeScheduleIntervalKey = ClassName + ".ScheduleInterval";
        public const string RandomizeWeekOfMonthBitFlagsKey = ClassName + ".WeekOfMonthBitFlags";
        public const string RandomizeWeekOfYearBitFlagsKey = ClassName + ".WeekOfYearBitFlags";

        /// <summary>
        /// Short keys used by the dictionary Write and Read; data written under a key can only be
        /// read back while that key keeps the same text.
        /// </summary>
        private const string JsonKeyDayOfMonthBitFlags = "DO";
        private const string JsonKeyDayOfWeekBitFlags = "D";
        private const string JsonKeyHourOfDayBitFlags = "HO";
        private const string JsonKeyMinuteOfDayEnd = "MO";
        private const string JsonKeyMinuteOfDayStart = "M";
        private const string JsonKeyMinuteOfHourBitFlags = "MOH";
        private const string JsonKeyMonthOfYearBitFlags = "MOY";
        private const string JsonKeyRangeEnd = "RE";
        private const string JsonKeyRangeStart = "RS";
        private const string JsonKeyScheduleIntervals = "SI";
        private const string JsonKeyWeekOfMonthBitFlags = "WO";
        private const string JsonKeyWeekOfYearBitFlags = "W";

        /// <summary>
        /// 24 × 60, one past the last minute of the day (1439). It serves as the default end of a
        /// parsed interval, which IsReadyForRunning treats as exclusive, and as the upper bound for
        /// randomized interval minutes.
        /// </summary>
        private const ushort MaxMinuteOfDay = 1440;

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeCountScheduleIntervals = new RandomizeParameter(RandomizeCountScheduleIntervalsKey, 0, 0, 0, 0, 0, 0, 0, 0, 1, 2);
        /// <summary>
        /// Upper bounds for the masks match the bits IsReadyForRunning tests: 127 is 2^7−1 for
        /// seven weekdays, and 16777215 is 2^24−1 for hours 0–23.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDayOfMonthBitFlags = new RandomizeParameter(RandomizeDayOfMonthBitFlagsKey, 0, int.MaxValue);
        private static readonly RandomizeParameter RandomizeDayOfWeekBitFlags = new RandomizeParameter(RandomizeDayOfWeekBitFlagsKey, 0, 127);
        private static readonly RandomizeParameter RandomizeHasMinuteOfDayRange = new RandomizeParameter(RandomizeHasMinuteOfDayRangeKey, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeHasRanges = new RandomizeParameter(RandomizeHasRangesKey, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeHourOfDayBitFlags = new RandomizeParameter(RandomizeHourOfDayBitFlagsKey, 0, 16777215);
        /// <summary>
        /// The end is drawn from 720–1439 and the start from 0–719, so a randomized start lies in
        /// the first half of the day and its end in the second.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMinuteOfDayEnd = new RandomizeParameter(RandomizeMinuteOfDayEndKey, 720, 1439);
        private static readonly RandomizeParameter RandomizeMinuteOfDayStart = new RandomizeParameter(RandomizeMinuteOfDayStartKey, 0, 719);
        /// <summary>
        /// 1152921504606846975 is 2^60−1, one bit per minute 0–59. The other bounds follow the same
        /// pattern: 4095 is 2^12−1 for months, 31 is 2^5−1 for weeks of the month, and
        /// 9007199254740991 is 2^53−1 for week-of-year bits 0–52.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMinuteOfHourBitFlags = new RandomizeParameter(RandomizeMinuteOfHourBitFlagsKey, 0, 1152921504606846975);
        private static readonly RandomizeParameter RandomizeMonthOfYearBitFlags = new RandomizeParameter(RandomizeMonthOfYearBitFlagsKey, 0, 4095);
        private static readonly RandomizeParameter RandomizeRangeEnd = new RandomizeParameter(RandomizeRangeEndKey, 0, 100);
        private static readonly RandomizeParameter RandomizeRangeStart = new RandomizeParameter(RandomizeRangeStartKey, 100, 200);
        /// <summary>
        /// Interval minutes are drawn from 0 up to MaxMinuteOfDay, the same span a parsed interval
        /// defaults to.
        /// </summary>
        private static readonly RandomizeParameter RandomizeScheduleInterval = new RandomizeParameter(RandomizeScheduleIntervalKey, 0, MaxMinuteOfDay);
        private static readonly RandomizeParameter RandomizeWeekOfMonthBitFlags = new RandomizeParameter(RandomizeWeekOfMonthBitFlagsKey, 0, 31);
        private static readonly RandomizeParameter RandomizeWeekOfYearBitFlags = new RandomizeParameter(RandomizeWeekOfYearBitFlagsKey, 0, 9007199254740991);

        /// <summary>
        /// Accepts a one- or two-digit hour and exactly two minute digits, such as "9:05" or
        /// "22:30". Neither part is range-checked, so "25:00" gives 1500, which is past
        /// MaxMinuteOfDay.
        /// </summary>
        private static readonly Regex RegexScheduleIntervalTimeFormat = new Regex(@"^(\d{1,2}):(\d{2})$", RegexOptions.Compiled);


        // !!!
        // !!! WARNING: When adding a member:
        // !!!          1) Add data member (increment CurrentVersion)
        // !!!          2) Add JSON key and to Write/Read methods
        // !!!          3) See WriteBson notes about the need to increment Version variable
        // !!!          4) Add to Randomize method
        // !!!          5) Add member to Compare method, which _must_ be a stable sort.
        private short _monthOfYearBitFlags;
        /// <summary>
        /// Bit n matches week index n of the year as IsReadyForRunning computes it (0–53, weeks
        /// starting Sunday).
        /// </summary>
        private long _weekOfYearBitFlags;
        /// <summary>
        /// Bit 0 covers days 1–7, bit 1 days 8–14, and so on; bit 4 covers days 29–31.
        /// </summary>
        private byte _weekOfMonthBitFlags;
        /// <summary>
        /// Bit (Day − 1) is tested, so the 1st is bit 0 and the 31st is bit 30.
        /// </summary>
        private int _dayOfMonthBitFlags;
        /// <summary>
        /// Bit (int)DayOfWeek is tested, with Sunday as bit 0 and Saturday as bit 6.
        /// </summary>
        private byte _dayOfWeekBitFlags;
        /// <summary>
        /// One bit per UTC hour 0–23.
        /// </summary>
        private int _hourOfDayBitFlags;
        /// <summary>
        /// One bit per minute 0–59 of the hour.
        /// </summary>
        private long _minuteOfHourBitFlags;
        /// <summary>
        /// Inclusive lower bound compared directly with the timestamp; null leaves that side open.
        /// </summary>
        private DateTime? _rangeStart;
        /// <summary>
        /// Inclusive upper bound; null leaves that side open.
        /// </summary>
        private DateTime? _rangeEnd;
        /// <summary>
        /// Inclusive start of the daily window. If only the end is set, MinuteOfDayStartNonNull
        /// reads this as 0.
        /// </summary>
        private short? _minuteOfDayStart;
        /// <summary>
        /// Inclusive end of the daily window. If only the start is set, MinuteOfDayEndNonNull reads
        /// this as 1439.
        /// </summary>
        private short? _minuteOfDayEnd;
        /// <summary>
        /// Raw JSON text of the intervals; ListScheduleIntervals holds its parsed form and is
        /// rebuilt whenever ScheduleIntervals is set.
        /// </summary>
        private string _scheduleIntervals;


        /// <summary>
        ///     Constructs a default instance of this class.
        /// </summary>
        public FeederScheduleItem()
        {
        }

        /// <summary>
        ///     Constructs an instance of this class from <paramref name="data" />.
        /// </summary>
        public FeederScheduleItem(ScheduleItem data)
        {
            // A null mask in the source becomes 0, which IsReadyForRunning treats as "no
            // restriction".
            _dayOfMonthBitFlags = data.DayOfMonthBitFlags ?? default;
            _dayOfWeekBitFlags = data.DayOfWeekBitFlags ?? default;
            _hourOfDayBitFlags = data.HourOfDayBitFlags ?? default;
            _monthOfYearBitFlags = data.MonthOfYearBitFlags ?? default;
            _weekOfMonthBitFlags = data.WeekOfMonthBitFlags ?? default;
            _weekOfYearBitFlags = data.WeekOfYearBitFlags ?? default;
            _minuteOfHourBitFlags = data.MinuteOfHourBitFlags ?? default;
            _rangeStart = data.RangeStart;
            _rangeEnd = data.RangeEnd;
            _minuteOfDayStart = data.MinuteOfDayStart;
            _minuteOfDayEnd = data.MinuteOfDayEnd;
            // Assigning through the property, not the field, also parses the JSON into
            // ListScheduleIntervals.
            ScheduleIntervals = data.ScheduleIntervals;
        }


        /// <summary>
        ///     Specifies the day-of-month bit-flags.
        /// </summary>
        [DataMember]
        public int DayOfMonthBitFlags
        {
            get => _dayOfMonthBitFlags;
            set => _dayOfMonthBitFlags = value;
        }

        /// <summary>
        ///     Specifies the day-of-week bit-flags.
        /// </summary>
        [DataMember]
        public byte DayOfWeekBitFlags
        {
            get => _dayOfWeekBitFlags;
            set => _dayOfWeekBitFlags = value;
        }

        /// <summary>
        ///     Indicates whether this item has minute-of-day times indicated.
        /// </summary>
        public bool HasMinuteOfDayRange => _minuteOfDayStart != null || _minuteOfDayEnd != null;

        /// <summary>
        ///     Indicates whether this item has any ScheduleIntervals.
        /// </summary>
        public bool HasScheduleIntervals => 0 < (ListScheduleIntervals?.Count ?? 0);

        /// <summary>
        ///     Specifies the hour-of-day bit-flags.
        /// </summary>
        [DataMember]
        public int HourOfDayBitFlags
        {
            get => _hourOfDayBitFlags;
            set => _hourOfDayBitFlags = value;
        }

        /// <summary>
        ///     A list of minute-of-day schedule intervals.
        /// </summary>
        public List<(ushort StartMinuteOfDay, ushort EndMinuteOfDay)> ListScheduleIntervals { get; set; }

        /// <summary>
        ///     Specifies the maximum minute-of-day.
        /// </summary>
        [DataMember]
        public short? MinuteOfDayEnd
        {
            get => _minuteOfDayEnd;
            set => _minuteOfDayEnd = value;
        }

        /// <summary>
        ///     Specifies the maximum minute-of-day (in non-null form).
        /// </summary>
        public short MinuteOfDayEndNonNull => _minuteOfDayEnd ?? 1439;

        /// <summary>
        ///     Specifies the minimum minute-of-day.
        /// </summary>
        [DataMember]
        public short? MinuteOfDayStart
        {
            get => _minuteOfDayStart;
            set => _minuteOfDayStart = value;
        }

        /// <summary>
        ///     Specifies the minimum minute-of-day (in non-null form).
        /// </summary>
        public short MinuteOfDayStartNonNull => _minuteOfDayStart ?? 0;

        /// <summary>
        ///     Specifies the minute-of-hour bit-flags.
        /// </summary>
        [DataMember]
        public long MinuteOfHourBitFlags
        {
            get => _minuteOfHourBitFlags;
            set => _minuteOfHourBitFlags = value;
        }

        /// <summary>
        ///     Specifies the month-of-year bit-flags.
        /// </summary>
        [DataMember]
        public short MonthOfYearBitFlags
        {
            get => _monthOfYearBitFlags;
            set => _monthOfYearBitFlags = value;
        }

        /// <summary>
        ///     Specifies the upper-boundary of this schedule.
        /// </summary>
        [DataMember]
        public DateTime? RangeEnd
        {
            get => _rangeEnd;
            set => _rangeEnd = value;
        }

        /// <summary>
        ///     Specifies the lower-boundary of this schedule.
        /// </summary>
        [DataMember]
        public DateTime? RangeStart
        {
            get => _rangeStart;
            set => _rangeStart = value;
        }

        /// <summary>
        ///     Specifies the schedule intervals as a JSON-array-string; setting it also updates
        ///     <see cref="ListScheduleIntervals" />.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         <b>BSON</b>
        ///     </para>
        ///     <para>
        ///         null or string or JSON-array
        ///     </para>
        ///     <para>
        ///         Array of JSON Objects, {"start"="HH:MM","end"="HH:MM"}.
        ///     </para>
        ///     <para>
        ///         [ { "start":"09:15", "end":"13:35"}, { "start":"22:30", "end":"25:00"} ]
        ///     </para>
        /// </remarks>
        [DataMember]
        public string ScheduleIntervals
        {
            get => _scheduleIntervals;
            set
            {
                // ConfigParameter.SetMember stores the value into _scheduleIntervals, with
                // ushort.MaxValue and the key passed alongside.
                ConfigParameter.SetMember(ref _scheduleIntervals, value, ushort.MaxValue, RandomizeScheduleIntervalKey);
                // Re-parsing on every set keeps the list matched to the string. Unparseable or
                // empty JSON yields a null list while the string stays as stored, so
                // HasScheduleIntervals is false and no interval filtering applies.
                ListScheduleIntervals = ConvertJsonArrayToListScheduleIntervals(_scheduleIntervals);
            }
        }

        /// <summary>
        ///     Specifies the week-of-month bit-flags.
        /// </summary>
        [DataMember]
        public byte WeekOfMonthBitFlags
        {
            get => _weekOfMonthBitFlags;
            set => _weekOfMonthBitFlags = value;
        }

        /// <summary>
        ///     Specifies the week-of-year bit-flags.
        /// </summary>
        [DataMember]
        public long WeekOfYearBitFlags
        {
            get => _weekOfYearBitFlags;
            set => _weekOfYearBitFlags = value;
        }

        /// <summary>
        ///     Always returns CurrentVersionValue.
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        ///     Always returns 19.
        /// </summary>
        public override int DictionaryCapacity => 19;



        /// <summary>
        /// Orders by start minute and breaks ties on end minute, for example (60,120) &lt; (60,180)
        /// &lt; (90,100).
        /// </summary>
        private static int CompareScheduleIntervals((ushort StartMinuteOfDay, ushort EndMinuteOfDay) a, (ushort StartMinuteOfDay, ushort EndMinuteOfDay) b)
        {
            int s = a.StartMinuteOfDay.CompareTo(b.StartMinuteOfDay);
            if (s == 0)
                s = a.EndMinuteOfDay.CompareTo(b.EndMinuteOfDay);
            return s;
        }


        /// <summary>
        ///     Converts the <paramref name="listScheduleIntervals" /> to a JSON-array-string.
        /// </summary>
        public static string ConvertListScheduleIntervalsToJsonArray(List<(ushort StartMinuteOfDay, ushort EndMinuteOfDay)> listScheduleIntervals)
        {
            // A null list and an empty list both give null, the same value that clears
            // ScheduleIntervals.
            int count = listScheduleIntervals?.Count ?? 0;
            if (count == 0)
                return null;
            var items = new List<JsonObject>(count);
            for (int n = 0; n < count; n++)
            {
                (ushort StartMinuteOfDay, ushort EndMinuteOfDay) tuple = listScheduleIntervals[n];
                // Each tuple becomes {"start":"HH:MM","end":"HH:MM"}. For example, (555, 815)
                // becomes "09:15" and "13:35", which is the reverse of the parse below.
                var itemDictionary = new Dictionary<string, JsonObject>
                {
                    {JsonKeyScheduleIntervalStart, new JsonObject(ConvertMinutesOfDayToHourMinuteString(tuple.StartMinuteOfDay))},
                    {JsonKeyScheduleIntervalEnd, new JsonObject(ConvertMinutesOfDayToHourMinuteString(tuple.EndMinuteOfDay))}
                };
                items.Add(new JsonObject(itemDictionary));
            }

            // The list of object nodes is wrapped as one JSON array node and serialized as text.
            var json = new JsonObject(items);
            return json.ToString();
        }

        /// <summary>
        ///     Converts the <paramref name="scheduleIntervals" /> from a JSON-array-string. The offset between
        ///     start/end is swapped when start &gt; end.
        /// </summary>
        public static List<(ushort StartMinuteOfDay, ushort EndMinuteOfDay)> ConvertJsonArrayToListScheduleIntervals(string scheduleIntervals)
        {
            // A null or empty input means "no intervals", not an error.
            if (string.IsNullOrEmpty(scheduleIntervals))
                return null;

            IList<JsonObject> allItems = null;
            int count = 0;
            // Parse errors are swallowed on purpose. Malformed JSON, and JSON that isn't an array,
            // both leave count at 0 and return null instead of throwing.
            try
            {
                var json = new JsonObject();
                json.Parse(scheduleIntervals);
                if (json.IsArray)
                {
                    allItems = json.ArrayObject;
                    count = allItems?.Count ?? 0;
                    if (count == 0)
                        allItems = null;
                }
            }
            catch (Exception)
            {
            }

            if (count == 0)
                return null;

            var list = new List<(ushort StartMinuteOfDay, ushort EndMinuteOfDay)>(count);
            for (int n = 0; n < count; n++)
            {
                // Elements that aren't JSON objects are skipped without counting as intervals.
                JsonObject item = allItems[n];
                if (item.IsDictionary)
                {
                    IDictionary<string, JsonObject> keyValuePairs = item.DictionaryObject;
                    // The defaults make a missing or malformed "start" mean 0 and a missing or
                    // malformed "end" mean 1440, so that side of the interval stays open.
                    ushort startMinutesOfDay = 0;
                    ushort endMinutesOfDay = MaxMinuteOfDay;
                    if (keyValuePairs.TryGetValue(JsonKeyScheduleIntervalStart, out JsonObject scheduleIntervalStart) && scheduleIntervalStart.IsString)
                    {
                        Match matchStart = RegexScheduleIntervalTimeFormat.Match(scheduleIntervalStart.StringObject);
                        // Group 1 is the hour and group 2 the minute. Each has at most two digits,
                        // so byte.TryParse always fits when the regex matches.
                        if (matchStart.Success && byte.TryParse(matchStart.Groups[1].ToString(), out byte hourStart) && byte.TryParse(matchStart.Groups[2].ToString(), out byte minuteStart))
                            startMinutesOfDay = ConvertHourMinutePartsToMinutesOfDay(hourStart, minuteStart);
                    }

                    if (keyValuePairs.TryGetValue(JsonKeyScheduleIntervalEnd, out JsonObject scheduleIntervalEnd) && scheduleIntervalEnd.IsString)
                    {
                        Match matchEnd = RegexScheduleIntervalTimeFormat.Match(scheduleIntervalEnd.StringObject);
                        if (matchEnd.Success && byte.TryParse(matchEnd.Groups[1].ToString(), out byte hourEnd) && byte.TryParse(matchEnd.Groups[2].ToString(), out byte minuteEnd))
                            endMinutesOfDay = ConvertHourMinutePartsToMinutesOfDay(hourEnd, minuteEnd);
                    }

                    // A reversed pair is swapped, not wrapped past midnight. For example, start
                    // "22:30" with end "01:00" becomes (60, 1350), the daytime span between them.
                    SortDigits(ref startMinutesOfDay, ref endMinutesOfDay);
                    // An interval that still spans 0 to 1440 or beyond restricts nothing and is
                    // dropped; an object with neither key is an example.
                    if (startMinutesOfDay > 0 || endMinutesOfDay < MaxMinuteOfDay)
                        list.Add((startMinutesOfDay, endMinutesOfDay));
                }
            }

            // Sorting gives the list the same order that Randomize produces. A list left empty
            // after filtering becomes null, so HasScheduleIntervals reads it as "no intervals".
            if (1 < list.Count)
                list.Sort(CompareScheduleIntervals);
            else if (list.Count == 0)
                list = null;
            return list;
        }

        private static ushort ConvertHourMinutePartsToMinutesOfDay(byte hour, byte minute)
        {
            // Example: hour 9, minute 15 gives 9 × 60 + 15 = 555. The result fits in ushort
            // because both parts are at most 99.
            return (ushort) (hour * 60 + minute);
        }

        private static string ConvertMinutesOfDayToHourMinuteString(int minutesOfDay)
        {
            // Inverse of the conversion above: 1350 gives 1350 % 60 = 30 and (1350 − 30) / 60 =
            // 22, so "22:30". MaxMinuteOfDay (1440) gives "24:00".
            int minutes = minutesOfDay % 60;
            int hours = (minutesOfDay - minutes) / 60;
            // d2 pads to two digits, so the output always matches RegexScheduleIntervalTimeFormat.
            return string.Format("{0:d2}:{1:d2}", hours, minutes);
        }

        /// <summary>
        ///     <p>
        ///         Returns a <see cref="IDictionary{TKey,TValue}" /> that satisfies <paramref name="version" />.
        ///     </p>
        /// </summary>
        /// <seealso cref="MivoRia.Common.Core.Randomize.RandomizeUtility" />
        /// <seealso cref="MivoRia.Common.Core.Randomize.IRandomize" />
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Passes this class's current version and version key, so the returned parameters fit
            // the requested layout version.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }



        /// <summary>
        ///     Ensures that <paramref name="a" /> is smaller than <paramref name="b" />.
        /// </summary>
        private static void SortDigits(ref ushort a, ref ushort b)
        {
            // Equal values are left in place, so a zero-length pair such as (600, 600) is kept as
            // it is.
            if (a <= b)
                return;
            ushort temp = a;
            a = b;
            b = temp;
        }


        /// <summary>
        ///     Validates the data objects values, always returns true.
        /// </summary>
        public bool IsDataValid()
        {
            return true;
        }

        /// <summary>
        ///     Writes JSON-formatted to <paramref name="writer" />.
        /// </summary>
        /// <seealso cref="MivoRia.Common.Core.Utility.JsonUtility" />
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // Writes the raw JSON string, not ListScheduleIntervals, so the string is the
            // persisted form and the list is rebuilt on Read.
            var serializationBuilder = new JsonSerializationBuilder(writer);
            serializationBuilder.AddEntry(JsonKeyDayOfMonthBitFlags, _dayOfMonthBitFlags);
            serializationBuilder.AddEntry(JsonKeyDayOfWeekBitFlags, _dayOfWeekBitFlags);
            serializationBuilder.AddEntry(JsonKeyHourOfDayBitFlags, _hourOfDayBitFlags);
            serializationBuilder.AddEntry(JsonKeyMinuteOfDayEnd, _minuteOfDayEnd);
            serializationBuilder.AddEntry(JsonKeyMinuteOfDayStart, _minuteOfDayStart);
            serializationBuilder.AddEntry(JsonKeyMinuteOfHourBitFlags, _minuteOfHourBitFlags);
            serializationBuilder.AddEntry(JsonKeyMonthOfYearBitFlags, _monthOfYearBitFlags);
            serializationBuilder.AddEntry(JsonKeyRangeEnd, _rangeEnd);
            serializationBuilder.AddEntry(JsonKeyRangeStart, _rangeStart);
            serializationBuilder.AddEntry(JsonKeyScheduleIntervals, _scheduleIntervals);
            serializationBuilder.AddEntry(JsonKeyWeekOfMonthBitFlags, _weekOfMonthBitFlags);
            serializationBuilder.AddEntry(JsonKeyWeekOfYearBitFlags, _weekOfYearBitFlags);
        }

        /// <summary>
        ///     Reads JSON-formatted content from <paramref name="reader" />.
        /// </summary>
        /// <seealso cref="MivoRia.Common.Core.Utility.JsonUtility" />
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // Reads the same keys Write emits.
            var deserializer = new JsonDeserializer(reader);
            _dayOfMonthBitFlags = deserializer.GetInt(JsonKeyDayOfMonthBitFlags);
            _dayOfWeekBitFlags = deserializer.GetByte(JsonKeyDayOfWeekBitFlags);
            _hourOfDayBitFlags = deserializer.GetInt(JsonKeyHourOfDayBitFlags);
            _minuteOfDayEnd = deserializer.GetShortNullable(JsonKeyMinuteOfDayEnd);
            _minuteOfDayStart = deserializer.GetShortNullable(JsonKeyMinuteOfDayStart);
            _minuteOfHourBitFlags = deserializer.GetLong(JsonKeyMinuteOfHourBitFlags);
            _monthOfYearBitFlags = deserializer.GetShort(JsonKeyMonthOfYearBitFlags);
            _rangeEnd = deserializer.GetDateTimeNullable(JsonKeyRangeEnd);
            _rangeStart = deserializer.GetDateTimeNullable(JsonKeyRangeStart);
            // Goes through the property, not the field, so ListScheduleIntervals is rebuilt from
            // the text just read.
            ScheduleIntervals = deserializer.GetString(JsonKeyScheduleIntervals);
            _weekOfMonthBitFlags = deserializer.GetByte(JsonKeyWeekOfMonthBitFlags);
            _weekOfYearBitFlags = deserializer.GetLong(JsonKeyWeekOfYearBitFlags);
        }

        /// <summary>
        ///     <p>
        ///         Writes to <paramref name="writer" />.
        ///     </p>
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            // The base record is written first, and Version comes from it; Read relies on this
            // order to learn the layout before reading any fields.
            base.Write(writer);
            byte version = Version;

            // !!!
            // !!! WARNING: When adding a member, increment VersionThresholdJson
            // !!!
            const byte VersionThresholdJson = 4;
            // Versions 5 and above are written entirely as BSON through JsonObject.WriteBson, with
            // 4 passed as the threshold. ScheduleIntervals has no slot in the fixed binary layout
            // below, so only this path stores it.
            if (version > VersionThresholdJson)
            {
                JsonObject.WriteBson(this, writer, true, VersionThresholdJson);
                return;
            }

            // !!!
            // !!! WARNING: When adding a member, insert member after this line:
            // !!!
            writer.Write(_monthOfYearBitFlags);
            // The fixed layout for version 1 is the six masks in exactly this order; Read must
            // consume them in the same sequence.
            writer.Write(_weekOfYearBitFlags);
            writer.Write(_weekOfMonthBitFlags);
            writer.Write(_dayOfMonthBitFlags);
            writer.Write(_dayOfWeekBitFlags);
            writer.Write(_hourOfDayBitFlags);
            // Each version adds a block: version 2 adds minute-of-hour, version 3 the date range,
            // version 4 the minute-of-day window. For example, a version-3 record ends after
            // _rangeEnd.
            if (2 <= version)
            {
                writer.Write(_minuteOfHourBitFlags);
                if (2 < version)
                {
                    BinaryFileUtility.WriteNullable(writer, _rangeStart);
                    BinaryFileUtility.WriteNullable(writer, _rangeEnd);

                    if (3 < version)
                    {
                        BinaryFileUtility.WriteNullable(writer, _minuteOfDayStart);
                        BinaryFileUtility.WriteNullable(writer, _minuteOfDayEnd);
                    }
                }
            }

            // A closing marker that Read checks with ReadEndOfRecord.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }


        /// <summary>
        ///     <p>
        ///         Reads from <paramref name="reader" />.
        ///     </p>
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            // base.Read restores Version, which picks both the BSON path and which optional blocks
            // follow.
            base.Read(reader);
            byte version = Version;

            // !!!
            // !!! WARNING: When adding a member, use the value used in Write
            // !!!
            const int VersionThresholdJson = 4;
            // Must equal the threshold in Write, or records would be parsed with the wrong layout.
            if (version > VersionThresholdJson)
            {
                JsonObject.ReadBson(this, reader, true);
                return;
            }

            // !!!
            // !!! WARNING: When adding a member, insert member after this line:
            // !!!
            _monthOfYearBitFlags = reader.ReadInt16();
            _weekOfYearBitFlags = reader.ReadInt64();
            _weekOfMonthBitFlags = reader.ReadByte();
            _dayOfMonthBitFlags = reader.ReadInt32();
            _dayOfWeekBitFlags = reader.ReadByte();
            _hourOfDayBitFlags = reader.ReadInt32();
            // Fields newer than the record's version are reset first, so reading an old record
            // into a reused instance leaves no values from an earlier read.
            _minuteOfDayStart = null;
            _minuteOfDayEnd = null;
            _minuteOfHourBitFlags = default;
            _rangeStart = null;
            _rangeEnd = null;
            // Assigned through the property so the parsed list is cleared too.
            ScheduleIntervals = null;
            if (2 <= version)
            {
                _minuteOfHourBitFlags = reader.ReadInt64();
                if (2 < version)
                {
                    BinaryFileUtility.ReadNullable(reader, out _rangeStart);
                    BinaryFileUtility.ReadNullable(reader, out _rangeEnd);

                    if (3 < version)
                    {
                        BinaryFileUtility.ReadNullable(reader, out _minuteOfDayStart);
                        BinaryFileUtility.ReadNullable(reader, out _minuteOfDayEnd);
                    }
                }
            }

            // Confirms the record ended where expected after the version-dependent fields.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        ///     <p>
        ///         Returns header content for a monitor table.
        ///     </p>
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var html = new HtmlWriter();
            // Eleven columns; GetMonitorContent must emit its cells in this same order.
            html.Table().Tr().Th("Month-of-Year<br/>Bit-Flags").Th("Week-of-Year<br/>Bit-Flags").Th("Week-of-Month<br/>Bit-Flags")
                .Th("Day-of-Month<br/>Bit-Flags").Th("Day-of-Week<br/>Bit-Flags").Th("Hour-of-Day<br/>Bit-Flags").Th("Minute-of-Hour<br/>Bit-Flags")
                .Th("Range-Start").Th("Range-End").Th("Minute-of-Day<br/>Range").Th("Schedule-Intervals")
                .TrEnd();
            return html.ToString();
        }

        /// <summary>
        ///     <p>
        ///         Returns values of this instance suitable for display within a monitor table.
        ///     </p>
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();
            // A zero mask shows as a blank cell, and a nonzero one as lowercase hex; for example,
            // 4095 shows as "0xfff".
            html.Tr().Td(_monthOfYearBitFlags != 0 ? string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _monthOfYearBitFlags) : "&nbsp;");
            html.Td(_weekOfYearBitFlags != 0 ? string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _weekOfYearBitFlags) : "&nbsp;");
            html.Td(_weekOfMonthBitFlags != 0 ? string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _weekOfMonthBitFlags) : "&nbsp;");
            html.Td(_dayOfMonthBitFlags != 0 ? string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _dayOfMonthBitFlags) : "&nbsp;");
            html.Td(_dayOfWeekBitFlags != 0 ? string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _dayOfWeekBitFlags) : "&nbsp;");
            html.Td(_hourOfDayBitFlags != 0 ? string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _hourOfDayBitFlags) : "&nbsp;");
            html.Td(_minuteOfHourBitFlags != 0L ? string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _minuteOfHourBitFlags) : "&nbsp;");
            // Dates use DateTimeUtility's preferred format; a null bound is left blank.
            html.Td(_rangeStart != null ? _rangeStart.Value.GetString(DateTimeUtility.Format.Preferred) : "&nbsp;");
            html.Td(_rangeEnd != null ? _rangeEnd.Value.GetString(DateTimeUtility.Format.Preferred) : "&nbsp;");
            // Shows the effective bounds, so a window with only a start of 600 displays "600 to
            // 1439".
            html.Td(HasMinuteOfDayRange ? HtmlUtility.Nobr(string.Format(CultureInfo.InvariantCulture, "{0} to {1}", MinuteOfDayStartNonNull, MinuteOfDayEndNonNull)) : "&nbsp;");
            // The last cell holds a nested table: the raw JSON, then, if it parsed, one row per
            // interval in minutes of the day.
            html.Td();
            if (!string.IsNullOrEmpty(_scheduleIntervals))
            {
                html.Table().TableKeyValueHeader();
                html.TableKeyValueRecord("JSON", _scheduleIntervals);
                // The JSON can be non-empty yet yield no intervals, for example when it is
                // malformed; in that case only the JSON row is shown.
                int count = ListScheduleIntervals?.Count ?? 0;
                if (0 < count)
                {
                    html.Tr().Td(string.Format("Intervals ({0})", count)).Td();
                    html.Table().Tr().Th("Start-Minute").Th("End-Minute").TrEnd();
                    for (int n = 0; n < count; n++)
                    {
                        (ushort StartMinuteOfDay, ushort EndMinuteOfDay) tuple = ListScheduleIntervals[n];
                        html.Tr().Td(tuple.StartMinuteOfDay).Td(tuple.EndMinuteOfDay).TrEnd();
                    }

                    html.TableEnd().TdEnd().TrEnd();
                }

                html.TableEnd();
            }
            else
            {
                // A non-breaking space keeps the empty cell rendered like the blank cells above.
                html.Space();
            }

            html.TdEnd();
            html.TrEnd();

            return html.ToString();
        }

        /// <summary>
        ///     <p>
        ///         Performs a case-sensitive comparison against this instance and <paramref name="other" />.
        ///     </p>
        /// </summary>
        public int CompareTo(FeederScheduleItem other)
        {
            // The field order here differs from the declaration and from Equals: month, day of
            // month, day of week, hour, week of month, week of year, minute of hour, then range,
            // window and the JSON text. The base class is not consulted.
            int s = _monthOfYearBitFlags.CompareTo(other._monthOfYearBitFlags);
            if (s == 0)
            {
                s = _dayOfMonthBitFlags.CompareTo(other._dayOfMonthBitFlags);
                if (s == 0)
                {
                    s = _dayOfWeekBitFlags.CompareTo(other._dayOfWeekBitFlags);
                    if (s == 0)
                    {
                        s = _hourOfDayBitFlags.CompareTo(other._hourOfDayBitFlags);
                        if (s == 0)
                        {
                            s = _weekOfMonthBitFlags.CompareTo(other._weekOfMonthBitFlags);
                            if (s == 0)
                            {
                                s = _weekOfYearBitFlags.CompareTo(other._weekOfYearBitFlags);
                                if (s == 0)
                                {
                                    s = _minuteOfHourBitFlags.CompareTo(other._minuteOfHourBitFlags);
                                    if (s == 0)
                                    {
                                        // GetValueOrDefault makes null compare as
                                        // DateTime.MinValue, so a null bound sorts with, and ties
                                        // against, a MinValue bound.
                                        s = _rangeStart.GetValueOrDefault().CompareTo(other._rangeStart.GetValueOrDefault());
                                        if (s == 0)
                                        {
                                            s = _rangeEnd.GetValueOrDefault().CompareTo(other._rangeEnd.GetValueOrDefault());
                                            if (s == 0)
                                            {
                                                // Likewise, a null window bound compares as 0, so
                                                // null and 0 tie here and the JSON text decides.
                                                s = _minuteOfDayStart.GetValueOrDefault().CompareTo(other._minuteOfDayStart.GetValueOrDefault());
                                                if (s == 0)
                                                {
                                                    s = _minuteOfDayEnd.GetValueOrDefault().CompareTo(other._minuteOfDayEnd.GetValueOrDefault());
                                                    if (s == 0)
                                                    {
                                                        // string.Compare uses the current culture,
                                                        // case-sensitive, and a null string sorts before any
                                                        // non-null one. Only the text is compared, never
                                                        // ListScheduleIntervals.
                                                        s = string.Compare(_scheduleIntervals, other._scheduleIntervals);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return s;
        }

        /// <summary>
        ///     <p>
        ///         Returns true when all the members of both instances are equivalent.
        ///     </p>
        /// </summary>
        public bool Equals(FeederScheduleItem other)
        {
            // Unlike CompareTo, this also requires base.Equals. Intervals are compared by their
            // JSON text with an ordinal string.Equals, so two strings that parse to the same
            // intervals but differ in spacing are unequal.
            bool equals = base.Equals(other) && _monthOfYearBitFlags.Equals(other._monthOfYearBitFlags) && _weekOfYearBitFlags.Equals(other._weekOfYearBitFlags) && _weekOfMonthBitFlags.Equals(other._weekOfMonthBitFlags) &&
                          _dayOfMonthBitFlags.Equals(other._dayOfMonthBitFlags) && _dayOfWeekBitFlags.Equals(other._dayOfWeekBitFlags) && _hourOfDayBitFlags.Equals(other._hourOfDayBitFlags) &&
                          _minuteOfHourBitFlags.Equals(other._minuteOfHourBitFlags) && ObjectUtility.Equals(_rangeStart, other._rangeStart) && ObjectUtility.Equals(_rangeEnd, other._rangeEnd) &&
                          ObjectUtility.Equals(_minuteOfDayStart, other._minuteOfDayStart) && ObjectUtility.Equals(_minuteOfDayEnd, other._minuteOfDayEnd) &&
                          string.Equals(_scheduleIntervals, other._scheduleIntervals);
            return equals;
        }

        /// <summary>
        ///     <p>
        ///         Supports <seealso cref="IRandomize" />.
        ///     </p>
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn first because every later branch is gated on it, mirroring the
            // binary layout.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;
            _monthOfYearBitFlags = RandomizeUtility.RandomShort(parameters, RandomizeMonthOfYearBitFlags);
            _weekOfYearBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeWeekOfYearBitFlags);
            _weekOfMonthBitFlags = RandomizeUtility.RandomByte(parameters, RandomizeWeekOfMonthBitFlags);
            _dayOfMonthBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeDayOfMonthBitFlags);
            _dayOfWeekBitFlags = RandomizeUtility.RandomByte(parameters, RandomizeDayOfWeekBitFlags);
            _hourOfDayBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeHourOfDayBitFlags);
            // Fields beyond the chosen version are cleared first, so a lower version never carries
            // values its layout cannot hold.
            _minuteOfHourBitFlags = default;
            _rangeStart = null;
            _rangeEnd = null;
            _minuteOfDayStart = null;
            _minuteOfDayEnd = null;
            // Set through the property, so the list is cleared as well.
            ScheduleIntervals = null;
            if (2 <= version)
            {
                _minuteOfHourBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeMinuteOfHourBitFlags);
                if (2 < version)
                {
                    // Ranges are filled only when the HasRanges draw is true; otherwise both stay
                    // null.
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasRanges))
                    {
                        _rangeStart = RandomizeUtility.RandomDateTime(parameters, RandomizeRangeStart);
                        _rangeEnd = RandomizeUtility.RandomDateTime(parameters, RandomizeRangeEnd);
                    }

                    if (3 < version)
                    {
                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMinuteOfDayRange))
                        {
                            short minuteOfDayStart = RandomizeUtility.RandomShort(parameters, RandomizeMinuteOfDayStart);
                            short minuteOfDayEnd = RandomizeUtility.RandomShort(parameters, RandomizeMinuteOfDayEnd);
                            // MathUtility.VerifyRange is applied to the pair before both values
                            // are stored.
                            MathUtility.VerifyRange(ref minuteOfDayStart, ref minuteOfDayEnd);
                            _minuteOfDayStart = minuteOfDayStart;
                            _minuteOfDayEnd = minuteOfDayEnd;
                        }

                        // Intervals exist only in version 6 (above 5), which is written as BSON.
                        if (5 < version)
                        {
                            // The count of intervals to generate; a count of 0 leaves both the
                            // list and the string null.
                            byte n = RandomizeUtility.RandomByte(parameters, RandomizeCountScheduleIntervals);
                            if (0 < n)
                            {
                                ListScheduleIntervals = new List<(ushort StartMinuteOfDay, ushort EndMinuteOfDay)>(n);
                                for (int c = 0; c < n; c++)
                                {
                                    ushort startMinuteOfDay = RandomizeUtility.RandomUShort(parameters, RandomizeScheduleInterval);
                                    ushort endMinuteOfDay = RandomizeUtility.RandomUShort(parameters, RandomizeScheduleInterval);
                                    // Each random pair is ordered with the same swap the parser
                                    // uses.
                                    SortDigits(ref startMinuteOfDay, ref endMinuteOfDay);
                                    ListScheduleIntervals.Add((startMinuteOfDay, endMinuteOfDay));
                                }

                                // Sorted with the parser's comparer, so the list matches what
                                // parsing its own JSON would order.
                                ListScheduleIntervals.Sort(CompareScheduleIntervals);
                                // Written to the field directly because the list is already built.
                                // Going through the setter would re-parse the string and replace
                                // the list.
                                _scheduleIntervals = ConvertListScheduleIntervalsToJsonArray(ListScheduleIntervals);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        ///     Returns true when this item is ready for running. This is based on the <paramref name="utcTimestamp" />
        ///     and whether the members in this instance are not zero.
        /// </summary>
        public bool IsReadyForRunning(DateTime utcTimestamp)
        {
            // Assumed ready until a check fails. The else-if chain stops at the first failing
            // calendar test, so the remaining masks are not evaluated.
            bool isReadyForRunning = true;
            // Both bounds are inclusive: a timestamp equal to _rangeStart or _rangeEnd passes. A
            // null bound skips that side.
            if (_rangeStart != null && utcTimestamp < _rangeStart || _rangeEnd != null && utcTimestamp > _rangeEnd)
            {
                isReadyForRunning = false;
            }
            else if (0L < _minuteOfHourBitFlags && (1L << utcTimestamp.Minute & _minuteOfHourBitFlags) == 0L)
            {
                isReadyForRunning = false;
            }
            else if (0 < _hourOfDayBitFlags && (1 << utcTimestamp.Hour & _hourOfDayBitFlags) == 0)
            {
                isReadyForRunning = false;
            }
            else if (0 < _dayOfWeekBitFlags && (1 << (byte) utcTimestamp.DayOfWeek & _dayOfWeekBitFlags) == 0)
            {
                isReadyForRunning = false;
            }
            else if (0 < _dayOfMonthBitFlags && (1 << utcTimestamp.Day - 1 & _dayOfMonthBitFlags) == 0)
            {
                isReadyForRunning = false;
            }
            else if (0 < _monthOfYearBitFlags && (1 << utcTimestamp.Month - 1 & _monthOfYearBitFlags) == 0)
            {
                isReadyForRunning = false;
            }
            else if (0 < _weekOfMonthBitFlags && (1 << (byte) Math.Floor((utcTimestamp.Day - 1) / 7.0) & _weekOfMonthBitFlags) == 0)
            {
                isReadyForRunning = false;
            }
            else if (0L < _weekOfYearBitFlags)
            {
                // Jan 1 of the timestamp's year is used only for its weekday, which shifts days so
                // that week indexes start on Sunday.
                var date = new DateTime(utcTimestamp.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Example: Jan 1 falls on a Wednesday (3). Jan 4, a Saturday, gives d = 7 and
                // index (7 − 1) / 7 = 0, while Jan 5, a Sunday, gives d = 8 and index 1. At most,
                // Dec 31 of a leap year starting on Saturday gives d = 372, which is index 53.
                int d = utcTimestamp.DayOfYear + (int) date.DayOfWeek;
                if ((1L << (byte) Math.Floor((d - 1) / 7.0) & _weekOfYearBitFlags) == 0L)
                    isReadyForRunning = false;
            }

            // The time-of-day tests run only after every calendar test has passed.
            if (isReadyForRunning)
            {
                if (HasMinuteOfDayRange || HasScheduleIntervals)
                {
                    // Computed once and shared by the window check and the interval check.
                    int minuteOfDay = DateTimeUtility.GetMinuteOfDay(utcTimestamp);
                    if (HasMinuteOfDayRange)
                    {
                        // The window is inclusive at both ends. For start 540 and end 1020,
                        // minutes 540 and 1020 pass and 1021 fails.
                        if (MinuteOfDayStartNonNull > minuteOfDay || MinuteOfDayEndNonNull < minuteOfDay)
                            isReadyForRunning = false;
                    }

                    // When both a window and intervals are set, the minute must pass both of them.
                    if (isReadyForRunning && HasScheduleIntervals)
                    {
                        int count = ListScheduleIntervals.Count;
                        // Starts false, so at least one interval must contain the minute.
                        isReadyForRunning = false;
                        for (int n = 0; n < count; n++)
                        {
                            (ushort StartMinuteOfDay, ushort EndMinuteOfDay) tuple = ListScheduleIntervals[n];
                            ushort startMinuteOfDay = tuple.StartMinuteOfDay;
                            ushort endMinuteOfDay = tuple.EndMinuteOfDay;
                            // Intervals are half-open, start included and end excluded. For (555,
                            // 815), 09:15 passes and 13:35 does not; an end of 1440 lets minute
                            // 1439 pass.
                            if (minuteOfDay >= startMinuteOfDay && minuteOfDay < endMinuteOfDay)
                            {
                                isReadyForRunning = true;
                                break;
                            }
                        }
                    }
                }
            }

            return isReadyForRunning;
        }
    }
}
