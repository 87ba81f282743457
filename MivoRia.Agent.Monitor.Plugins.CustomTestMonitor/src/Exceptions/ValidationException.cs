/*
 * Validation failure exception; the message-only constructor sets the error code to 0.
 */
namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Exceptions
{
    internal class ValidationException : CustomException
    {
        public ValidationException(string message)
            : this(message, 0)
        {
        }

        public ValidationException(string message, int code)
            : base(message, code)
        {
        }
    }
}
