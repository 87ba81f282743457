/*
 * Loads SMS configurations as a feed, attaches the active notification phone numbers to them, and
 * picks which configuration should send to a given recipient. DoAssociatedQueries adds every
 * active NotificationPhoneNumber row to each loaded configuration. After a pass that did no
 * writing, DoPostWork caches the dictionary values and the default configuration.
 * GetTwilioFromNumber reads only that cache, so it returns null until DoPostWork has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederSmsConfigurationJob : FeederGenericJob<int, FeederSmsConfiguration, SmsConfiguration>
    {
        /// <summary>
        /// Removes whitespace, hyphens and parentheses but keeps digits and a plus sign, so "(12)
        /// 345-678" becomes "12345678" before any pattern test.
        /// </summary>
        private static readonly Regex sanitizePhoneNumberRegex = new Regex(@"(\s|-|\(|\))", RegexOptions.Compiled);

        /// <summary>
        /// The entries are tried in this order, from strictest to loosest: pattern with country,
        /// pattern with any country, country with no pattern, then any configuration without a
        /// pattern. A false flag passes null to FindMatchingConfiguration, which drops the country
        /// test, or for the number admits only configurations without a pattern.
        /// </summary>
        private static (bool Number, bool Country) [] MatchConditions = new[]
        {
            (true, true), (true, false), (false, true), (false, false)
        };

        public const string ClassName = "FeederSmsConfigurationJob";
        private List<FeederSmsConfiguration> _listConfiguration;

        public static FeederSmsConfigurationJob Instance
        {
            get;
            private set;
        }

        public FeederSmsConfiguration DefaultConfiguration
        {
            get;
            private set;
        }

        public override FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed =>
            FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic;

        public FeederSmsConfigurationJob() : base(false)
        {
            AllowDeletedItemFeeds = false;
        }

        protected override void DoPostWork(bool didWriting)
        {
            if (!didWriting)
            {
                _listConfiguration = GetDictionaryValuesList();

                // Null when no configuration lacks both a country code and a pattern.
                // GetTwilioFromNumber never consults this property.
                DefaultConfiguration = _listConfiguration.FirstOrDefault(f =>
                    string.IsNullOrEmpty(f.CountryCode) && string.IsNullOrEmpty(f.ToNumberPattern));
            }

            return;
        }

        protected override void DoAssociatedQueries()
        {
            // With no loaded configurations, no database context is opened.
            if ((_list?.Count ?? 0) == 0)
            {
                return;
            }

            var context = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);

            // The query runs only when the loop enumerates it, and every configuration receives
            // the same full set of active numbers.
            var notificationPhoneNumbers =
                context.NotificationPhoneNumber.Where(n =>
                    n.StatusTypeId == (int)MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableStatusType.Active);

            foreach (var notificationPhoneNumber in notificationPhoneNumbers)
            {
                foreach (var smsConfiguration in _list)
                {
                    smsConfiguration.AddPhoneNumber(notificationPhoneNumber);
                }
            }
        }

        /// <summary>
        /// Returns the first match from the _listConfiguration, or null if an SMS configuration is not found.
        /// </summary>
        /// <param name="countryCode"></param>
        /// <param name="toPhoneNumber"></param>
        /// <returns></returns>
        public FeederSmsConfiguration GetTwilioFromNumber(string countryCode, string toPhoneNumber)
        {
            FeederSmsConfiguration ret = null;

            var listConfigs = _listConfiguration;

            if (listConfigs == null || listConfigs.Count == 0)
            {
                return ret;
            }

            // Only non-empty numbers are sanitized. An empty string is still not null, so the
            // search tests it against patterns rather than treating it as absent.
            if (!string.IsNullOrEmpty(toPhoneNumber))
            {
                toPhoneNumber = sanitizePhoneNumberRegex.Replace(toPhoneNumber, string.Empty);
            }

            foreach (var matchCondition in MatchConditions)
            {
                var number = matchCondition.Number;
                var country = matchCondition.Country;

                ret = FindMatchingConfiguration(listConfigs,
                    number ? toPhoneNumber : null,
                    country ? countryCode : null);

                if (ret is not null)
                {
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Example with configurations A (country X, pattern ^1), B (country X, no pattern) and C
        /// (no country, no pattern), in that order: number "999" with country X fails A's pattern
        /// in the first two passes and returns B in the third. With country Y, the fourth pass
        /// returns B, ahead of C, because list order decides.
        /// </summary>
        private FeederSmsConfiguration FindMatchingConfiguration(List<FeederSmsConfiguration> listConfigs, string numberToPatternMatch, string matchCountryCode)
        {
            foreach (var cfg in listConfigs)
            {
                // A null country matches every configuration. Otherwise the test is an exact,
                // case-sensitive string match, so null and empty country codes do not match each
                // other.
                if (cfg.CountryCode == matchCountryCode || matchCountryCode == null)
                {
                    // A configuration with no pattern matches only when no number is being
                    // matched. When a pattern exists, it is tested against the number, and a null
                    // number does not match it.
                    if (cfg.ToNumberPatternRegex == null ? numberToPatternMatch == null : numberToPatternMatch != null && cfg.ToNumberPatternRegex.IsMatch(numberToPatternMatch))
                    {
                        return cfg;
                    }
                }
            }

            return null;
        }
    }
}
