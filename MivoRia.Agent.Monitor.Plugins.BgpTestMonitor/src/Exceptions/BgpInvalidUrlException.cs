/*
 * Thrown before any network call when the test id is empty or no source URL is set; reported as
 * invalid-url-failure.
 */
using System;

namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Exceptions
{
    public class BgpInvalidUrlException : Exception
    {
        public BgpInvalidUrlException(string message): base(message)
        {
        }

        public BgpInvalidUrlException()
        {
        }
    }
}
