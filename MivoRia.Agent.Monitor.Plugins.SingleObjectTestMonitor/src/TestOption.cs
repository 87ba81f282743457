/*
 * Holds one named test option value and an optional host pattern. The lookup extensions treat a
 * null pattern as root-URL scope.
 */
using System.Text.RegularExpressions;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    internal class TestOption
    {
        public TestOption(string optionName, string optionValue, Regex childRegex = null)
        {
            Name = optionName;
            Value = optionValue;
            ChildRegex = childRegex;
        }

        public string Name { get; set; }
        public string Value { get; set; }
        public Regex ChildRegex { get; set; }
    }
}
