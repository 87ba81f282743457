using MivoRia.Agent.Foundation.String;

namespace MivoRia.Agent.Foundation.DateTime;

/// <summary>Provides an static mechanism for working with <see cref="System.DateTime"/>.</summary>
public static class DateTimeUtility
{
    public const string AM = "AM";

    public const string PM = "PM";

    private const string UtcTimezoneName = "UTC";

    /// <summary>
    /// All epoch values are measured from this instant. DateTime subtraction ignores Kind, so the
    /// Utc kind here does not convert local inputs.
    /// </summary>
    public static readonly System.DateTime TimeEpochUtc = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Read once when the type initializes. A time zone change while the process runs is not
    /// reflected in these names.
    /// </summary>
    private static readonly string CurrentTimezoneDaylightName = TimeZone.CurrentTimeZone.DaylightName;

    private static readonly string CurrentTimezoneStandardName = TimeZone.CurrentTimeZone.StandardName;

    /// <summary>
    /// Indexed by the numeric value of Format, so entry N must be the formatter for Format value N.
    /// Adding a Format means appending its delegate at the matching position, or every later format
    /// shifts.
    /// </summary>
    private static readonly DateStringDelegate[] _dateStringDelegates = new DateStringDelegate[]
    {
        GetString_DDMMYY,
        GetString_DDMMYYYY,
        GetString_DDMMYYYYHHMI,
        GetString_DDMMYYYYHHMISS,
        GetString_DDMMYYYYHHMISSTZ,
        GetString_MMDDYY,
        GetString_MMDDYYYY,
        GetString_MMDDYYYYHHMI,
        GetString_MMDDYYYYHHMIAMPM,
        GetString_MMDDYYYYHHMITZ,
        GetString_MMDDYYYYHHMIAMPMTZ,
        GetString_MMDDYYYYHHMISS,
        GetString_MMDDYYYYHHMISSMSC,
        GetString_MMDDYYYYHHMISSAMPM,
        GetString_MMDDYYYYHHMISSTZ,
        GetString_MMDDYYYYHHMISSAMPMTZ,
        GetString_YYYYMMDD,
        GetString_YYYYMMDDHH,
        GetString_YYYYMMDDHHMI,
        GetString_YYYYMMDDHHMISS,
        GetString_YYYYMMDDHHMISSMSC,
        GetString_YYYYMM,
        GetString_MMDDYYYYHHMISSMSCTZ
    };

    private delegate string DateStringDelegate(System.DateTime date);

    /// <summary>
    /// The time format type.
    /// </summary>
    public enum Format
    {
        /// <summary>
        /// Represents DD-MM-YY with zero-padded days and month.
        /// </summary>
        DDMMYY = 0,

        /// <summary>
        /// Represents DD-MM-YYYY with zero-padded days and month.
        /// </summary>
        DDMMYYYY = 1,

        /// <summary>
        /// Represents DD-MM-YYYY HH24:MI with zero-padded days, month, and minutes.
        /// </summary>
        DDMMYYYYHHMI = 2,

        /// <summary>
        /// Represents DD-MM-YYYY HH24:MI:SS with zero-padded days, month, minutes, and seconds.
        /// </summary>
        DDMMYYYYHHMISS = 3,

        /// <summary>
        /// Represents DD-MM-YYYY HH24:MI:SS TZ with zero-padded days, month, minutes, and seconds but appends the current timezone to the end of the string.
        /// </summary>
        DDMMYYYYHHMISSTZ = 4,

        /// <summary>
        /// Represents MM/DD/YY with zero-padded days and month.
        /// </summary>
        MMDDYY = 5,

        /// <summary>
        /// Represents MM/DD/YYYY with zero-padded days and month.
        /// </summary>
        MMDDYYYY = 6,

        /// <summary>
        /// Represents MM/DD/YYYY HH24:MI with zero-padded days, month, and minutes.
        /// </summary>
        MMDDYYYYHHMI = 7,

