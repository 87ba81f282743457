using System;
using System.Globalization;
using System.Text;

namespace MivoRia.Agent.Foundation.DateTime
{
    /// <summary>
    /// Adds GetString methods to the Timespan object which allow the developer to get a human-friendly representation which is parameterized in the Format enumeration
    /// </summary>
    /// <example>
    ///     Timespan t=new TimeSpan (2,3,4);
    ///     t.GetString (Format.HHMISS); // returns "02:03:04"
    /// </example>
    public static class TimeSpanExtension
    {
        /// <summary>
        /// The order must match the Format values, since GetStringViaDelegate indexes this array
        /// with (int)format; reordering either one silently swaps layouts.
        /// </summary>
        private static readonly TimeSpanStringDelegate[] _timeSpanStringDelegates =
        {
            GetString_HHMISS,
            GetString_HHMISSMSC,
            GetString_DDHHMISS,
            GetString_SSMSC
        };

        private delegate string TimeSpanStringDelegate(TimeSpan span);

        /// <summary>
        /// Format names
        /// </summary>
        public enum Format
        {
            /// <summary>
            /// Hours:Minutes:Seconds
            /// </summary>
            HHMISS = 0,
            /// <summary>
            /// Hours:Minutes:Seconds.Milliseconds
            /// </summary>
            HHMISSMSC = 1,
            /// <summary>
            /// Days:Hours:Minutes:Seconds
            /// </summary>
            DDHHMISS = 2,
            /// <summary>
            /// Seconds.Milliseconds
            /// </summary>
            SSMSC = 3
        }

        #region internal implementation
        private static string GetString_DDHHMISS(TimeSpan span)
        {
            // The sign is taken from the whole span and each field is made absolute, so -1.5 s
            // gives "-0:00:00:01" rather than a minus on every field.
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}{1}:{2:d2}:{3:d2}:{4:d2}",  // format
                span.TotalMilliseconds < 0 ? "-" : string.Empty,
                Math.Abs(span.Days),
                Math.Abs(span.Hours),
                Math.Abs(span.Minutes),
                Math.Abs(span.Seconds));

        }

        /// <summary>
        /// Days fold into hours, so hours can exceed 99; for example 2 days 3 hours gives
        /// "51:00:00".
        /// </summary>
        private static string GetString_HHMISS(TimeSpan span)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}{1:d2}:{2:d2}:{3:d2}",  // format
                span.TotalMilliseconds < 0 ? "-" : string.Empty,
                Math.Abs(span.Days * 24 + span.Hours),
                Math.Abs(span.Minutes),
                Math.Abs(span.Seconds));

        }

        private static string GetString_HHMISSMSC(TimeSpan span)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}{1:d2}:{2:d2}:{3:d2}.{4:d3}", // format
                span.TotalMilliseconds < 0 ? "-" : string.Empty,
                Math.Abs(span.Days * 24 + span.Hours),
                Math.Abs(span.Minutes),
                Math.Abs(span.Seconds),
                Math.Abs(span.Milliseconds));

        }

        /// <summary>
        /// Everything above seconds is folded into the seconds field, so 1 minute 2.5 seconds gives
        /// "62.500". The int arithmetic overflows once a span exceeds about 24,855 days.
        /// </summary>
        private static string GetString_SSMSC(TimeSpan span)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}{1:d1}.{2:d3}", // format
                span.TotalMilliseconds < 0 ? "-" : string.Empty,
                Math.Abs(((span.Days * 24 + span.Hours) * 60 + span.Minutes) * 60 + span.Seconds),
                Math.Abs(span.Milliseconds));

        }
        #endregion

        /// <summary>
        /// Return the timespan as string using a dedicated delegate for each Format value
        /// </summary>
        /// <param name="span">The timespan to format</param>
        /// <param name="format">The format in which the timeSpan will be returned</param>
        /// <returns>
        /// A formatted string
        /// </returns>
        /// <exception cref="ArgumentException">This exception is thrown when you're using a none supported format</exception>
        public static string GetStringViaDelegate(this TimeSpan span, Format format)
        {
            // Undefined values such as (Format)7 are rejected here, so the index check below is
            // never reached for them.
            if (!Enum.IsDefined(typeof(Format), format))
                throw new ArgumentException("format");

            var index = (int)format;
            // This is a second guard that falls back to HHMISS if the enum and the array ever
            // differ in length.
            if (0 > index || index >= _timeSpanStringDelegates.Length)
                index = 0;
            var func = _timeSpanStringDelegates[index];

            return func(span);
        }

        /// <summary>
        /// Return the timespan as string using a switch on the format
        /// </summary>
        /// <param name="span">The timespan to format</param>
        /// <param name="format">The format in which the timeSpan will be returned</param>
        /// <exception cref="ArgumentException">This exception is thrown when you're using a none supported format</exception>
        /// <returns>A formated string</returns>
        public static string GetString(this TimeSpan span, Format format)
        {
            if (!Enum.IsDefined(typeof(Format), format))
                throw new ArgumentException("format");

            var strBuilder = new StringBuilder(20);

            // The check uses TotalMilliseconds, so a span of only negative ticks below one
            // millisecond gets no sign and prints as zero.
            if (span.TotalMilliseconds < 0)
                strBuilder.Append("-");

            // Each case must print the magnitude only, because the sign has already been appended.
            switch (format)
            {
                case Format.DDHHMISS:
                    strBuilder.AppendFormat(
                        CultureInfo.InvariantCulture,
                        "{0}:{1:d2}:{2:d2}:{3:d2}",  // format
                        Math.Abs(span.Days),
                        Math.Abs(span.Hours),
                        Math.Abs(span.Minutes),
                        Math.Abs(span.Seconds));
                    break;
                case Format.HHMISS:
                // Default shares the HHMISS case; it is reachable only for defined values that
                // have no case of their own.
                default:
                    strBuilder.AppendFormat(
                        CultureInfo.InvariantCulture,
                        "{0:d2}:{1:d2}:{2:d2}",  // format
                        Math.Abs(span.Days * 24 + span.Hours),
                        Math.Abs(span.Minutes),
                        Math.Abs(span.Seconds));
                    break;
                case Format.HHMISSMSC:
                    strBuilder.AppendFormat(
                        CultureInfo.InvariantCulture,
                        "{0:d2}:{1:d2}:{2:d2}.{3:d3}", // format
                        Math.Abs(span.Days * 24 + span.Hours),
                        Math.Abs(span.Minutes),
                        Math.Abs(span.Seconds),
                        Math.Abs(span.Milliseconds));
                    break;
                case Format.SSMSC:
                    strBuilder.AppendFormat(
                        CultureInfo.InvariantCulture,
                        "{0:d1}.{1:d3}", // format
                        Math.Abs(((span.Days * 24 + span.Hours) * 60 + span.Minutes) * 60 + span.Seconds),
                        Math.Abs(span.Milliseconds));
                    break;
            }
            return strBuilder.ToString();
        }
    }
}
