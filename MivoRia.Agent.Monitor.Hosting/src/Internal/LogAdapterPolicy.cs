/*
 * Holds the per-line length limit and truncation suffix that LogAdapter reads, with initialisers
 * giving 1024 characters and "..."; the setters are private, so outside this class the values are
 * read-only.
 */
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Monitor.Hosting.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Internal
{
    internal class LogAdapterPolicy : Policy, ILogAdapterPolicy
    {
        private static class Default
        {
            public const int LogLineLength = 1024;
            public const string TruncationSuffix = "...";
        }

        public LogAdapterPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary,  null)
        {
        }

		public int MaxLogLineLength { get; private set; } = LogAdapterPolicy.Default.LogLineLength;

		public string TruncationSuffix { get; private set; } = LogAdapterPolicy.Default.TruncationSuffix;
    }
}
