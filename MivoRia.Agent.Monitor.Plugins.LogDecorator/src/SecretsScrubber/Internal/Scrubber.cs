using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Internal
{
    /// <summary>
    /// Replaces the secrets, longest first so a secret inside another is not left half masked. A
    /// replacement that times out masks the whole text rather than logging it unmasked.
    /// </summary>
    internal class Scrubber : IScrubber
    {
        /// <summary>
        /// A fixed-length mask keeps a secret's length out of the log.
        /// </summary>
        private const string Mask = "*****";

        private readonly TimeSpan _regexTimeout;
        private readonly ILog _log;

        public Scrubber(Milliseconds regexTimeout, ILoggerServices loggerServices)
        {
            // Each replacement gets the whole timeout on its own.
            _regexTimeout = TimeSpan.FromMilliseconds((double)regexTimeout);
            _log = loggerServices?.GetLogger(GetType()) ?? throw new ArgumentNullException(nameof(loggerServices));
        }

        public string ScrubData(string data, IReadOnlyList<string> secrets)
        {
            // Null or empty data and a null list come back unchanged.
            if (string.IsNullOrEmpty(data) || secrets == null)
                return data;

            // Empty secrets are dropped because an empty pattern matches at every position.
            // Longest first: with "abc" and "abcdef", "xabcdefx" becomes "x*****x"; shortest first
            // would leave "x*****defx".
            foreach (var secret in secrets.Where(s => !string.IsNullOrEmpty(s)).OrderByDescending(s => s.Length))
            {
                try
                {
                    // Escaping makes regex characters in a secret match literally.
                    data = Regex.Replace(data, Regex.Escape(secret), Mask, RegexOptions.None, _regexTimeout);
                }
                catch (RegexMatchTimeoutException e)
                {
                    _log.Debug($"{nameof(Scrubber)}.{nameof(ScrubData)} - masking timed out after {_regexTimeout}", e);
                    return Mask;
                }
            }

            return data;
        }
    }
}
