/*
 * Holds three limits for test execution: the largest extract macro in bytes, the longest regex
 * pattern, and a regex timeout. Each is a property that starts at its constant in Default.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Monitor.Hosting.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Internal
{
    internal class TestLimitsPolicy : Policy, ITestLimitsPolicy
    {
        /// <summary>
        /// Starts at 1024 * 1024 = 1,048,576 bytes. The setters are protected, so only this type or
        /// a type derived from it can change a limit directly.
        /// </summary>
        public int MaxExtractMacroByteLength { get; protected set; } = Default.MaxExtractMacroByteLength;

        public int MaxRegexPatternLength { get; protected set; } = Default.MaxRegexPatternLength;

        /// <summary>
        /// Starts at 5000 milliseconds, which is five seconds. MaxRegexPatternLength starts at 4 *
        /// 1024 = 4096.
        /// </summary>
        public Milliseconds RegexTimeout { get; protected set; } = Default.RegexTimeout;

        // Constructors
        public TestLimitsPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary)
        {
        }

        // Private types
        private static class Default
        {
            // Fields
            public const int MaxExtractMacroByteLength = 1024 * 1024;

            public const int MaxRegexPatternLength = 4 * 1024;
            public static readonly Milliseconds RegexTimeout = new Milliseconds(5000);
        }
    }
}
