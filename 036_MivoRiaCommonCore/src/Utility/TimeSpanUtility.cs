/*
 * Formats a TimeSpan as a colon-separated string in one of four layouts, either through the switch
 * in GetString or through a delegate table indexed by the enum's integer value. Both paths give
 * the same text. They write a leading minus for negative spans and the absolute value of each
 * component, always with the invariant culture. Many enum aliases share the four base values, so
 * each alias picks its base layout.
 */
namespace MivoRia.Common.Core.Utility
{
	using System;
    using System.Diagnostics;
    using System.Globalization;
	using System.Text;

	public static class TimeSpanUtility
	{
		#region Private types
		/// <summary>
		/// Aliases carry no values of their own; for example Full equals DDHHMISS (2), so both
		/// formatting paths treat them identically.
		/// </summary>
		public enum Format { HHMISS, HHMISSMSC, DDHHMISS, SSMSC, Full = DDHHMISS, Days = DDHHMISS, TotalWords = DDHHMISS, // names used by callers
			Millisecond = SSMSC, Seconds = SSMSC, TotalSecondsMillisecondsCulture = SSMSC, WholeMilliseconds = SSMSC, NaturalLanguageFullDecimal = DDHHMISS,
			MachineFriendlyWholeNumbers = DDHHMISS, RoundMsecs = HHMISSMSC, TimeSpan = HHMISSMSC, Standard = HHMISSMSC }; // names used by the Hawk synthetic library (009)

		private delegate string TimeSpanStringDelegate(TimeSpan span);
		#endregion

		#region Public methods
		[DebuggerStepThrough()]
		public static string GetStringViaDelegate(TimeSpan span, Format format)
		{
			int index = (int)format;
			// A cast integer outside 0..3, such as (Format)7, fails this check and falls back to
			// HHMISS.
			if (index < 0 || index >= _timeSpanStringDelegates.Length)
				index = (int)Format.HHMISS;
			return _timeSpanStringDelegates[(int)index].Invoke(span);
		}

		[DebuggerStepThrough()]
		public static string GetString(this TimeSpan span, Format format = Format.HHMISS)
		{
			StringBuilder buffer = new StringBuilder(20);
			// Components of a negative TimeSpan are all negative, so the sign is written once and
			// Math.Abs is applied to each part; -90 s gives "-00:01:30".
			if (span.TotalMilliseconds < 0)
				buffer.Append("-");
			switch (format)
			{
				case Format.DDHHMISS:
					// Days are not padded, so 1 day 2 h 3 min 4 s gives "1:02:03:04".
					buffer.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1:d2}:{2:d2}:{3:d2}", System.Math.Abs(span.Days), System.Math.Abs(span.Hours), System.Math.Abs(span.Minutes), System.Math.Abs(span.Seconds));
					break;
				case Format.HHMISSMSC:
					// Days fold into hours rather than having their own field: 1 day 2 h 3 min 4 s
					// 5 ms gives "26:03:04.005".
					buffer.AppendFormat(CultureInfo.InvariantCulture, "{0:d2}:{1:d2}:{2:d2}.{3:d3}", System.Math.Abs(span.Days * 24 + span.Hours), System.Math.Abs(span.Minutes), System.Math.Abs(span.Seconds), System.Math.Abs(span.Milliseconds));
					break;
				case Format.SSMSC:
					// The whole span is reduced to total seconds plus milliseconds, so 1 min 2.345
					// s gives "62.345".
					buffer.AppendFormat(CultureInfo.InvariantCulture, "{0:d1}.{1:d3}", System.Math.Abs(((span.Days * 24 + span.Hours) * 60 + span.Minutes) * 60 + span.Seconds), System.Math.Abs(span.Milliseconds));
					break;
				case Format.HHMISS:
				// Any value not matched above, including out-of-range casts, is formatted as
				// HHMISS.
				default:
					buffer.AppendFormat(CultureInfo.InvariantCulture, "{0:d2}:{1:d2}:{2:d2}", System.Math.Abs(span.Days * 24 + span.Hours), System.Math.Abs(span.Minutes), System.Math.Abs(span.Seconds));
					break;
			}
			return buffer.ToString();
		}
		#endregion

		#region Private methods
		[DebuggerStepThrough()]
		private static string GetString_DDHHMISS(TimeSpan span)
		{
			// Builds the same text as the matching switch case, with the sign passed in as the
			// first format argument.
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2:d2}:{3:d2}:{4:d2}", span.TotalMilliseconds < 0 ? "-" : string.Empty, System.Math.Abs(span.Days), System.Math.Abs(span.Hours), System.Math.Abs(span.Minutes), System.Math.Abs(span.Seconds));
		}

		[DebuggerStepThrough()]
		private static string GetString_HHMISS(TimeSpan span)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}{1:d2}:{2:d2}:{3:d2}", span.TotalMilliseconds < 0 ? "-" : string.Empty, System.Math.Abs(span.Days * 24 + span.Hours), System.Math.Abs(span.Minutes), System.Math.Abs(span.Seconds));
		}

		[DebuggerStepThrough()]
		private static string GetString_HHMISSMSC(TimeSpan span)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}{1:d2}:{2:d2}:{3:d2}.{4:d3}", span.TotalMilliseconds < 0 ? "-" : string.Empty, System.Math.Abs(span.Days * 24 + span.Hours), System.Math.Abs(span.Minutes), System.Math.Abs(span.Seconds), System.Math.Abs(span.Milliseconds));
		}

		[DebuggerStepThrough()]
		private static string GetString_SSMSC(TimeSpan span)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}{1:d1}.{2:d3}", span.TotalMilliseconds < 0 ? "-" : string.Empty, System.Math.Abs((((span.Days * 24 + span.Hours) * 60 + span.Minutes) * 60 + span.Seconds)), System.Math.Abs(span.Milliseconds));
		}
		#endregion

		#region Private fields
		/// <summary>
		/// GetStringViaDelegate indexes this array by the enum's integer value, so the order must
		/// stay HHMISS, HHMISSMSC, DDHHMISS, SSMSC to match values 0 to 3.
		/// </summary>
		private static readonly TimeSpanStringDelegate[] _timeSpanStringDelegates = {
			new TimeSpanStringDelegate(GetString_HHMISS), 
			new TimeSpanStringDelegate(GetString_HHMISSMSC), 
			new TimeSpanStringDelegate(GetString_DDHHMISS), 
			new TimeSpanStringDelegate(GetString_SSMSC)
			};
		#endregion
	}
}
