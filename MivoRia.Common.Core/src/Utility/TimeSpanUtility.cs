using System;
using System.Text;
using System.Globalization;
using System.Linq;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// This class contains utility functions for System.TimeSpan, which are not found
    /// in the standard library.
    /// </summary>
    public static class TimeSpanUtility
    {
        /// <summary>
        /// Member order matters: each value's integer is used as an index into the delegate table,
        /// so new values must be appended here and in the table together.
        /// </summary>
        public enum Format
        {
            /// <summary>
            /// Hours, Minutes, Seconds.
            /// Hours are NOT formatted to single digit (can be more than 23) unlike
            /// other implementations.
            /// </summary>
            HHMISS,

            /// <summary>
            /// Hours, Minutes, Seconds, Milliseconds.
            /// Hours are NOT formatted to single digit (can be more than 23) unlike
            /// other implementations.
            /// Presented here for use in timing.
            /// </summary>
            HHMISSMSC,

            /// <summary>
            /// Days, Hours, Minutes, Seconds.
            /// Days are formatted to single digit unlike other implementations.
            /// </summary>
            DDHHMISS,

            /// <summary>
            /// Seconds, Milliseconds.
            /// All other components are considered.
            /// Presented here for use in timing.
            /// </summary>
            SSMSC
        }

        private delegate string TimeSpanStringDelegate(TimeSpan span);

        /// <summary>
        /// Entries follow the declaration order of Format, so the table index equals the enum's
        /// integer value.
        /// </summary>
        private static readonly TimeSpanStringDelegate[] _timeSpanStringDelegates =
            new TimeSpanStringDelegate[] {
                GetString_HHMISS,
                GetString_HHMISSMSC,
                GetString_DDHHMISS,
                GetString_SSMSC
            };

        /// <summary>
        /// This method gets the span's string value. Prefixed with a + or - sign depending on the span's value.
        /// </summary>
        public static string GetStringViaDelegate(TimeSpan span, Format format)
        {
            // Casting accepts any integer, so an undefined Format value lands here and falls back
            // to the HHMISS entry.
            int index = (int)format;
            if ((0 > index) || (index >= _timeSpanStringDelegates.Length))
                index = 0;

            return _timeSpanStringDelegates[index](span);
        }

        /// <summary>
        /// This method gets the span's string value. Prefixed with a + or - sign depending on the span's value.
        /// </summary>
        public static string GetString(TimeSpan span, Format format)
        {
            StringBuilder stringBuilder = new StringBuilder(20);

            // The sign is taken once from the whole span and every component below is made
            // positive, so -1:30 prints as "-00:01:30" rather than with a sign on each part.
            if (span.TotalMilliseconds < 0)
            {
                stringBuilder.Append("-");
            }

            switch (format)
            {
                case Format.HHMISS:
                // Unknown Format values share the HHMISS layout, matching the fallback in
                // GetStringViaDelegate.
                default:
                    // Days are folded into hours, so 1 day 2 hours 5 minutes gives "26:05:00"; the
                    // hour field grows past two digits when needed.
                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                                               "{0:d2}:{1:d2}:{2:d2}", 
                                               Math.Abs(span.Days * 24 + span.Hours),
                                               Math.Abs(span.Minutes),
                                               Math.Abs(span.Seconds));
                    break;
                case Format.HHMISSMSC:
                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                                               "{0:d2}:{1:d2}:{2:d2}.{3:d3}",
                                               Math.Abs(span.Days * 24 + span.Hours),
                                               Math.Abs(span.Minutes),
                                               Math.Abs(span.Seconds),
                                               Math.Abs(span.Milliseconds));
                    break;
                // Days are printed without padding, so 3 days 4 hours gives "3:04:00:00".
                case Format.DDHHMISS:
                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                        "{0}:{1:d2}:{2:d2}:{3:d2}",
                        Math.Abs(span.Days),
                        Math.Abs(span.Hours),
                        Math.Abs(span.Minutes),
                        Math.Abs(span.Seconds));
                    break;
                // The whole span is collapsed into seconds, so 1 minute 2.5 seconds gives
                // "62.500". The int arithmetic overflows for spans of about 68 years or more.
                case Format.SSMSC:
                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture, 
                                               "{0:d1}.{1:d3}",
                                               Math.Abs(((((span.Days * 24) + span.Hours) * 60) + span.Minutes) * 60 + span.Seconds),
                                               Math.Abs(span.Milliseconds));
                    break;
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Produces the same text as the DDHHMISS case of GetString; the two must be kept in step.
        /// </summary>
        private static string GetString_DDHHMISS(TimeSpan span)
        {
            return String.Format (CultureInfo.InvariantCulture, 
                "{0}{1}:{2:d2}:{3:d2}:{4:d2}", 
                span.TotalMilliseconds < 0 ? "-" : string.Empty, 
                Math.Abs(span.Days), 
                Math.Abs(span.Hours), 
                Math.Abs(span.Minutes), 
                Math.Abs(span.Seconds));
        }

        /// <summary>
        /// Same output as the HHMISS case of GetString.
        /// </summary>
        private static string GetString_HHMISS(TimeSpan span)
        {
            return String.Format (CultureInfo.InvariantCulture, 
                "{0}{1:d2}:{2:d2}:{3:d2}", 
                span.TotalMilliseconds < 0 ? "-" : string.Empty, 
                Math.Abs(span.Days * 24 + span.Hours), 
                Math.Abs(span.Minutes), 
                Math.Abs(span.Seconds));
        }

        /// <summary>
        /// Same output as the HHMISSMSC case of GetString; milliseconds are padded to three digits.
        /// </summary>
        private static string GetString_HHMISSMSC(TimeSpan span)
        {
            return String.Format (CultureInfo.InvariantCulture, 
                "{0}{1:d2}:{2:d2}:{3:d2}.{4:d3}", 
                span.TotalMilliseconds < 0 ? "-" : string.Empty, 
                Math.Abs(span.Days * 24 + span.Hours), 
                Math.Abs(span.Minutes),
                Math.Abs(span.Seconds),
                Math.Abs(span.Milliseconds));
        }

        /// <summary>
        /// Same output as the SSMSC case of GetString, including the int overflow on very long
        /// spans.
        /// </summary>
        private static string GetString_SSMSC(TimeSpan span)
        {
            return String.Format (CultureInfo.InvariantCulture, 
                "{0}{1:d1}.{2:d3}", 
                span.TotalMilliseconds < 0 ? "-" : string.Empty,
                Math.Abs(((((span.Days * 24) + span.Hours) * 60) + span.Minutes) * 60 + span.Seconds), 
                Math.Abs(span.Milliseconds));
        }
    } // TimeSpanUtility
}
