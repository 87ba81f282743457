/*
 * Last-match lookups over a List<TestOption>. Names compare case-insensitively, FindLast makes the
 * most recently added match win, and no match yields null.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities
{
    internal static class TestOptionExtensions
    {
        /// <summary>
        /// Matches both the name and the exact OptionType; the default, Applicable, skips pending
        /// New entries.
        /// </summary>
        public static string GetOptionValue(this List<TestOption> testOptionsList, string optionName,
                                            OptionType optionType = OptionType.Applicable )
        {
            return testOptionsList.FindLast(option =>
                option.Name.Equals(optionName, StringComparison.InvariantCultureIgnoreCase) &&
                option.OptionType == optionType)?.Value;
        }

        /// <summary>
        /// Filters by host instead of by state: Root matches only options without a ChildRegex, and
        /// Child matches only those whose regex matches hostNameOrAddress.
        /// </summary>
        public static string GetOptionValue(this List<TestOption> testOptionsList, string optionName, HostLevel hostLevel, string hostNameOrAddress, OptionType optionType = OptionType.Applicable)
        {
            return testOptionsList.FindLast(option =>
                option.Name.Equals(optionName, StringComparison.InvariantCultureIgnoreCase) &&
                (hostLevel == HostLevel.Root ? option.ChildRegex == null : option.ChildRegex?.IsMatch(hostNameOrAddress) ?? false))?.Value;
        }

    }
}
