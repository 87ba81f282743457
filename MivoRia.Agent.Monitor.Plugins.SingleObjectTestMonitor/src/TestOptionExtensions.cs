/*
 * Finds the first option in a list whose name matches case-insensitively and returns its value, or
 * null when none matches.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    internal static class TestOptionExtensions
    {
        public static string GetOptionValue(this List<TestOption> testOptionsList, string optionName)
        {
            var testOption = testOptionsList.Find(
                option => option.Name.Equals(optionName, StringComparison.InvariantCultureIgnoreCase));

            if (testOption != null)
            {
                return testOption.Value;
            }

            return null;
        }

        public static string GetOptionValue(this List<TestOption> testOptionsList, string optionName,
            HostLevel hostLevel, string hostNameOrAddress)
        {
            // Root-URL lookups accept only options without a pattern. Other levels need a pattern
            // that matches hostNameOrAddress, so an unscoped option never applies to redirection
            // hosts. For example, the pattern ^cdn\. matches "cdn.host" at redirection level but
            // is ignored at root level.
            var testOption = testOptionsList.Find(
                option => option.Name.Equals(optionName, StringComparison.InvariantCultureIgnoreCase) &&
                          (hostLevel == HostLevel.RootUrlHost
                              ? option.ChildRegex == null
                              : option.ChildRegex?.IsMatch(hostNameOrAddress) ?? false));

            if (testOption != null)
            {
                return testOption.Value;
            }

            return null;
        }
    }
}
