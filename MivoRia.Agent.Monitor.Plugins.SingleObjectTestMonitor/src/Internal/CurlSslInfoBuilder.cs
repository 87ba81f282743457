/*
 * Keeps only the TLS handshake part of curl's verbose trace. Append runs a small state machine:
 * the first SSL data event starts capture, Text lines are kept while capture runs, and the first
 * outgoing header stops it for good. Kept lines go into the base builder's buffer, so ToString
 * scrubs the secrets from them. Clear resets both flags, letting the same instance follow another
 * transfer.
 */
using MivoRia.Agent.Monitor.Plugins.SecretsScrubber.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.CurlSharp;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal
{
    internal class CurlSslInfoBuilder : CurlVerboseLogBuilder, ICurlSslInfoBuilder
    {
        private readonly IList<CurlInfoType> _allowedTypes;
        private bool _headerOutStarted;
        private bool _tlsHandshakeStarted;

        public CurlSslInfoBuilder(IScrubber scrubber, IReadOnlyList<string> secrets) : base(scrubber, secrets)
        {
            _allowedTypes = new List<CurlInfoType> { CurlInfoType.SslDataIn, CurlInfoType.SslDataOut };
        }

        /// <summary>
        /// Example: Text before any SSL event is dropped; SslDataOut sets the start flag and is not
        /// logged itself; later Text lines are appended; the first HeaderOut sets the stop flag,
        /// after which Text is ignored. SSL data messages are never appended.
        /// </summary>
        public ICurlSslInfoBuilder Append(CurlInfoType infoType, string message)
        {
            if (IsSslHandshakeStarted(infoType))
                StartLogging();
            else if (IsHeaderOutStarted(infoType))
                StopLogging();
            else if (IsSslHandshakeText(infoType))
                LogMessage(message);

            return this;
        }

        public override ICurlLogBuilder Clear()
        {
            base.Clear();
            _headerOutStarted = false;
            _tlsHandshakeStarted = false;
            return this;
        }

        private bool IsHeaderOutStarted(CurlInfoType infoType)
        {
            return infoType == CurlInfoType.HeaderOut;
        }

        private bool IsSslHandshakeStarted(CurlInfoType infoType)
        {
            return !_tlsHandshakeStarted && _allowedTypes.Contains(infoType);
        }

        private bool IsSslHandshakeText(CurlInfoType infoType)
        {
            return _tlsHandshakeStarted && !_headerOutStarted && infoType == CurlInfoType.Text;
        }

        private void LogMessage(string message)
        {
            base.Append(message);
        }

        private void StartLogging()
        {
            _tlsHandshakeStarted = true;
        }

        private void StopLogging()
        {
            _headerOutStarted = true;
        }
    }
}
