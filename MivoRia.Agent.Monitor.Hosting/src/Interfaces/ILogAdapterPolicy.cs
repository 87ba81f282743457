/*
 * Supplies the maximum log line length and the suffix appended to a line that has been truncated.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface ILogAdapterPolicy
    {
        [PolicyDescription("This policy defines the truncation suffix to append at the end of a truncated log line")]
        string TruncationSuffix { get; }

        [PolicyDescription("This policy defines the maximum length of a log line")]
        int MaxLogLineLength { get; }
    }
}
