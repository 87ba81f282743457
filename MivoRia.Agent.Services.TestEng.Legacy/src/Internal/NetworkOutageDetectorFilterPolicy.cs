/*
 * Holds configurable settings for filtering DNS trace TLD failures, each starting from a default
 * value. It overrides the base conversion hook so that properties found by reflection, whose names
 * end in "List" and whose type is IReadOnlyList<string>, are parsed from a comma-separated string.
 * Every other property goes to the base conversion. The set of list property names is built once,
 * when the type is initialized.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;

using System;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    /// <summary>
    /// Injectable policy implementation containing dynamically configurable policy settings.
    /// This class should be used instead of accessing the directly accessing the PolicyUtlity
    /// object since it is injectable and enables testing. 
    /// </summary>
    internal class NetworkOutageDetectorFilterPolicy : Policy, INetworkOutageDetectorFilterPolicy2
    {
        private static class Default
        {
            public const int DnsTraceTldServerMinimumFailureCount = 3;
            /// <summary>
            /// One static empty list is shared by every instance until configuration replaces it;
            /// it is exposed only as IReadOnlyList&lt;string&gt;.
            /// </summary>
            public static readonly List<string> DnsTraceTldHostIgnoreList = new List<string>();
        }

        private static readonly char[] CsvListItemsDelimiter = new[] { ',' };

        /// <summary>
        /// Only public instance properties declared directly on this exact type are scanned,
        /// because typeof and DeclaredOnly are used, so list properties added in a derived class
        /// are not parsed as lists.
        /// </summary>
        private static readonly ISet<string> ListPropertyNamesSet = GetPolicyListPropertyNamesSet();

        /// <summary>
        /// Implements INetworkOutageDetectorFilterPolicy.DnsTraceTldServerMinimumFailureCount and INetworkOutageDetectorFilterPolicy2.DnsTraceTldServerMinimumFailureCount
        /// </summary>
        public int DnsTraceTldServerMinimumFailureCount { get; protected set; } = Default.DnsTraceTldServerMinimumFailureCount;

        /// <summary>
        /// Implements INetworkOutageDetectorFilterPolicy.DnsTraceTldHostIgnoreList and INetworkOutageDetectorFilterPolicy2.DnsTraceTldHostIgnoreList
        /// </summary>
        public IReadOnlyList<string> DnsTraceTldHostIgnoreList { get; protected set; } = Default.DnsTraceTldHostIgnoreList;

        public NetworkOutageDetectorFilterPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary, string sectionNameOverride = null)
            : base(systemPolicy, policyDictionary, sectionNameOverride)
        {
        }

        protected override (bool Success, object ConvertedValue, string FailureDetails) TryConvertConfigSettingToPolicyPropertyType(string propName, Type propType, string value)
        {
            return ListPropertyNamesSet.Contains(propName)
                ? TryConvertConfigSettingToStringList(propName, propType, value)
                : base.TryConvertConfigSettingToPolicyPropertyType(propName, propType, value);
        }

        protected virtual (bool success, object convertedValue, string reason) TryConvertConfigSettingToStringList(string propName, Type propType, string value)
        {
            // A null value is treated as empty. For example, " a.com, ,b.com ," becomes ["a.com",
            // "b.com"], because empty pieces are dropped both before and after trimming.
            var convertedValue = (value ?? string.Empty)
                .Split(CsvListItemsDelimiter, System.StringSplitOptions.RemoveEmptyEntries)
                    .Select(entry_ => entry_.Trim())
                    .Where(entry_ => !string.IsNullOrEmpty(entry_))
                    .ToArray();

            // An empty or whitespace-only setting reports failure with a null reason. The string[]
            // returned satisfies IReadOnlyList<string>.
            return (convertedValue.Any(), convertedValue, null);
        }

        protected static ISet<string> GetPolicyListPropertyNamesSet()
        {
            var properties = typeof(NetworkOutageDetectorFilterPolicy).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
            // Name matching is ordinal and case-sensitive, so "list" in lower case would not
            // match.
            var listPropertyNames = properties
                .Where(propInfo => (propInfo.Name.EndsWith("List", StringComparison.Ordinal) && (propInfo.PropertyType == typeof(IReadOnlyList<string>))))
                .Select(propInfo => propInfo.Name);
            
            return new HashSet<string>(listPropertyNames);
        }
    }
}
