/*
 * Gathers curl verbose log text in memory unchanged and scrubs it only when it is read: both
 * ToString overloads pass the raw text through IScrubber together with the secret list given at
 * construction. Append, Clear and Length are virtual, so a subclass such as CurlSslInfoBuilder can
 * filter what reaches the buffer.
 */
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using System;
using System.Collections.Generic;
using System.Text;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal
{
    internal class CurlVerboseLogBuilder : ICurlLogBuilder
    {
        private readonly StringBuilder _curlLog;
        private readonly IScrubber _scrubber;
        private readonly IReadOnlyList<string> _secrets;

        public CurlVerboseLogBuilder(IScrubber scrubber, IReadOnlyList<string> secrets = null)
        {
            // The scrubber is required; secrets may be null and are passed to ScrubData exactly as
            // given.
            _scrubber = scrubber ?? throw new ArgumentNullException(nameof(scrubber));
            _secrets = secrets;
            _curlLog = new StringBuilder();
        }

        public virtual int Length => _curlLog.Length;

        public virtual ICurlLogBuilder Append(string message)
        {
            _curlLog.Append(message);
            return this;
        }

        public virtual ICurlLogBuilder Clear()
        {
            _curlLog.Clear();
            return this;
        }

        public override string ToString()
        {
            return GetScrubbedData(_curlLog.ToString());
        }

        /// <summary>
        /// Indexes refer to the raw, unscrubbed buffer, and Length counts raw characters, so the
        /// scrubbed text returned may differ in length from the length asked for.
        /// </summary>
        public string ToString(int startIndex, int length)
        {
            var value = _curlLog.ToString(startIndex, length);
            return GetScrubbedData(value);
        }

        private string GetScrubbedData(string plainData)
        {
            return _scrubber.ScrubData(plainData, _secrets);
        }
    }
}
