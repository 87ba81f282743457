namespace MivoRia.Agent.Foundation.DateTime;

/// <summary>Provides helper methods for converting <see cref="System.DateTime"/> to common formats.</summary>
public static class DateTimeExtension
{
    /// <summary>Converts a <see cref="System.DateTime"/> to seconds since epoch.</summary>
    /// <param name="timestamp"> The instance of <see cref="DateTime"/> to convert usually local time or utc time.</param>
    /// <returns></returns>
    public static double GetEpochTime(this System.DateTime timestamp) => DateTimeUtility.GetEpochTime(timestamp);

    /// <summary>Converts a <see cref="System.DateTime"/> to milliseconds since epoch.</summary>
    /// <param name="timestamp"> The instance of <see cref="DateTime"/> to convert usually local time or utc time.</param>
    /// <returns></returns>
    public static double GetEpochTimeMilliseconds(this System.DateTime timestamp)
    {
        // Subtraction of DateTime values compares ticks only and ignores Kind, so a local time is
        // measured as if it were UTC. Likewise for the seconds variant.
        return DateTimeUtility.GetEpochTimeMilliseconds(timestamp);
    }

    /// <summary>Converts a <see cref="System.DateTime"/> to seconds since epoch and returns a string with no decimals.</summary>
    /// <param name="timestamp">The instance of <see cref="DateTime"/> to convert usually local time or utc time.</param>
    /// <returns>Seconds since epoch as a string with no decimals, or an empty string for dates before the epoch.</returns>
    public static string GetEpochTimeString(this System.DateTime timestamp) => DateTimeUtility.GetEpochTimeString(timestamp);

    /// <summary>Gets a string representation of the <see cref="System.DateTime"/></summary>
    /// <param name="date">The instance of <see cref="DateTime"/> to convert usually local time or utc time.</param>
    /// <param name="format">The <see cref="DateTimeUtility.Format"/> to apply to the <see cref="System.DateTime"/> instance.</param>
    /// <returns>A string formatted date time object.</returns>
    /// <exception cref="System.ArgumentException"><paramref name="format"/> is not defined.</exception>
    public static string GetString(this System.DateTime date, DateTimeUtility.Format format)
    {
        // error check
        if (!Enum.IsDefined(typeof(DateTimeUtility.Format), format))
            throw new ArgumentException("format");

        // Undefined values are rejected above, so the out-of-range fallback in
        // DateTimeUtility.GetString is never reached through this extension.
        return DateTimeUtility.GetString(date, format);
    }

    /// <summary>Returns the time zone acronym.  Eg. "EST" or "UTC".</summary>
    /// <remarks>A date kind of <see cref="DateTimeKind.Utc"/> always returns "UTC".  Otherwise the local daylight or standard acronym is returned, depending on whether daylight saving time is in effect for the date.</remarks>
    /// <param name="date">The <see cref="System.DateTime"/> to obtain a timezone acronym for.</param>
    /// <returns>A string containing the timezone acronym.</returns>
    public static string GetTimeZoneAcronym(this System.DateTime date) =>
        date.Kind == DateTimeKind.Utc ? "UTC" :
        date.IsDaylightSavingTime() ? TimeZoneUtility.LocalTimeDaylightAcronym : TimeZoneUtility.LocalTimeStandardAcronym;
}
