/*
 * Abstract base for this plugin's exceptions, carrying an integer error code alongside the
 * message.
 */
using System;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Exceptions
{
    internal abstract class CustomException : ApplicationException
    {
        public int ErrorCode { get; }

        public CustomException(string message, int code)
            : base(message)
        {
            ErrorCode = code;
        }
    }
}