        /// <summary>
        /// Represents MM/DD/YYYY HH:MI AM with zero-padded days, month, and minutes.
        /// </summary>
        MMDDYYYYHHMIAMPM = 8,

        /// <summary>
        /// Represents MM/DD/YYYY HH24:MI TZ with zero-padded days, month, and minutes but appends the current timezone to the end of the string.
        /// </summary>
        MMDDYYYYHHMITZ = 9,

        /// <summary>
        /// Represents MM/DD/YYYY HH:MI AM TZ with zero-padded days, month, and minutes but appends the current timezone to the end of the string.
        /// </summary>
        MMDDYYYYHHMIAMPMTZ = 10,

        /// <summary>
        /// Represents MM/DD/YYYY HH24:MI:SS with zero-padded days, month, minutes, and seconds.
        /// </summary>
        MMDDYYYYHHMISS = 11,

        /// <summary>
        /// Represents MM/DD/YYYY HH24:MI:SS.MSC with zero-padded days, month, minutes, seconds, and milliseconds.
        /// </summary>
        MMDDYYYYHHMISSMSC = 12,

        /// <summary>
        /// Represents MM/DD/YYYY HH:MI:SS AM with zero-padded days, month, minutes, and seconds.
        /// </summary>
        MMDDYYYYHHMISSAMPM = 13,

        /// <summary>
        /// Represents MM/DD/YYYY HH24:MI:SS TZ with zero-padded days, month, minutes, and seconds but appends the current timezone to the end of the string.
        /// </summary>
        MMDDYYYYHHMISSTZ = 14,

        /// <summary>
        /// Represents MM/DD/YYYY HH:MI:SS AM TZ with zero-padded days, month, minutes, and seconds but appends the current timezone to the end of the string.
        /// </summary>
        MMDDYYYYHHMISSAMPMTZ = 15,

        /// <summary>
        /// Represents YYYYMMDD with zero-padded days, month.
        /// </summary>
        YYYYMMDD = 16,

        /// <summary>
        /// Represents YYYYMMDDHH with zero-padded days, month, and hours.
        /// </summary>
        YYYYMMDDHH = 17,

        /// <summary>
        /// Represents YYYYMMDDHH24:MI with zero-padded days, month, hour, and minutes.
        /// </summary>
        YYYYMMDDHHMI = 18,

        /// <summary>
        /// Represents YYYYMMDDHH24:MI:SS with zero-padded days, month, hour, minutes, and seconds.
        /// </summary>
        YYYYMMDDHHMISS = 19,

        /// <summary>
        /// Represents YYYYMMDDHH24:MI:SS.MSC with zero-padded days, month, hour, minutes, seconds, and milliseconds.
        /// </summary>
        YYYYMMDDHHMISSMSC = 20,

        /// <summary>
        /// Represents YYYYMM with zero-padded months.
        /// </summary>
        YYYYMM = 21,

        /// <summary>
        /// Represents MM/DD/YYYY HH24:MI:SS.MSC TZ with zero-padded days, month, hour, minutes, seconds, milliseconds, and timezone.
        /// </summary>
        MMDDYYYYHHMISSMSCTZ = 22,
    }

    /// <summary>Gets the string representation of the specified date using the provided time format type.</summary>
    /// <param name="date">The date.</param>
    /// <param name="format">The time format type.</param>
    /// <returns>
    /// A string value containing the representation of the time based on provided time format type.
    /// </returns>
    public static string GetString(System.DateTime date, Format format)
    {
        // The enum value doubles as the array index into _dateStringDelegates.
        var interval = (int)format;

        // make sure the request format is within the delegate array boundaries
        if (interval < 0 || interval >= _dateStringDelegates.Length)
            interval = (int)Format.MMDDYYYYHHMISSTZ;

        return _dateStringDelegates[interval](date);
    }

    /// <summary>
    /// Gets the epoch time of a provided <see cref="System.DateTime"/>.
    /// </summary>
    /// <param name="timestamp">The target timestamp.</param>
    /// <returns>A double representing the total epoch seconds since the provided date.</returns>
    public static double GetEpochTime(System.DateTime timestamp)
    {
        // Pre-epoch timestamps give negative values. For example, 1970-01-01 00:01:00 gives 60.
        return (timestamp - TimeEpochUtc).TotalSeconds;
    }

