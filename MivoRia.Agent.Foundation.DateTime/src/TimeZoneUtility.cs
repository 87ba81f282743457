/*
 * Derives local time-zone acronyms by uppercasing the first letter of each whitespace-separated
 * word in the daylight and standard names, and offers a fixed UTC acronym. Both local acronyms are
 * computed once when the type initializes and are returned unchanged by the properties.
 */
using System;
using System.Linq;

namespace MivoRia.Agent.Foundation.DateTime
{
    public static class TimeZoneUtility
    {
        public const string UtcTimeAcronym = "UTC";

        /// <summary>
        /// Example: "Central European Summer Time" splits into four words, giving "CEST".
        /// </summary>
        private static string _localTimeDaylightAcronym =
          TimeZoneInfo.Local.DaylightName
            .Split()
            .Select(e => e.Substring(0,1).ToUpperInvariant())
            .Aggregate((x, y) => x + y);

        private static string _localTimeStandardAcronym =
          TimeZoneInfo.Local.StandardName
            .Split()
            .Select(e => e.Substring(0,1).ToUpperInvariant())
            .Aggregate((x, y) => x + y);

        public static string LocalTimeDaylightAcronym
        {
            get { return _localTimeDaylightAcronym; }
        }

        public static string LocalTimeStandardAcronym
        {
            get { return _localTimeStandardAcronym; }
        }
    }
}
