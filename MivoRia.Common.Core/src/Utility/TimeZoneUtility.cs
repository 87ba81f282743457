using System;
using System.Linq;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// Utility class for getting time zone related information
    /// </summary>
    public static class TimeZoneUtility
    {
        #region Fields

        /// <summary>
        /// This is the time zone acronym if the local standard name has white spaces, otherwise it's the local standard name.
        /// </summary>
        private static string _localTimeStandardAcronym =
            (Enumerable.Count(TimeZoneInfo.Local.StandardName, Char.IsWhiteSpace) == 0)
            ? TimeZoneInfo.Local.StandardName
            : StringUtility.Acronymize(TimeZoneInfo.Local.StandardName);

        /// <summary>
        /// This is the time zone acronym if the local daylight time's standard name has white spaces, otherwise it's the local daylight standard name.
        /// </summary>
        private static string _localTimeDaylightAcronym =
            (Enumerable.Count(TimeZoneInfo.Local.DaylightName, Char.IsWhiteSpace) == 0)
            ? TimeZoneInfo.Local.DaylightName
            : StringUtility.Acronymize(TimeZoneInfo.Local.DaylightName);
        #endregion

        #region Constants

        /// <summary>
        /// Returned for any DateTime whose Kind is Utc, whatever the local zone.
        /// </summary>
        public const string UtcTimeAcronym = "UTC";

        #endregion

        #region Properties

        /// <summary>
        /// This property gets the local daylight savings zone acronym.
        /// </summary>
        public static string LocalTimeDaylightAcronym
        {
            get { return _localTimeDaylightAcronym; }
        }

        /// <summary>
        /// This property gets the local standard zone acronym.
        /// </summary>
        public static string LocalTimeStandardAcronym
        {
            get { return _localTimeStandardAcronym; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// This method gets the acronym for the supplied/specified date's timezone.
        /// </summary>
        public static string GetTimeZoneAcronym(DateTime date)
        {
            // Unspecified kinds fall through and are treated as local time.
            if (date.Kind == DateTimeKind.Utc)
            {
                return UtcTimeAcronym;
            }
            else if (date.IsDaylightSavingTime())
            {
                // Both acronyms are computed once at type load, so a change to the machine's time
                // zone while running is not seen.
                return _localTimeDaylightAcronym;
            }
            else
            {
                return _localTimeStandardAcronym;
            }
        }
        #endregion

    }
}