    /// <summary>
    /// Gets the epoch time (milliseconds) of a provided <see cref="System.DateTime"/>.
    /// </summary>
    /// <param name="timestamp">The target timestamp.</param>
    /// <returns>A double representing the total epoch milliseconds since the provided date.</returns>
    public static double GetEpochTimeMilliseconds(System.DateTime timestamp)
    {
        // Same basis as GetEpochTime scaled by 1000, so 00:01:00 on the epoch day gives 60000.
        return (timestamp - TimeEpochUtc).TotalMilliseconds;
    }

    /// <summary>
    /// Gets the epoch time of a provided <see cref="System.DateTime"/>.
    /// </summary>
    /// <param name="timestamp">The target timestamp.</param>
    /// <param name="decimals">The number of decimals in the output of the string.  Optional, defaults to 0.</param>
    /// <returns>A double string representing the total epoch seconds since the provided date.</returns>
    public static string GetEpochTimeString(System.DateTime timestamp, int decimals = 0)
    {
        // Stays empty for any timestamp before the epoch, so callers must handle an empty result
        // instead of a negative number.
        string timeStampString = string.Empty;

        // The "f" format rounds instead of truncating, and InvariantCulture keeps '.' as the
        // separator. For example, 60.5 seconds with decimals 0 gives "61" and with decimals 2
        // gives "60.50".
        if (timestamp >= TimeEpochUtc) 
            timeStampString = GetEpochTime(timestamp).ToString("f" + decimals, System.Globalization.CultureInfo.InvariantCulture);

        return timeStampString;
    }

    /// <summary>Returns the Later date of the two.</summary>
    /// <param name="one">First Date.</param>
    /// <param name="two">Second Date.</param>
    /// <returns>DateTime</returns>
    public static System.DateTime Max(System.DateTime one, System.DateTime two)
    {
        // On equal values the first argument is returned. Comparison uses ticks only, so a Utc and
        // a Local date with the same clock reading count as equal.
        return one >= two ? one : two;
    }

    /// <summary>Returns the sooner of the two dates.</summary>
    /// <param name="one">First Date.</param>
    /// <param name="two">Second Date.</param>
    /// <returns>DateTime</returns>
    public static System.DateTime Min(System.DateTime one, System.DateTime two)
    {
        // On equal values the first argument is returned. Kind is ignored in the comparison, as in
        // Max.
        return one <= two ? one : two;
    }

    /// <summary>Truncates a timestamp down to the specified second interval.</summary>
    /// <param name="timestamp">The timestamp to truncate.</param>
    /// <param name="truncateIntervalSeconds">Seconds to truncate the timestamp down to.</param>
    /// <returns>A total truncated timestamp.</returns>
    public static System.DateTime TruncateToInterval(this System.DateTime timestamp, int truncateIntervalSeconds)
    {
        // Only the seconds field is rounded down, and milliseconds are dropped. For example,
        // second 47 with an interval of 15 gives 45. An interval of zero throws
        // DivideByZeroException, and intervals above 59 always yield 0.
        int truncSec = timestamp.Second / truncateIntervalSeconds * truncateIntervalSeconds;
        // Kind is carried over so the truncated value keeps its Utc or Local meaning.
        return new System.DateTime(timestamp.Year, timestamp.Month, timestamp.Day, timestamp.Hour, timestamp.Minute, truncSec, timestamp.Kind);
    }

    private static void PrivateGetTimeZoneAcronym(System.DateTime date, ref string acronym)
    {
        acronym = date.GetTimeZoneAcronym();
    }

    /// <summary>
    /// Maps the 24-hour clock to 12-hour: 0 becomes 12, 12 stays 12, and 13 through 23 become 1
    /// through 11.
    /// </summary>
    internal static int GetAmPmHour(System.DateTime date)
    {
        var hour = date.Hour;

        if (hour > 12)
        {
            hour = hour - 12;
        }
        else if (hour == 0)
        {
            hour = 12;
        }

        return hour;
    }

