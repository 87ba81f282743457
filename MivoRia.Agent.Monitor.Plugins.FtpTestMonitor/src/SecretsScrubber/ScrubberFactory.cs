using System.Text.RegularExpressions;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

// The plug-ins' secrets scrubber (library MivoRia.Agent.Monitor.Plugins.SecretsScrubber, absent from
// the tree; also called by 037 and 070): masks the test's secrets in text before it is logged.
namespace MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Interfaces
{
    internal interface IScrubber
    {
        string ScrubData(string data, IReadOnlyList<string> secrets);
    }
}

namespace MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Factories
{
    internal static class ScrubberFactory
    {
        public static IScrubber Create(Milliseconds regexTimeout, ILoggerServices loggerServices)
            => new Scrubber(TimeSpan.FromMilliseconds((double)regexTimeout), loggerServices.GetLogger(typeof(Scrubber)));

        private sealed class Scrubber(TimeSpan regexTimeout, ILog log) : IScrubber
        {
            private const string Mask = "*****";

            /// <summary>Every occurrence of each non-empty secret (any case) becomes *****; on a regex timeout nothing of the text is kept.</summary>
            public string ScrubData(string data, IReadOnlyList<string> secrets)
            {
                if (string.IsNullOrEmpty(data) || secrets == null)
                    return data;
                try
                {
                    foreach (var secret in secrets.Where(s => !string.IsNullOrEmpty(s)).OrderByDescending(s => s.Length))
                        data = Regex.Replace(data, Regex.Escape(secret), Mask, RegexOptions.IgnoreCase, regexTimeout);
                    return data;
                }
                catch (RegexMatchTimeoutException ex)
                {
                    log.Warn("Scrubbing timed out; the text is withheld.", ex);
                    return Mask;
                }
            }
        }
    }
}
