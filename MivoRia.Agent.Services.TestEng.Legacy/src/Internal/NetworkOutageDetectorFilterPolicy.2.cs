/*
 * Supplies the outage filter's settings, a minimum count of failing top-level servers and a host
 * ignore list, with defaults used until configuration overrides them. The Policy base class calls
 * TryConvertConfigSettingToPolicyPropertyType for each setting. Names in a set built once by
 * reflection are parsed here as comma-separated lists, and all other names go to the base
 * conversion.
 */
namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using MivoRia.Agent.Foundation.Policy;
    using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;

    internal class NetworkOutageDetectorFilterPolicy : Policy, INetworkOutageDetectorFilterPolicy2
    {
        private static readonly char[] CsvListItemsDelimiter = new[] { ',' };

        /// <summary>
        /// Built in the static initializer from this class's own public properties. With the
        /// properties shown, it holds just DnsTraceTldHostIgnoreList.
        /// </summary>
        private static readonly ISet<string> ListPropertyNamesSet = GetPolicyListPropertyNamesSet();

        public NetworkOutageDetectorFilterPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary, string sectionNameOverride = null)
            : base(systemPolicy, policyDictionary, sectionNameOverride)
        {
        }

        /// <summary>
        /// An outage is declared when at least this many timeouts remain after ignored hosts are
        /// removed.
        /// </summary>
        public int DnsTraceTldServerMinimumFailureCount { get; protected set; } = Default.DnsTraceTldServerMinimumFailureCount;

        public IReadOnlyList<string> DnsTraceTldHostIgnoreList { get; protected set; } = Default.DnsTraceTldHostIgnoreList;

        protected override (bool TryConvertValue, object TypeCorrectedValue, string ErrorMessage) TryConvertConfigSettingToPolicyPropertyType(string propName, Type propType, string value)
        {
            if (ListPropertyNamesSet.Contains(propName))
            {
                return this.TryConvertConfigSettingToStringList(propName, propType, value);
            }

            return base.TryConvertConfigSettingToPolicyPropertyType(propName, propType, value);
        }

        protected virtual (bool TryConvertValue, object TypeCorrectedValue, string ErrorMessage) TryConvertConfigSettingToStringList(string propName, Type propType, string value)
        {
            // Note: Technically this will work with any base IEnumerable, one could go so far as to generalize this to TryConvertConfigSettingToEnumerable<TEnumerable, TElement>...
            string[] typeCorrectedValue =
                (value ?? string.Empty)
                .Split(CsvListItemsDelimiter, StringSplitOptions.RemoveEmptyEntries)
                .Select(entry_ => entry_.Trim())
                .Where(entry_ => !string.IsNullOrEmpty(entry_))
                .ToArray();

            // Entries are trimmed and blanks dropped, so " a, ,b " becomes ["a","b"]. A null,
            // empty or all-blank value gives an empty array and reports the conversion as failed.
            return (typeCorrectedValue.Any(), typeCorrectedValue, null);
        }

        /// <summary>
        /// Answers a list of all property names that have List in their name.
        /// We use this to cache which properties are configured via CSV that will be converted to IEnumerable`string.
        /// </summary>
        /// <returns>Set of List Property.</returns>
        protected static ISet<string> GetPolicyListPropertyNamesSet()
        {
            // DeclaredOnly limits the search to properties declared on this class. A new list
            // setting is picked up only if its name ends in List (ordinal, case-sensitive) and its
            // type is exactly IReadOnlyList<string>.
            PropertyInfo[] propInfoList = typeof(NetworkOutageDetectorFilterPolicy).GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);
            IEnumerable<string> regexConfigPropertyList = propInfoList.Where(propInfo => propInfo.Name.EndsWith("List", System.StringComparison.Ordinal) && propInfo.PropertyType == typeof(IReadOnlyList<string>)).Select(propInfo => propInfo.Name);
            return new HashSet<string>(regexConfigPropertyList);
        }

        private static class Default
        {
            public const int DnsTraceTldServerMinimumFailureCount = 3;

            public static readonly List<string> DnsTraceTldHostIgnoreList = new();
        }
    }
}
