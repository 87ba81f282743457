/*
 * Immutable status result that reports whether the service is ready, together with a message.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities
{
    internal class StatusCommandResponse : IStatusCommandResponse
    {
        public bool Ready { get; }
        public string Message { get; }

        /// <summary>
        /// The readiness flag comes first and the message second; both are stored unchanged.
        /// </summary>
        public StatusCommandResponse(bool ready, string message)
        {
            Ready = ready;
            Message = message;
        }
    }
}
