/*
 * Extends the emulated web test with a user agent, given both as free text and as an
 * AvailableUserAgentType, and an attached ITestHar; the explicit IEmulatedPlusTestMutable members
 * forward to the same properties.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class EmulatedPlusTest : EmulatedTest, IEmulatedPlusTest, IEmulatedPlusTestMutable
    {
        public string UserAgentString { get; set; }

        public AvailableUserAgentType UserAgentType { get; set; }

        /// <summary>
        /// Holds the assigned ITestHar reference itself, so later edits to that object show through
        /// this test.
        /// </summary>
        public ITestHar MiniHar { get; set; }

        #region Implementation of IEmulatedPlusTestMutable

        string IEmulatedPlusTestMutable.UserAgentString
        {
            get => UserAgentString;
            set => UserAgentString = value;
        }

        AvailableUserAgentType IEmulatedPlusTestMutable.UserAgentType
        {
            get => UserAgentType;
            set => UserAgentType = value;
        }

        ITestHar IEmulatedPlusTestMutable.MiniHar
        {
            get => MiniHar;
            set => MiniHar = value;
        }
        #endregion
    }
}