    internal static string GetAmPmString(System.DateTime date)
    {
        // Noon is PM and midnight is AM, matching GetAmPmHour's mapping of 12 and 0.
        return date.Hour >= 12 ? PM : AM;
    }

    private static string GetDefaultTimezoneName(System.DateTime date)
    {
        // Used only when the acronym lookup yields null. It returns full zone names, not acronyms.
        return date.Kind == DateTimeKind.Utc ? UtcTimezoneName : date.IsDaylightSavingTime() ? CurrentTimezoneDaylightName : CurrentTimezoneStandardName;
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_DDMMYY(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        // Eight chars for DD-MM-YY. The separators sit at index 2 and 5, between the two-char
        // fields.
        Span<char> buffer = stackalloc char[8];

        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(0, 2));
        buffer[2] = '-';
        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(3, 2));
        buffer[5] = '-';
        // Keeps only the last two digits of the year, so 2024 becomes 24.
        StringUtility.AppendToCharSpan(date.Year % 100, buffer.Slice(6, 2));

        return buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_DDMMYYYY(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        Span<char> buffer = stackalloc char[10];

        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(0, 2));
        buffer[2] = '-';
        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(3, 2));
        buffer[5] = '-';
        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(6, 4));  

        return buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_DDMMYYYYHHMI(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        // Sixteen chars for DD-MM-YYYY HH:MI. The slice offsets and separator indexes must stay
        // aligned with this length.
        Span<char> buffer = stackalloc char[16];

        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(0, 2));
        buffer[2] = '-';
        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(3, 2));
        buffer[5] = '-';
        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(6, 4));
        buffer[10] = ' ';
        StringUtility.AppendToCharSpan(date.Hour, buffer.Slice(11, 2));
        buffer[13] = ':';
        StringUtility.AppendToCharSpan(date.Minute, buffer.Slice(14, 2));

        return buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_DDMMYYYYHHMISS(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        Span<char> buffer = stackalloc char[19];

        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(0, 2));
        buffer[2] = '-';
        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(3, 2));
        buffer[5] = '-';
        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(6, 4));
        buffer[10] = ' ';
        StringUtility.AppendToCharSpan(date.Hour, buffer.Slice(11, 2));
        buffer[13] = ':';
        StringUtility.AppendToCharSpan(date.Minute, buffer.Slice(14, 2));
        buffer[16] = ':';
        StringUtility.AppendToCharSpan(date.Second, buffer.Slice(17, 2));

        return buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_DDMMYYYYHHMISSTZ(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        // Twenty chars of date and time plus up to four for the acronym.
        Span<char> buffer = stackalloc char[24];

        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(0, 2));
        buffer[2] = '-';
        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(3, 2));
        buffer[5] = '-';
        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(6, 4));
        buffer[10] = ' ';
        StringUtility.AppendToCharSpan(date.Hour, buffer.Slice(11, 2));
        buffer[13] = ':';
        StringUtility.AppendToCharSpan(date.Minute, buffer.Slice(14, 2));
        buffer[16] = ':';
        StringUtility.AppendToCharSpan(date.Second, buffer.Slice(17, 2));
        buffer[19] = ' ';

        // Acronyms longer than four chars are cut to four. Shorter ones trim the unused tail, so
        // "UTC" yields 23 chars instead of 24.
        var acronym = GetTimezoneAcronym(date);
        var length = Math.Min(4, acronym.Length);
        for (var i = 0; i < length; i++)
            buffer[i + 20] = acronym[i];

        // Slicing avoids returning the unwritten tail of the stackalloc buffer.
        return length < 4 ? buffer.Slice(0, 20 + length).ToString() : buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_MMDDYY(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        Span<char> buffer = stackalloc char[8];

        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(0, 2));
        buffer[2] = '/';
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(3, 2));
        buffer[5] = '/';
        StringUtility.AppendToCharSpan(date.Year % 100, buffer.Slice(6, 2));

        return buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_MMDDYYYY(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        Span<char> buffer = stackalloc char[10];

        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(0, 2));
        buffer[2] = '/';
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(3, 2));
        buffer[5] = '/';
        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(6, 4));

        return buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_MMDDYYYYHHMI(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        Span<char> buffer = stackalloc char[16];

        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(0, 2));
        buffer[2] = '/';
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(3, 2));
        buffer[5] = '/';
        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(6, 4));
        buffer[10] = ' ';
        StringUtility.AppendToCharSpan(date.Hour, buffer.Slice(11, 2));
        buffer[13] = ':';
        StringUtility.AppendToCharSpan(date.Minute, buffer.Slice(14, 2));

        return buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_MMDDYYYYHHMIAMPM(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        // The AM/PM marker occupies the last two chars, which relies on AM and PM being exactly
        // two chars.
        Span<char> buffer = stackalloc char[19];

        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(0, 2));
        buffer[2] = '/';
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(3, 2));
        buffer[5] = '/';
        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(6, 4));
        buffer[10] = ' ';
        // Uses the 12-hour value, so 00:30 is written as 12:30 followed by AM.
        StringUtility.AppendToCharSpan(GetAmPmHour(date), buffer.Slice(11, 2));
        buffer[13] = ':';
        StringUtility.AppendToCharSpan(date.Minute, buffer.Slice(14, 2));
        buffer[16] = ' ';

        var ampm = GetAmPmString(date);
        buffer[17] = ampm[0];
        buffer[18] = ampm[1];

        return buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_MMDDYYYYHHMIAMPMTZ(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        // Same layout as the 12-hour minute format plus a space and up to four acronym chars
        // starting at index 20.
        Span<char> buffer = stackalloc char[24];

        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(0, 2));
        buffer[2] = '/';
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(3, 2));
        buffer[5] = '/';
        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(6, 4));
        buffer[10] = ' ';
        StringUtility.AppendToCharSpan(GetAmPmHour(date), buffer.Slice(11, 2));
        buffer[13] = ':';
        StringUtility.AppendToCharSpan(date.Minute, buffer.Slice(14, 2));
        buffer[16] = ' ';

        var ampm = GetAmPmString(date);
        buffer[17] = ampm[0];
        buffer[18] = ampm[1];
        buffer[19] = ' ';

        var acronym = GetTimezoneAcronym(date);
        var length = Math.Min(4, acronym.Length);
        for (var i = 0; i < length; i++)
            buffer[i + 20] = acronym[i];

        return length < 4 ? buffer.Slice(0, 20 + length).ToString() : buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_MMDDYYYYHHMISS(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        Span<char> buffer = stackalloc char[19];

        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(0, 2));
        buffer[2] = '/';
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(3, 2));
        buffer[5] = '/';
        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(6, 4));
        buffer[10] = ' ';
        StringUtility.AppendToCharSpan(date.Hour, buffer.Slice(11, 2));
        buffer[13] = ':';
        StringUtility.AppendToCharSpan(date.Minute, buffer.Slice(14, 2));
        buffer[16] = ':';
        StringUtility.AppendToCharSpan(date.Second, buffer.Slice(17, 2));

        return buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_MMDDYYYYHHMISSMSC(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        // Twenty-three chars: seconds are followed by '.' and a three-char millisecond field at
        // index 20.
        Span<char> buffer = stackalloc char[23];

        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(0, 2));
        buffer[2] = '/';
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(3, 2));
        buffer[5] = '/';
        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(6, 4));
        buffer[10] = ' ';
        StringUtility.AppendToCharSpan(date.Hour, buffer.Slice(11, 2));
        buffer[13] = ':';
        StringUtility.AppendToCharSpan(date.Minute, buffer.Slice(14, 2));
        buffer[16] = ':';
        StringUtility.AppendToCharSpan(date.Second, buffer.Slice(17, 2));
        buffer[19] = '.';
        StringUtility.AppendToCharSpan(date.Millisecond, buffer.Slice(20, 3));

        return buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_MMDDYYYYHHMISSAMPM(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        Span<char> buffer = stackalloc char[22];

        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(0, 2));
        buffer[2] = '/';
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(3, 2));
        buffer[5] = '/';
        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(6, 4));
        buffer[10] = ' ';
        StringUtility.AppendToCharSpan(GetAmPmHour(date), buffer.Slice(11, 2));
        buffer[13] = ':';
        StringUtility.AppendToCharSpan(date.Minute, buffer.Slice(14, 2));
        buffer[16] = ':';
        StringUtility.AppendToCharSpan(date.Second, buffer.Slice(17, 2));
        buffer[19] = ' ';

        var ampm = GetAmPmString(date);
        buffer[20] = ampm[0];
        buffer[21] = ampm[1];

        return buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_MMDDYYYYHHMISSAMPMTZ(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        // Twenty-three fixed chars through the trailing space, plus up to four acronym chars from
        // index 23.
        Span<char> buffer = stackalloc char[27];

        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(0, 2));
        buffer[2] = '/';
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(3, 2));
        buffer[5] = '/';
        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(6, 4));
        buffer[10] = ' ';
        StringUtility.AppendToCharSpan(GetAmPmHour(date), buffer.Slice(11, 2));
        buffer[13] = ':';
        StringUtility.AppendToCharSpan(date.Minute, buffer.Slice(14, 2));
        buffer[16] = ':';
        StringUtility.AppendToCharSpan(date.Second, buffer.Slice(17, 2));
        buffer[19] = ' ';

        var ampm = GetAmPmString(date);
        buffer[20] = ampm[0];
        buffer[21] = ampm[1];
        buffer[22] = ' ';

        var acronym = GetTimezoneAcronym(date);
        var length = Math.Min(4, acronym.Length);
        for (var i = 0; i < length; i++)
            buffer[i + 23] = acronym[i];

        // Trims unused acronym slots, so with "UTC" the result has 26 chars.
        return length < 4 ? buffer.Slice(0, 23 + length).ToString() : buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_MMDDYYYYHHMISSMSCTZ(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        // Twenty-four fixed chars through the space after the milliseconds, plus up to four
        // acronym chars from index 24.
        Span<char> buffer = stackalloc char[28];

        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(0, 2));
        buffer[2] = '/';
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(3, 2));
        buffer[5] = '/';
        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(6, 4));
        buffer[10] = ' ';
        StringUtility.AppendToCharSpan(date.Hour, buffer.Slice(11, 2));
        buffer[13] = ':';
        StringUtility.AppendToCharSpan(date.Minute, buffer.Slice(14, 2));
        buffer[16] = ':';
        StringUtility.AppendToCharSpan(date.Second, buffer.Slice(17, 2));
        buffer[19] = '.';
        StringUtility.AppendToCharSpan(date.Millisecond, buffer.Slice(20, 3));
        buffer[23] = ' ';

        var acronym = GetTimezoneAcronym(date);
        var length = Math.Min(4, acronym.Length);
        for (var i = 0; i < length; i++)
            buffer[i + 24] = acronym[i];

        return length < 4 ? buffer.Slice(0, 24 + length).ToString() : buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_MMDDYYYYHHMISSTZ(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        Span<char> buffer = stackalloc char[24];

        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(0, 2));
        buffer[2] = '/';
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(3, 2));
        buffer[5] = '/';
        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(6, 4));
        buffer[10] = ' ';
        StringUtility.AppendToCharSpan(date.Hour, buffer.Slice(11, 2));
        buffer[13] = ':';
        StringUtility.AppendToCharSpan(date.Minute, buffer.Slice(14, 2));
        buffer[16] = ':';
        StringUtility.AppendToCharSpan(date.Second, buffer.Slice(17, 2));
        buffer[19] = ' ';

        var acronym = GetTimezoneAcronym(date);
        var length = Math.Min(4, acronym.Length);
        for (var i = 0; i < length; i++)
            buffer[i + 20] = acronym[i];

        return length < 4 ? buffer.Slice(0, 20 + length).ToString() : buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_MMDDYYYYHHMITZ(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        // Seventeen fixed chars through the space after the minutes, plus up to four acronym chars
        // from index 17.
        Span<char> buffer = stackalloc char[21];

        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(0, 2));
        buffer[2] = '/';
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(3, 2));
        buffer[5] = '/';
        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(6, 4));
        buffer[10] = ' ';
        StringUtility.AppendToCharSpan(date.Hour, buffer.Slice(11, 2));
        buffer[13] = ':';
        StringUtility.AppendToCharSpan(date.Minute, buffer.Slice(14, 2));
        buffer[16] = ' ';

        var acronym = GetTimezoneAcronym(date);
        var length = Math.Min(4, acronym.Length);
        for (var i = 0; i < length; i++)
            buffer[i + 17] = acronym[i];

        return length < 4 ? buffer.Slice(0, 17 + length).ToString() : buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_YYYYMM(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        // No separators: year in chars 0 to 3 and month in 4 to 5.
        Span<char> buffer = stackalloc char[6];

        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(0, 4));
        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(4, 2));

        return buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_YYYYMMDD(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        Span<char> buffer = stackalloc char[8];

        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(0, 4));
        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(4, 2));
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(6, 2));

        return buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_YYYYMMDDHH(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        Span<char> buffer = stackalloc char[10];

        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(0, 4));
        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(4, 2));
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(6, 2));
        StringUtility.AppendToCharSpan(date.Hour, buffer.Slice(8, 2));

        return buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_YYYYMMDDHHMI(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        Span<char> buffer = stackalloc char[12];

        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(0, 4));
        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(4, 2));
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(6, 2));
        StringUtility.AppendToCharSpan(date.Hour, buffer.Slice(8, 2));
        StringUtility.AppendToCharSpan(date.Minute, buffer.Slice(10, 2));

        return buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_YYYYMMDDHHMISS(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        Span<char> buffer = stackalloc char[14];

        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(0, 4));
        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(4, 2));
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(6, 2));
        StringUtility.AppendToCharSpan(date.Hour, buffer.Slice(8, 2));
        StringUtility.AppendToCharSpan(date.Minute, buffer.Slice(10, 2));
        StringUtility.AppendToCharSpan(date.Second, buffer.Slice(12, 2));

        return buffer.ToString();
    }

