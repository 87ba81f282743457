/*
 * Gives a short time-zone label for a DateTime. UTC-kind values get the UTC constant; any other
 * kind gets the local zone's daylight or standard label. Both local labels are computed once in
 * the static constructor.
 */
namespace MivoRia.Common.Core.Utility
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Linq;
	using global::System.Text;

	public static class TimeZoneUtility
	{
		#region Public fields
		public const string UtcTimeAcronym = "UTC";
		#endregion

		#region Public properties
		#pragma warning disable 1591
		public static string LocalTimeDaylightAcronym { get { return _localTimeDaylightAcronym; } }

		public static string LocalTimeStandardAcronym { get { return _localTimeStandardAcronym; } }

		#endregion

		#region Public methods
		public static string GetTimeZoneAcronym(DateTime date)
		{
			if (date.Kind == DateTimeKind.Utc)
				return UtcTimeAcronym;
			// Local and Unspecified kinds both reach this line, and the daylight-saving check is
			// made against the local zone.
			return date.IsDaylightSavingTime() ? _localTimeDaylightAcronym : _localTimeStandardAcronym;
		}
		#endregion
		
		#region Private fields
		private static string _localTimeDaylightAcronym;
		private static string _localTimeStandardAcronym;
		#endregion

		static TimeZoneUtility()
		{
			// A zone name without whitespace is kept as is, while a name containing spaces is
			// shortened through StringUtility.Acronymize.
			_localTimeDaylightAcronym = TimeZoneInfo.Local.DaylightName.Count(char.IsWhiteSpace) == 0 ? TimeZoneInfo.Local.DaylightName : StringUtility.Acronymize(TimeZoneInfo.Local.DaylightName);
			_localTimeStandardAcronym = TimeZoneInfo.Local.StandardName.Count(char.IsWhiteSpace) == 0 ? TimeZoneInfo.Local.StandardName : StringUtility.Acronymize(TimeZoneInfo.Local.StandardName);
		}
	}
}
