/*
 * Thrown when the RAI client cannot reach or read from the BGP source; the test session reports it
 * as cannot-connect.
 */
using System;

namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Exceptions
{
    public class BgpConnectionErrorException : Exception
    {
        public BgpConnectionErrorException(string message) : base(message)
        {
        }

        public BgpConnectionErrorException()
        {
        }
    }
}
