/*
 * Holds one named option string, an optional child Regex for host matching, and a New or
 * Applicable state that TestOptionCollection changes between steps.
 */
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using System.Text.RegularExpressions;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities
{
    internal class TestOption
    {
        /// <summary>
        /// The defaults leave ChildRegex null, which the host-aware lookup treats as root-only, and
        /// set the state to New, which default lookups skip until the option is promoted.
        /// </summary>
        public TestOption(string optionName, string optionValue, Regex childRegex = null ,
                          OptionType optionType = OptionType.New)
        {
            Name        = optionName;
            Value       = optionValue;
            ChildRegex  = childRegex;
            OptionType  = optionType;
        }

        #region Public Properties

        public string Name { get; set; }

        public string Value { get; set; }

        public Regex ChildRegex { get; set; }

        public OptionType OptionType { get; set; }
        #endregion
    }
}