#pragma warning disable IDE1006 // Naming Styles
    private static string GetString_YYYYMMDDHHMISSMSC(System.DateTime date)
#pragma warning restore IDE1006 // Naming Styles
    {
        // Seventeen chars with no separators, ending in a three-char millisecond field at index
        // 14.
        Span<char> buffer = stackalloc char[17];

        StringUtility.AppendToCharSpan(date.Year, buffer.Slice(0, 4));
        StringUtility.AppendToCharSpan(date.Month, buffer.Slice(4, 2));
        StringUtility.AppendToCharSpan(date.Day, buffer.Slice(6, 2));
        StringUtility.AppendToCharSpan(date.Hour, buffer.Slice(8, 2));
        StringUtility.AppendToCharSpan(date.Minute, buffer.Slice(10, 2));
        StringUtility.AppendToCharSpan(date.Second, buffer.Slice(12, 2));
        StringUtility.AppendToCharSpan(date.Millisecond, buffer.Slice(14, 3));
        return buffer.ToString();
    }

    /// <summary>Gets the time zone acronym for the provided date.</summary>
    /// <param name="date">The target date.</param>
    /// <returns>A string reprsentation of the time zone acronym for the provided date.</returns>
    private static string GetTimezoneAcronym(System.DateTime date)
    {
        // Starts null so the fallback below applies if the lookup leaves it unset.
        var acronym = default(string);

        PrivateGetTimeZoneAcronym(date, ref acronym);

        // A null acronym falls back to the zone names captured at type initialization.
        if (acronym is null)
            return GetDefaultTimezoneName(date);

        return acronym;
    }
}
