/*
 * Thrown when a BGP source reply cannot be parsed; the test session reports it as an unknown
 * failure.
 */
using System;

namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Exceptions
{
    internal class BgpInternalException: Exception
    {
        public BgpInternalException()
        {
        }

        public BgpInternalException(string message) : base(message)
        {
        }
    }
}
