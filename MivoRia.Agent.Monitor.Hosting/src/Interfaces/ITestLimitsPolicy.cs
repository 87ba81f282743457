/*
 * Sets limits on the byte length of an extract macro and on regex pattern length, plus a regex
 * timeout measured in milliseconds.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface ITestLimitsPolicy
    {
        int MaxExtractMacroByteLength
        {
            get;
        }

        int MaxRegexPatternLength
        {
            get;
        }

        Milliseconds RegexTimeout
        {
            get;
        }
    }
}
