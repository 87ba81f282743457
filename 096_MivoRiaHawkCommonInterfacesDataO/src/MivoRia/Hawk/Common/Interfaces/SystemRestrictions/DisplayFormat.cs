/*
 * Shared format strings for ids, dates, numbers and page snippets. Some are composite formats with
 * {0} and {1} slots for string.Format, and most are .NET custom date-time or numeric patterns for
 * ToString. Because they are const, each value is copied into calling assemblies at compile time,
 * so a change reaches those assemblies only after they are rebuilt.
 */
namespace MivoRia.Hawk.Common.Interfaces.SystemRestrictions
{
    public static class DisplayFormat
    {
        /// <summary>
        /// string.Format(IdNameFormat, 42, "Home") yields "[42] - Home".
        /// </summary>
        public const string IdNameFormat = "[{0}] - {1}";

        // Date/Time
        public const string TimeFormat = "H:mm";
        /// <summary>
        /// HH pads the 24-hour hour to two digits, so 9:05 prints as 09:05, while TimeFormat prints
        /// 9:05.
        /// </summary>
        public const string TimeHourZeroPaddingFormat = "HH:mm";
        /// <summary>
        /// In custom patterns, / and : are replaced by the current culture's separators. Output
        /// therefore varies with culture unless an invariant culture is passed.
        /// </summary>
        public const string DayFormat = "M/d/yyyy";
        public const string DayMonthFormat = "M/d";
        public const string DayZeroPaddingFormat = "MM/dd/yyyy";
        public const string DayAndHourZeroPaddingFormat = "MM/dd/yyyy HH";
        public const string DayAndTimeZeroPaddingFormat = "MM/dd/yyyy HH:mm";
        public const string DayAndSecondsZeroPaddingFormat = "MM/dd/yyyy HH:mm:ss";
        /// <summary>
        /// hh is the 12-hour clock and tt the AM/PM designator, so in an English culture 21:05:03
        /// prints as 09:05:03 PM.
        /// </summary>
        public const string DayAndSecondsAmPmZeroPaddingFormat = "M/d/yyyy hh:mm:ss tt";
        public const string DayAndTimeFormat = "M/d/yyyy H:mm";
        public const string DayAndTimeHourZeroPaddingFormat = "M/d/yyyy HH:mm";
        public const string InstantTestDayAndTimeFormat = "M/d/yyyy H:mm:ss";

        public const string HourAndMinuteFormat = "HH:mm";
        public const string HourMinuteAndSecFormat = "HH:mm:ss";
        public const string HourMinuteSecAndMSecFormat = "HH:mm:ss.fff";
        public const string LongDateAndTimeFormat = "dddd, MMMM dd, yyyy HH:mm";
        /// <summary>
        /// The +00:00 is literal text, not a conversion, so the DateTime must already hold UTC.
        /// </summary>
        public const string DateTimeISO8601UtcFormat = "yyyy-MM-ddTHH:mm:ss.fff+00:00";

        // Chart and CSV names
        public const string ChartDayFormat = "M/d/yy";
        public const string ChartDayMinuteFormat = "M/d/yy HH:mm";
        public const string ChartDayHourFormat = "M/d/yy HH";
        public const string ChartDownloadFileNameDateFormat = "ddMMyyyy-hhmmss";
        public const string AccountActivityDownloadFileNameDateFormat = "MMM-yyyy";

        #region Date in Popup URL format constants

        public const string DateInUrlFormat = "ddMMyyyyHHmm";
        public const string DateInUrlSecFormat = "ddMMyyyyHHmmss";
        public const string DateInUrlMsecFormat = "ddMMyyyyHHmmssfff";

        #endregion

        // Defaults
        public const string DefaultHTMLForHtmlContent = "&lt;html&gt;\r\n&lt;head&gt;&lt;/head&gt;\r\n&lt;body&gt;\r\n\r\n&lt;/body&gt;\r\n&lt;/html&gt;";

        public const string DefaultHTMLForVizScriptContent = "&lt;script type='text/javascript'&gt;\r\n\r\ndocument.addEventListener('DOMContentLoaded', function(event) {\r\n\r\n   // add javascript code here\r\n\r\n});\r\n\r\n&lt;/script&gt;\r\n\r\n&lt;style&gt;\r\n\r\n   // add css code here\r\n\r\n&lt;/style&gt;";

        // RUM
        public const string RealUserResponseJavaScriptFormat = "<html><body><script type='text/javascript'>document.location.href = document.location.href + '#{0}';</script></body></html>";

        // Precision formatting
        public const string ZeroPaddedHourFormat = "00";

        /// <summary>
        /// Always prints two decimals: 3.456 becomes 3.46 and 3 becomes 3.00.
        /// </summary>
        public const string TwoDecimalsFormat = "0.00";

        //new traceroute
        public const string NoUrlHoverFormat = "({0})";

        /// <summary>
        /// string.Format(PageSpeedRuleScoreFormat, 87) yields (87/100).
        /// </summary>
        public const string PageSpeedRuleScoreFormat = "({0}/100)";
        public const string PageSpeedRuleListItemFormat = "- {0}";
    }
}
