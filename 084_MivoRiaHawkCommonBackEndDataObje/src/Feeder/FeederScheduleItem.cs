/*
 * Holds one feeder schedule rule and decides whether a UTC timestamp satisfies it. The rule is
 * made of bit-flag masks over calendar and clock units, an optional date-time range, an optional
 * inclusive minute-of-day window, and optional JSON text of start/end intervals. That text is
 * parsed into ListScheduleIntervals whenever it is assigned through ScheduleIntervals.
 * IsReadyForRunning applies the filters in turn and stops at the first one that fails. The same
 * fields are stored as a short-keyed JSON dictionary or as a versioned binary record, are filled
 * version by version by Randomize for scale testing, and are rendered as an HTML table row for the
 * monitor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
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
    /// The DataMember attributes expose the public properties, while the JSON dictionary and binary
    /// paths below read and write the private fields directly.
    /// </summary>
    [DataContract]
    public class FeederScheduleItem : BaseVersionedData, IComparable<FeederScheduleItem>, IDataValidator, IEquatable<FeederScheduleItem>, IRandomize
    {
        /// <summary>
        /// Versions 5 and above take the BSON path in the binary Write and Read, and versions up to
        /// 4 use the fixed field layout. Randomize generates schedule intervals only from version
        /// 6.
        /// </summary>
        public const byte CurrentVersionValue = 6;
        public const string ClassName = "FeederScheduleItem";

        /// <summary>
        /// Key for the end time inside each interval object; a missing or unreadable value parses
        /// as minute 1440, the end of the day.
        /// </summary>
        public const string JsonKeyScheduleIntervalEnd = "end";
        /// <summary>
        /// Key for the start time inside each interval object; a missing or unreadable value parses
        /// as minute 0.
        /// </summary>
        public const string JsonKeyScheduleIntervalStart = "start";

        /* Randomize Constants ---------------------------------------------------------------- */

        public const string RandomizeVersionKey = "FeederScheduleItem.Version";
        /// <summary>
        /// Each key names the RandomizeParameter that Randomize passes to RandomizeUtility for one
        /// field, next to the static default of the same name below.
        /// </summary>
        public const string RandomizeCountScheduleIntervalsKey = "FeederScheduleItem.CountScheduleIntervals";
        public const string RandomizeDayOfMonthBitFlagsKey = "FeederScheduleItem.DayOfMonthBitFlags";
        public const string RandomizeDayOfWeekBitFlagsKey = "FeederScheduleItem.DayOfWeekBitFlags";
        public const string RandomizeHasMinuteOfDayRangeKey = "FeederScheduleItem.HasMinuteOfDayRange";
        public const string RandomizeHasRangesKey = "FeederScheduleItem.HasRanges";
        public const string RandomizeHourOfDayBitFlagsKey = "FeederScheduleItem.HourOfDayBitFlags";
        public const string RandomizeMinuteOfDayEndKey = "FeederScheduleItem.MinuteOfDayEnd";
        public const string RandomizeMinuteOfDayStartKey = "FeederScheduleItem.MinuteOfDayStart";
        public const string RandomizeMinuteOfHourBitFlagsKey = "FeederScheduleItem.MinuteOfHourBitFlags";
        public const string RandomizeMonthOfYearBitFlagsKey = "FeederScheduleItem.MonthOfYearBitFlags";
        public const string RandomizeRangeEndKey = "FeederScheduleItem.RangeEnd";
        public const string RandomizeRangeStartKey = "FeederScheduleItem.RangeStart";
        public const string RandomizeScheduleIntervalKey = "FeederScheduleItem.ScheduleInterval";
        public const string RandomizeWeekOfMonthBitFlagsKey = "FeederScheduleItem.WeekOfMonthBitFlags";
        public const string RandomizeWeekOfYearBitFlagsKey = "FeederScheduleItem.WeekOfYearBitFlags";

        /// <summary>
        /// Defaults handed to RandomizeUtility alongside the caller's dictionary. For the masks,
        /// the second number sets every bit position that IsReadyForRunning tests for that unit:
        /// 127 is bits 0 to 6 for weekdays, 16777215 is bits 0 to 23 for hours, and 4095 is bits 0
        /// to 11 for months.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeCountScheduleIntervals = new(RandomizeCountScheduleIntervalsKey, 0, 0, 0, 0, 0, 0, 0, 0, 1, 2);
        private static readonly RandomizeParameter RandomizeDayOfMonthBitFlags = new(RandomizeDayOfMonthBitFlagsKey, 0, int.MaxValue);
        private static readonly RandomizeParameter RandomizeDayOfWeekBitFlags = new(RandomizeDayOfWeekBitFlagsKey, 0, 127);
        private static readonly RandomizeParameter RandomizeHasMinuteOfDayRange = new(RandomizeHasMinuteOfDayRangeKey, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeHasRanges = new(RandomizeHasRangesKey, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeHourOfDayBitFlags = new(RandomizeHourOfDayBitFlagsKey, 0, 16777215);
        /// <summary>
        /// The end bounds, 720 to 1439, lie wholly above the start bounds, 0 to 719, given on the
        /// next line.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMinuteOfDayEnd = new(RandomizeMinuteOfDayEndKey, 720, MaxMinuteOfDay - 1);
        private static readonly RandomizeParameter RandomizeMinuteOfDayStart = new(RandomizeMinuteOfDayStartKey, 0, 719);
        private static readonly RandomizeParameter RandomizeMinuteOfHourBitFlags = new(RandomizeMinuteOfHourBitFlagsKey, 0, 1152921504606846975);
        private static readonly RandomizeParameter RandomizeMonthOfYearBitFlags = new(RandomizeMonthOfYearBitFlagsKey, 0, 4095);
        private static readonly RandomizeParameter RandomizeRangeEnd = new(RandomizeRangeEndKey, 0, 100);
        private static readonly RandomizeParameter RandomizeRangeStart = new(RandomizeRangeStartKey, 100, 200);
        /// <summary>
        /// Interval endpoints may reach 1440, one past the last minute of the day, which fits the
        /// exclusive interval end used in IsReadyForRunning.
        /// </summary>
        private static readonly RandomizeParameter RandomizeScheduleInterval = new(RandomizeScheduleIntervalKey, 0, MaxMinuteOfDay);
        private static readonly RandomizeParameter RandomizeWeekOfMonthBitFlags = new(RandomizeWeekOfMonthBitFlagsKey, 0, 31);
        private static readonly RandomizeParameter RandomizeWeekOfYearBitFlags = new(RandomizeWeekOfYearBitFlagsKey, 0L, 9007199254740991L);
        /// <summary>
        /// Accepts a one- or two-digit hour and a two-digit minute, such as "8:05" or "08:05".
        /// Group 1 captures the hour and group 2 the minute.
        /// </summary>
        private static readonly Regex RegexScheduleIntervalTimeFormat = new Regex("^(\\d{1,2}):(\\d{2})$", RegexOptions.Compiled);

        /// <summary>
        /// Short keys for the JSON dictionary form. Write and Read must use the same key for each
        /// field; after a key change, dictionaries stored under the old key would no longer be read
        /// back.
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
        /// Number of minutes in a day. 1440 marks an open interval end, and 1439, the last minute a
        /// day holds, is the default end of the minute-of-day window.
        /// </summary>
        private const ushort MaxMinuteOfDay = 1440;

        /// <summary>
        /// Masks tested in IsReadyForRunning, where bit n stands for one unit value: month is bit
        /// Month-1, week of month is (Day-1)/7, day of month is Day-1, weekday is DayOfWeek, hour
        /// is Hour, and minute is Minute. A mask of zero leaves that unit unrestricted.
        /// </summary>
        private short _monthOfYearBitFlags;
        private long _weekOfYearBitFlags;
        private byte _weekOfMonthBitFlags;
        private int _dayOfMonthBitFlags;
        private byte _dayOfWeekBitFlags;
        private int _hourOfDayBitFlags;
        private long _minuteOfHourBitFlags;
        /// <summary>
        /// Optional bounds compared directly with the timestamp in IsReadyForRunning; either side
        /// may be null to leave that side open.
        /// </summary>
        private DateTime? _rangeStart;
        private DateTime? _rangeEnd;
        /// <summary>
        /// Optional inclusive minute-of-day window. A null side falls back to 0 or 1439 through the
        /// NonNull properties, and the window takes effect when either side is set.
        /// </summary>
        private short? _minuteOfDayStart;
        private short? _minuteOfDayEnd;
        /// <summary>
        /// Raw JSON text of the interval array; ListScheduleIntervals holds its parsed, sorted
        /// form.
        /// </summary>
        private string _scheduleIntervals;

        [DataMember]
        public int DayOfMonthBitFlags { get { return _dayOfMonthBitFlags; } set { _dayOfMonthBitFlags = value; } }

        [DataMember]
        public byte DayOfWeekBitFlags { get { return _dayOfWeekBitFlags; } set { _dayOfWeekBitFlags = value; } }

        /// <summary>
        /// True as soon as one side is set, so a start of 600 on its own restricts the time to
        /// minutes 600 through 1439.
        /// </summary>
        public bool HasMinuteOfDayRange
        { get { return _minuteOfDayStart != null || _minuteOfDayEnd != null; } }

        /// <summary>
        /// Reads the parsed list rather than the text, so text that parses to no usable interval
        /// counts as having no intervals.
        /// </summary>
        public bool HasScheduleIntervals
        { get { return 0 < (ListScheduleIntervals?.Count ?? 0); } }

        [DataMember]
        public int HourOfDayBitFlags { get { return _hourOfDayBitFlags; } set { _hourOfDayBitFlags = value; } }

        /// <summary>
        /// via custom setter from ScheduleIntervals
        /// </summary>
        public List<ValueTuple<ushort, ushort>> ListScheduleIntervals { get; set; }

        [DataMember]
        public short? MinuteOfDayEnd { get { return _minuteOfDayEnd; } set { _minuteOfDayEnd = value; } }

        /// <summary>
        /// A null end lets the window run through minute 1439.
        /// </summary>
        public short MinuteOfDayEndNonNull
        { get { return _minuteOfDayEnd ?? (MaxMinuteOfDay - 1); } }

        [DataMember]
        public short? MinuteOfDayStart { get { return _minuteOfDayStart; } set { _minuteOfDayStart = value; } }

        /// <summary>
        /// A null start lets the window begin at minute 0.
        /// </summary>
        public short MinuteOfDayStartNonNull
        { get { return _minuteOfDayStart ?? 0; } }

        [DataMember]
        public long MinuteOfHourBitFlags { get { return _minuteOfHourBitFlags; } set { _minuteOfHourBitFlags = value; } }

        [DataMember]
        public short MonthOfYearBitFlags { get { return _monthOfYearBitFlags; } set { _monthOfYearBitFlags = value; } }

        [DataMember]
        public DateTime? RangeEnd { get { return _rangeEnd; } set { _rangeEnd = value; } }

        [DataMember]
        public DateTime? RangeStart { get { return _rangeStart; } set { _rangeStart = value; } }

        [DataMember]
        public string ScheduleIntervals
        {
            get { return _scheduleIntervals; }
            // Assigning the text also reparses it into ListScheduleIntervals. The two only stay in
            // step through this setter: assigning ListScheduleIntervals directly leaves this text
            // unchanged, which is why Randomize writes both itself.
            set { ConfigParameter.SetMember(ref _scheduleIntervals, value, 65535, RandomizeScheduleIntervalKey); ListScheduleIntervals = ConvertJsonArrayToListScheduleIntervals(_scheduleIntervals); }
        }

        [DataMember]
        public byte WeekOfMonthBitFlags { get { return _weekOfMonthBitFlags; } set { _weekOfMonthBitFlags = value; } }

        [DataMember]
        public long WeekOfYearBitFlags { get { return _weekOfYearBitFlags; } set { _weekOfYearBitFlags = value; } }

        public override byte CurrentVersion
        { get { return CurrentVersionValue; } }

        public override int DictionaryCapacity
        { get { return 19; } }

        /* ------------------------------ BaseVersionedData overrides ---------------------------- */

        public FeederScheduleItem()
        {
        }

        /// <summary>
        /// Builds an item from a ScheduleItem record; the range and minute-of-day fields keep their
        /// nullability.
        /// </summary>
        public FeederScheduleItem(ScheduleItem data)
        {
            // Null masks from the record become 0, which IsReadyForRunning treats as no
            // restriction.
            _dayOfMonthBitFlags = data.DayOfMonthBitFlags ?? 0;
            _dayOfWeekBitFlags = data.DayOfWeekBitFlags ?? 0;
            _hourOfDayBitFlags = data.HourOfDayBitFlags ?? 0;
            _monthOfYearBitFlags = data.MonthOfYearBitFlags ?? 0;
            _weekOfMonthBitFlags = data.WeekOfMonthBitFlags ?? 0;
            _weekOfYearBitFlags = data.WeekOfYearBitFlags ?? 0;
            _minuteOfHourBitFlags = data.MinuteOfHourBitFlags ?? 0;
            _rangeStart = data.RangeStart;
            _rangeEnd = data.RangeEnd;
            _minuteOfDayStart = data.MinuteOfDayStart;
            _minuteOfDayEnd = data.MinuteOfDayEnd;
            // Assigned through the property so the interval list is parsed as well.
            ScheduleIntervals = data.ScheduleIntervals;
        }

        /* -------------------------------------- Public Methods --------------------------------------- */

        //--------------------------------------------------------------------------------
        //
        // Name: CompareScheduleIntervals
        // Description: helper comparison method for list sorts
        /// <returns>
        /// int result (minus if less, zero is equal, plus if more)
        /// </returns>
        //--------------------------------------------------------------------------------
        private static int CompareScheduleIntervals(ValueTuple<ushort, ushort> a, ValueTuple<ushort, ushort> b)
        {
            // Orders intervals by start minute, then by end minute; for example, (480, 600) comes
            // before (480, 660), which comes before (540, 600).
            var comparison = a.Item1.CompareTo(b.Item1);
            if (comparison == 0) comparison = a.Item2.CompareTo(b.Item2);
            return comparison;
        }

        //--------------------------------------------------------------------------------
        //
        // Name: ConvertListScheduleIntervalsToJsonArray
        // Description: builds ScheduleIntervals JSON value from ListScheduleIntervals (which must be set)
        /// <param name="listScheduleIntervals">list of schedule interval values</param>
        /// <returns>
        /// string ScheduleIntervals JSON string value
        /// </returns>
        //--------------------------------------------------------------------------------
        public static string ConvertListScheduleIntervalsToJsonArray(List<ValueTuple<ushort, ushort>> listScheduleIntervals)
        {
            // A null or empty list gives null rather than an empty array, so assigning the result
            // clears ScheduleIntervals.
            var countScheduleIntervals = listScheduleIntervals?.Count ?? 0;
            if (countScheduleIntervals == 0) return null;
            var listJsonObjectContainer = new List<JsonObject>(countScheduleIntervals);
            for (var i = 0; i < countScheduleIntervals; i++)
            {
                var scheduleInterval = listScheduleIntervals[i];
                // Each interval becomes an object with "start" and "end" strings. For example,
                // (495, 585) gives "08:15" and "09:45", and an end of 1440 is written as "24:00",
                // which the regex reads back as 1440.
                var dictionaryJsonObjectContainer = new Dictionary<string, JsonObject>
                {
                    { JsonKeyScheduleIntervalStart, new JsonObject(ConvertMinutesOfDayToHourMinuteString(scheduleInterval.Item1)) },
                    { JsonKeyScheduleIntervalEnd, new JsonObject(ConvertMinutesOfDayToHourMinuteString(scheduleInterval.Item2)) }
                };
                listJsonObjectContainer.Add(new JsonObject(dictionaryJsonObjectContainer));
            }
            var jsonObjectContainer = new JsonObject(listJsonObjectContainer);
            // The text parses back to the same list, provided the list is sorted and no pair is
            // (0, 1440), since the parser drops a pair that covers the whole day.
            return jsonObjectContainer.ToString();
        }

        //--------------------------------------------------------------------------------
        //
        // Name: ConvertJsonArrayToListScheduleIntervals
        // Description: builds ListScheduleIntervals from "scheduleIntervals" data (and overrides any existing value)
        /// <param name="scheduleIntervals">s"scheduleIntervals" parameter string (from archive)</param>
        /// <returns>
        /// List<ValueTuple<ushort, ushort>> result value
        /// </returns>
        //--------------------------------------------------------------------------------
        public static List<ValueTuple<ushort, ushort>> ConvertJsonArrayToListScheduleIntervals(string scheduleIntervals)
        {
            // Returns a sorted list of (start, end) minute pairs. It returns null when the text is
            // empty, cannot be parsed, is not an array, or yields no usable interval.
            if (string.IsNullOrEmpty(scheduleIntervals)) return null;
            IList<JsonObject> arrayRootObject = null;
            var countRootObject = 0;
            // Parse errors are swallowed. countRootObject then stays 0 and the method returns
            // null, so bad text behaves like no intervals at all.
            try
            {
                var jsonSerializer = new JsonObject();
                jsonSerializer.Parse(scheduleIntervals, JsonObject.StringType.Json);
                if (jsonSerializer.IsArray)
                {

                    arrayRootObject = jsonSerializer.ArrayObject;
                    countRootObject = arrayRootObject?.Count ?? 0;
                    // An empty array leaves the count at 0, which leads to the null return below.
                    if (countRootObject == 0) arrayRootObject = null;
                }
            }
            catch (Exception)
            {
                // ignored
            }
            if (countRootObject == 0) return null;
            var listScheduleIntervals = new List<(ushort, ushort)>(countRootObject);
            for (var i = 0; i < countRootObject; i++)
            {
                //(Format - array of "start" and "end" values, e.g., [{"start":"08:15","end":"09:45"}])
                var dictionaryScheduleIntervals = arrayRootObject[i];
                // Array elements that are not objects are skipped.
                if (dictionaryScheduleIntervals.IsDictionary)
                {
                    var dictionaryObject = dictionaryScheduleIntervals.DictionaryObject;
                    // The defaults cover the whole day, so a missing or unreadable start stays 0
                    // and a missing or unreadable end stays 1440.
                    ushort startMinute = 0;
                    ushort endMinute = MaxMinuteOfDay;
                    if (dictionaryObject.TryGetValue(JsonKeyScheduleIntervalStart, out var scheduleIntervalStartObject))
                    {
                        if (scheduleIntervalStartObject.IsString)
                        {
                            var matchStart = RegexScheduleIntervalTimeFormat.Match(scheduleIntervalStartObject.StringObject);
                            // The string must match the regex, and both parts must fit a byte. For
                            // example, "08:15" gives 8 and 15, and 8 * 60 + 15 = 495.
                            if (matchStart.Success && byte.TryParse(matchStart.Groups[1].ToString(), out var hourStart) && byte.TryParse(matchStart.Groups[2].ToString(), out var minuteStart))
                            { startMinute = ConvertHourMinutePartsToMinutesOfDay(hourStart, minuteStart); }
                        }
                    }
                    if (dictionaryObject.TryGetValue(JsonKeyScheduleIntervalEnd, out var scheduleIntervalEndObject))
                    {
                        if (scheduleIntervalEndObject.IsString)
                        {
                            var matchEnd = RegexScheduleIntervalTimeFormat.Match(scheduleIntervalEndObject.StringObject);
                            if (matchEnd.Success && byte.TryParse(matchEnd.Groups[1].ToString(), out var hourEnd) && byte.TryParse(matchEnd.Groups[2].ToString(), out var minuteEnd))
                            { endMinute = ConvertHourMinutePartsToMinutesOfDay(hourEnd, minuteEnd); }
                        }
                    }
                    // Reversed pairs are swapped, so a start of "10:00" with an end of "09:00"
                    // becomes (540, 600).
                    SortDigits(ref startMinute, ref endMinute);
                    // A pair equal to the whole day, (0, 1440), is dropped, so an object with
                    // neither value readable adds nothing. Duplicate pairs are kept.
                    if (0 < startMinute || endMinute < MaxMinuteOfDay)
                    { listScheduleIntervals.Add((startMinute, endMinute)); }
                }
            }
            // An empty result is returned as null, so HasScheduleIntervals stays false for it.
            if (1 < listScheduleIntervals.Count) listScheduleIntervals.Sort(CompareScheduleIntervals);
            else if (listScheduleIntervals.Count == 0) listScheduleIntervals = null;
            return listScheduleIntervals;
        }

        //--------------------------------------------------------------------------------
        //
        // Name: ConvertHourMinutePartsToMinutesOfDay
        // Description: helper conversion method
        /// <param name="hour">hour part</param>
        /// <param name="minute">minute part</param>
        /// <returns>
        /// ushort result value
        /// </returns>
        //--------------------------------------------------------------------------------
        private static ushort ConvertHourMinutePartsToMinutesOfDay(byte hour, byte minute)
        {
            // For example, hour 9 and minute 45 give 9 * 60 + 45 = 585.
            var minutesOfDay = (ushort)((hour * 60) + minute);
            return minutesOfDay;
        }

        //--------------------------------------------------------------------------------
        //
        // Name: ConvertMinutesOfDayToHourMinuteString
        // Description: helper conversion method
        /// <param name="minutesOfDay">minutes of day value (0..1439)</param>
        /// <returns>
        /// string HH:MM represantation
        /// </returns>
        //--------------------------------------------------------------------------------
        private static string ConvertMinutesOfDayToHourMinuteString(int minutesOfDay)
        {
            // For example, 495 gives 15 minutes and (495 - 15) / 60 = 8 hours, formatted as
            // "08:15".
            var minuteValue = minutesOfDay % 60;
            var hourValue = (minutesOfDay - minuteValue) / 60;
            var result = $"{hourValue:d2}:{minuteValue:d2}";
            return result;
        }

        //--------------------------------------------------------------------------------
        //
        // Name: GetVersionParameters
        // Description: gets the parameters for the version given
        /// <param name="version">target version of parameters</param>
        /// <param name="parameters">all parameters (processed in order)</param>
        /// <returns>
        /// IDictionary<string,RandomizeParameter> subset of parameters, or all parameters if none specified
        /// </returns>
        //--------------------------------------------------------------------------------
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        { return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey); }

        //--------------------------------------------------------------------------------
        //
        // Name: SortDigits
        // Description: helper digits sort method
        /// <param name="a">reference value a</param>
        /// <param name="b">reference value b</param>
        /// <returns>
        /// void (ref(s) by reference)
        /// </returns>
        //--------------------------------------------------------------------------------
        private static void SortDigits(ref ushort a, ref ushort b)
        {
            // Equal or already ordered values are left as they are; otherwise the two are swapped
            // so that a <= b.
            if (a <= b) return;
            var hold = a; a = b; b = hold;
        }

        public bool IsDataValid()
        {
            // Every item is reported as valid; no field is checked here.
            return true;
        }

        /// <summary>
        /// Writes each field under its short key through JsonSerializationBuilder. The masks and
        /// the interval text pass their type's default as a third argument, while the nullable
        /// fields do not.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var serializer = new JsonSerializationBuilder(writer);
            serializer
                .AddEntry(JsonKeyDayOfMonthBitFlags, _dayOfMonthBitFlags, default(int))
                .AddEntry(JsonKeyDayOfWeekBitFlags, _dayOfWeekBitFlags, default(byte))
                .AddEntry(JsonKeyHourOfDayBitFlags, _hourOfDayBitFlags, default(int))
                .AddEntry(JsonKeyMinuteOfDayEnd, _minuteOfDayEnd)
                .AddEntry(JsonKeyMinuteOfDayStart, _minuteOfDayStart)
                .AddEntry(JsonKeyMinuteOfHourBitFlags, _minuteOfHourBitFlags, default(long))
                .AddEntry(JsonKeyMonthOfYearBitFlags, _monthOfYearBitFlags, default(short))
                .AddEntry(JsonKeyRangeEnd, _rangeEnd)
                .AddEntry(JsonKeyRangeStart, _rangeStart)
                .AddEntry(JsonKeyScheduleIntervals, _scheduleIntervals, default(string))
                .AddEntry(JsonKeyWeekOfMonthBitFlags, _weekOfMonthBitFlags, default(byte))
                .AddEntry(JsonKeyWeekOfYearBitFlags, _weekOfYearBitFlags, default(long));
        }

        /// <summary>
        /// Reads the keys written by Write(IDictionary). The interval text goes through the
        /// ScheduleIntervals property so that ListScheduleIntervals is rebuilt from it.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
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
            ScheduleIntervals = deserializer.GetString(JsonKeyScheduleIntervals);
            _weekOfMonthBitFlags = deserializer.GetByte(JsonKeyWeekOfMonthBitFlags);
            _weekOfYearBitFlags = deserializer.GetLong(JsonKeyWeekOfYearBitFlags);
        }

        //--------------------------------------------------------------------------------
        //
        // Name: ExportToBinary (2 of 2)
        // Purpose: Writes this object to a binary stream
        /// <param name="writer">BinaryWriter to the stream</param>
        //--------------------------------------------------------------------------------
        public override void Write(BinaryWriter writer)
        {
            // Base data is written first; Read mirrors this by calling base.Read before it tests
            // Version.
            base.Write(writer);
            var version = Version;
            if (4 < version)
            {
                // Versions 5 and above hand the whole object to JsonObject.WriteBson, which Read
                // pairs with JsonObject.ReadBson.
                JsonObject.WriteBson(this, writer, true, 4);
            }
            else
            {
                // Versions up to 4 write these fields in a fixed order and with fixed types
                // (short, long, byte, int, byte, int). Read must consume them in exactly the same
                // order.
                writer.Write(_monthOfYearBitFlags);
                writer.Write(_weekOfYearBitFlags);
                writer.Write(_weekOfMonthBitFlags);
                writer.Write(_dayOfMonthBitFlags);
                writer.Write(_dayOfWeekBitFlags);
                writer.Write(_hourOfDayBitFlags);
                // Each later version appends fields: version 2 adds the minute-of-hour mask, 3 the
                // date range, and 4 the minute-of-day window. Schedule intervals have no place in
                // this layout.
                if (1 < version)
                {
                    writer.Write(_minuteOfHourBitFlags);
                    if (2 < version)
                    {
                        writer.WriteNullable(_rangeStart);
                        writer.WriteNullable(_rangeEnd);
                        if (3 < version)
                        {
                            writer.WriteNullable(_minuteOfDayStart);
                            writer.WriteNullable(_minuteOfDayEnd);
                        }
                    }
                }
                // Closes the record; Read checks for this mark with ReadEndOfRecord.
                writer.WriteEndOfRecord();
            }
        }

        //--------------------------------------------------------------------------------
        //
        // Name: ImportFromBinary (2 of 2)
        // Purpose: Reads this object from a binary stream
        /// <param name="reader">BinaryReader to the stream</param>
        //--------------------------------------------------------------------------------
        public override void Read(BinaryReader reader)
        {
            // Version is tested after base.Read, in the same order as in Write(BinaryWriter).
            base.Read(reader);
            var version = Version;
            if (4 < version)
            {
                JsonObject.ReadBson(this, reader, true);
            }
            else
            {
                _monthOfYearBitFlags = reader.ReadInt16();
                _weekOfYearBitFlags = reader.ReadInt64();
                _weekOfMonthBitFlags = reader.ReadByte();
                _dayOfMonthBitFlags = reader.ReadInt32();
                _dayOfWeekBitFlags = reader.ReadByte();
                _hourOfDayBitFlags = reader.ReadInt32();
                // Fields newer than the stored version are reset first. A version 1 record
                // therefore leaves minute-of-hour, range, window and intervals empty instead of
                // keeping values this instance already held.
                _minuteOfDayStart = default;
                _minuteOfDayEnd = default;
                _minuteOfHourBitFlags = 0;
                _rangeStart = default;
                _rangeEnd = default;
                // Cleared through the property so that ListScheduleIntervals is refreshed too.
                ScheduleIntervals = default;
                if (1 < version)
                {
                    // Conditional reads match Write: version 2 reads the minute-of-hour mask,
                    // version 3 the range, and version 4 the window.
                    _minuteOfHourBitFlags = reader.ReadInt64();
                    if (2 < version)
                    {
                        reader.ReadNullable(out _rangeStart);
                        reader.ReadNullable(out _rangeEnd);
                        if (3 < version)
                        {
                            reader.ReadNullable(out _minuteOfDayStart);
                            reader.ReadNullable(out _minuteOfDayEnd);
                        }
                    }
                }
                reader.ReadEndOfRecord();
            }
        }

        //--------------------------------------------------------------------------------
        //
        // Name: GetMonitorHeader
        // Description: returns the table header of the class to be used a monitor output
        // Returns:	    string - html for monitor
        //--------------------------------------------------------------------------------
        public override string GetMonitorHeader(MonitorFormat format)
        {
            // Header cells must stay in the same order and count, eleven, as the cells produced by
            // GetMonitorContent.
            var html = new HtmlWriter();
            html.Table()
                .Tr()
                .Th("Month-of-Year<br/>Bit-Flags")
                .Th("Week-of-Year<br/>Bit-Flags")
                .Th("Week-of-Month<br/>Bit-Flags")
                .Th("Day-of-Month<br/>Bit-Flags")
                .Th("Day-of-Week<br/>Bit-Flags")
                .Th("Hour-of-Day<br/>Bit-Flags")
                .Th("Minute-of-Hour<br/>Bit-Flags")
                .Th("Range-Start")
                .Th("Range-End")
                .Th("Minute-of-Day<br/>Range")
                .Th("Schedule-Intervals");
            return html.TrEnd().ToString();
        }

        //--------------------------------------------------------------------------------
        //
        // Name: GetMonitorContent
        // Description: returns a table row of the class to be used a monitor output
        // Returns:	    string - html for monitor
        //--------------------------------------------------------------------------------
        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();
            // Non-zero masks are shown in lowercase hex, so a weekday mask of 65 shows as 0x41.
            // Empty values get a non-breaking space so the cell still renders.
            html.Tr()
                .Td(_monthOfYearBitFlags != 0 ? string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _monthOfYearBitFlags) : "&nbsp;")
                .Td(_weekOfYearBitFlags != 0 ? string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _weekOfYearBitFlags) : "&nbsp;")
                .Td(_weekOfMonthBitFlags != 0 ? string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _weekOfMonthBitFlags) : "&nbsp;")
                .Td(_dayOfMonthBitFlags != 0 ? string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _dayOfMonthBitFlags) : "&nbsp;")
                .Td(_dayOfWeekBitFlags != 0 ? string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _dayOfWeekBitFlags) : "&nbsp;")
                .Td(_hourOfDayBitFlags != 0 ? string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _hourOfDayBitFlags) : "&nbsp;")
                .Td(_minuteOfHourBitFlags != 0 ? string.Format(CultureInfo.InvariantCulture, "0x{0:x}", _minuteOfHourBitFlags) : "&nbsp;")
                .Td(_rangeStart.HasValue ? DateTimeUtility.GetString(_rangeStart.Value, DateTimeUtility.Format.MonitorDateTime) : "&nbsp;")
                .Td(_rangeEnd.HasValue ? DateTimeUtility.GetString(_rangeEnd.Value, DateTimeUtility.Format.MonitorDateTime) : "&nbsp;")
                .Td(HasMinuteOfDayRange ? HtmlUtility.Nobr(string.Format(CultureInfo.InvariantCulture, "{0} to {1}", MinuteOfDayStartNonNull, MinuteOfDayEndNonNull)) : "&nbsp;")
                .Td();
            // The last cell holds a nested table with the raw JSON and, when parsing produced
            // intervals, one row per interval. Those rows show minutes of day rather than HH:MM.
            if (!string.IsNullOrEmpty(_scheduleIntervals))
            {
                html.Table().TableKeyValueHeader()
                    .TableKeyValueRecord("JSON", _scheduleIntervals);
                var countIntervals = ListScheduleIntervals?.Count ?? 0;
                if (0 < countIntervals)
                {
                    html.Tr().Td($"Intervals ({countIntervals})").Td()
                        .Table().Tr()
                        .Th("Start-Minute")
                        .Th("End-Minute")
                        .TrEnd();
                    for (var i = 0; i < countIntervals; i++)
                    {
                        var scheduleInterval = ListScheduleIntervals[i];
                        html.Tr()
                            .Td(scheduleInterval.Item1)
                            .Td(scheduleInterval.Item2)
                            .TrEnd();
                    }
                    // Closes the inner interval table and its row before the outer key-value table
                    // is closed below.
                    html.TableEnd().TdEnd().TrEnd();
                }
                html.TableEnd();
            }
            else
            {
                html.Space();
            }
            // Closes the last cell, opened by the trailing Td() of the row above, and then the
            // row.
            html.TdEnd().TrEnd();
            return html.ToString();
        }

        /// <summary>
        /// Orders items by the month, day-of-month, weekday and hour masks, then by week-of-month,
        /// week-of-year and minute-of-hour, then by range and window, then by interval text. Base
        /// class state plays no part in this ordering.
        /// </summary>
        public int CompareTo(FeederScheduleItem other)
        {
            var result = _monthOfYearBitFlags.CompareTo(other._monthOfYearBitFlags);
            if (result == 0)
            {
                result = _dayOfMonthBitFlags.CompareTo(other._dayOfMonthBitFlags);
                if (result == 0)
                {
                    result = _dayOfWeekBitFlags.CompareTo(other._dayOfWeekBitFlags);
                    if (result == 0)
                    {
                        result = _hourOfDayBitFlags.CompareTo(other._hourOfDayBitFlags);
                        if (result == 0)
                        {
                            result = _weekOfMonthBitFlags.CompareTo(other._weekOfMonthBitFlags);
                            if (result == 0)
                            {
                                result = _weekOfYearBitFlags.CompareTo(other._weekOfYearBitFlags);
                                if (result == 0)
                                {
                                    result = _minuteOfHourBitFlags.CompareTo(other._minuteOfHourBitFlags);
                                    if (result == 0)
                                    {
                                        // Null values compare as their defaults, so a null range
                                        // start sorts the same as DateTime.MinValue and null
                                        // window bounds sort the same as 0.
                                        result = _rangeStart.GetValueOrDefault().CompareTo(other._rangeStart.GetValueOrDefault());
                                        if (result == 0)
                                        {
                                            result = _rangeEnd.GetValueOrDefault().CompareTo(other._rangeEnd.GetValueOrDefault());
                                            if (result == 0)
                                            {
                                                result = _minuteOfDayStart.GetValueOrDefault().CompareTo(other._minuteOfDayStart.GetValueOrDefault());
                                                if (result == 0)
                                                {
                                                    result = _minuteOfDayEnd.GetValueOrDefault().CompareTo(other._minuteOfDayEnd.GetValueOrDefault());
                                                    if (result == 0)
                                                    {
                                                        // string.Compare without options uses the current
                                                        // culture, and a null string sorts before any other.
                                                        result = string.Compare(_scheduleIntervals, other._scheduleIntervals);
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
            return result;
        }

        public bool Equals(FeederScheduleItem other)
        {
            // Equality also requires base.Equals, which CompareTo does not check, so two items can
            // compare as 0 yet not be equal. Interval text is compared exactly, so the same
            // intervals written with different spacing are unequal.
            var result = base.Equals(other)
                && _monthOfYearBitFlags.Equals(other._monthOfYearBitFlags)
                && _weekOfYearBitFlags.Equals(other._weekOfYearBitFlags)
                && _weekOfMonthBitFlags.Equals(other._weekOfMonthBitFlags)
                && _dayOfMonthBitFlags.Equals(other._dayOfMonthBitFlags)
                && _dayOfWeekBitFlags.Equals(other._dayOfWeekBitFlags)
                && _hourOfDayBitFlags.Equals(other._hourOfDayBitFlags)
                && _minuteOfHourBitFlags.Equals(other._minuteOfHourBitFlags)
                && ObjectUtility.Equals(_rangeStart, other._rangeStart)
                && ObjectUtility.Equals(_rangeEnd, other._rangeEnd)
                && ObjectUtility.Equals(_minuteOfDayStart, other._minuteOfDayStart)
                && ObjectUtility.Equals(_minuteOfDayEnd, other._minuteOfDayEnd)
                && string.Equals(_scheduleIntervals, other._scheduleIntervals);
            return result;
        }

        //--------------------------------------------------------------------------------
        //
        // Name: Randomize (2 of 2)
        // Description: Replaces member values, setting to random values
        // Notes: Used for scale testing; searchable
        /// <param name="parameters">parameters for the version number to use for versioning of the data (ignored if less than class's minimum)</param>
        //--------------------------------------------------------------------------------
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn first because it decides which fields get values.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;
            _monthOfYearBitFlags = RandomizeUtility.RandomShort(parameters, RandomizeMonthOfYearBitFlags);
            _weekOfYearBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeWeekOfYearBitFlags);
            _weekOfMonthBitFlags = RandomizeUtility.RandomByte(parameters, RandomizeWeekOfMonthBitFlags);
            _dayOfMonthBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeDayOfMonthBitFlags);
            _dayOfWeekBitFlags = RandomizeUtility.RandomByte(parameters, RandomizeDayOfWeekBitFlags);
            _hourOfDayBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeHourOfDayBitFlags);
            // Newer fields are reset so that those beyond the chosen version stay empty, matching
            // what Read(BinaryReader) yields for that version.
            _minuteOfHourBitFlags = 0;
            _rangeStart = default;
            _rangeEnd = default;
            _minuteOfDayStart = default;
            _minuteOfDayEnd = default;
            ScheduleIntervals = default;
            if (1 < version)
            {
                _minuteOfHourBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeMinuteOfHourBitFlags);
                if (2 < version)
                {
                    // Both range ends are set only when the HasRanges draw is true; otherwise both
                    // stay null.
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasRanges))
                    {
                        _rangeStart = RandomizeUtility.RandomDateTime(parameters, RandomizeRangeStart);
                        _rangeEnd = RandomizeUtility.RandomDateTime(parameters, RandomizeRangeEnd);
                    }
                    if (3 < version)
                    {
                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasMinuteOfDayRange))
                        {
                            var minuteOfDayStart = RandomizeUtility.RandomShort(parameters, RandomizeMinuteOfDayStart);
                            var minuteOfDayEnd = RandomizeUtility.RandomShort(parameters, RandomizeMinuteOfDayEnd);
                            // Both ends go through MathUtility.VerifyRange by reference before
                            // they are stored.
                            MathUtility.VerifyRange(ref minuteOfDayStart, ref minuteOfDayEnd);
                            _minuteOfDayStart = minuteOfDayStart;
                            _minuteOfDayEnd = minuteOfDayEnd;
                        }
                        // Intervals are generated only from version 6, so version 5 items carry
                        // none.
                        if (5 < version)
                        {
                            var countScheduleIntervals = RandomizeUtility.RandomByte(parameters, RandomizeCountScheduleIntervals);
                            if (0 < countScheduleIntervals)
                            {
                                ListScheduleIntervals = new List<(ushort, ushort)>(countScheduleIntervals);
                                for (var i = 0; i < countScheduleIntervals; i++)
                                {
                                    var startMinute = RandomizeUtility.RandomUShort(parameters, RandomizeScheduleInterval);
                                    var endMinute = RandomizeUtility.RandomUShort(parameters, RandomizeScheduleInterval);
                                    // Each pair is put in order and may end at 1440. A full-day
                                    // (0, 1440) pair is kept here, although parsing the JSON back
                                    // would drop it.
                                    SortDigits(ref startMinute, ref endMinute);
                                    ListScheduleIntervals.Add((startMinute, endMinute));
                                }
                                ListScheduleIntervals.Sort(CompareScheduleIntervals);
                                // Writes the field rather than the property, so the list built
                                // here is kept as it is instead of being reparsed from the text.
                                _scheduleIntervals = ConvertListScheduleIntervalsToJsonArray(ListScheduleIntervals);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether the UTC timestamp passes every configured filter. The calendar filters
        /// form an else-if chain, so the first failure decides and the later filters are skipped.
        /// </summary>
        public bool IsReadyForRunning(DateTime utcTimestamp)
        {
            var result = true;
            //1. date-time range
            //2. minutes of hour
            //3. hour of day
            //4. day of week
            //5. day of month
            //6. month of year
            //7. week of month
            //8. week of year
            //9. minutes of day
            //10. schedule intervals
            
            if ((_rangeStart != null && utcTimestamp < _rangeStart.Value) || (_rangeEnd != null && utcTimestamp > _rangeEnd.Value))
            {
                // Range bounds are inclusive, so a timestamp equal to RangeStart or RangeEnd
                // passes.
                result = false;
            }
            else if ((0 < _minuteOfHourBitFlags) && (((long)1 << utcTimestamp.Minute) & _minuteOfHourBitFlags) == 0)
            {
                // Each mask test runs only when its mask is above zero. For example, minute 30
                // needs bit 30 (0x40000000) set.
                result = false;
            }
            else if ((0 < _hourOfDayBitFlags) && (((int)1 << utcTimestamp.Hour) & _hourOfDayBitFlags) == 0)
            {
                // Hours 0 to 23 map to bits 0 to 23.
                result = false;
            }
            else if ((0 < _dayOfWeekBitFlags) && (((byte)1 << (byte)utcTimestamp.DayOfWeek) & _dayOfWeekBitFlags) == 0)
            {
                // DayOfWeek numbers Sunday as 0, so a mask of 65 (bits 0 and 6) allows Sunday and
                // Saturday.
                result = false;
            }
            else if ((0 < _dayOfMonthBitFlags) && (((int)1 << utcTimestamp.Day - 1) & _dayOfMonthBitFlags) == 0)
            {
                // The 1st of the month is bit 0 and the 31st is bit 30.
                result = false;
            }
            else if ((0 < _monthOfYearBitFlags) && (((short)1 << utcTimestamp.Month - 1) & _monthOfYearBitFlags) == 0)
            {
                // January is bit 0 and December is bit 11.
                result = false;
            }
            else if ((0 < _weekOfMonthBitFlags) && (((byte)1 << (byte)Math.Floor(((double)utcTimestamp.Day - 1) / 7)) & _weekOfMonthBitFlags) == 0)
            {
                // The week of the month is (Day - 1) / 7 rounded down. For example, day 15 gives 2
                // and needs bit 2 (value 4), and days 29 to 31 give 4.
                result = false;
            }
            else if (0 < _weekOfYearBitFlags)
            { // the hard one
                // Weeks are counted from the Sunday on or before January 1 by shifting the day of
                // the year by January 1's weekday. With January 1 on a Wednesday (3), January 10
                // gives (10 + 3 - 1) / 7 = 1, so bit 1 must be set.
                var januaryFirst = new DateTime(utcTimestamp.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                var dayOfYearWithOffset = utcTimestamp.DayOfYear + (int)januaryFirst.DayOfWeek;
                var weekOfYearForTimestamp = (byte)Math.Floor((dayOfYearWithOffset - 1) / (double)7);
                var weekOfYearBit = (long)1 << weekOfYearForTimestamp;
                if ((weekOfYearBit & _weekOfYearBitFlags) == 0) result = false;
            }
            // The minute-of-day checks run only when every earlier filter passed; the minute comes
            // from DateTimeUtility.GetMinuteOfDay.
            if (result && (HasMinuteOfDayRange || HasScheduleIntervals))
            {
                var minuteOfDay = DateTimeUtility.GetMinuteOfDay(utcTimestamp);
                if (HasMinuteOfDayRange)
                {
                    // The window is inclusive at both ends, so start 600 and end 660 accept
                    // minutes 600 through 660.
                    if ((MinuteOfDayStartNonNull > minuteOfDay) || (MinuteOfDayEndNonNull < minuteOfDay)) result = false;
                }
                if (result)
                {
                    if (HasScheduleIntervals)
                    {
                        var countScheduleIntervals = ListScheduleIntervals.Count;
                        // With intervals present, the minute must fall in at least one of them.
                        // Each start is inclusive and each end exclusive, so (495, 585) accepts
                        // 495 through 584 but not 585.
                        result = false;
                        for(var i = 0; i < countScheduleIntervals; i++)
                        {
                            var scheduleInterval = ListScheduleIntervals[i];
                            var startMinute = scheduleInterval.Item1;
                            var endMinute = scheduleInterval.Item2;
                            if ((minuteOfDay >= startMinute) && (minuteOfDay < endMinute))
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
