/*
 * Immutable new-session result that pairs the session identifier with the capabilities, both fixed
 * at construction.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities
{
    internal class NewSessionCommandResponse : INewSessionCommandResponse
    {
        public string SessionId { get; }
        public IWebDriverCapabilities Capabilities { get; }

        /// <summary>
        /// Stores both arguments as given; null values are not checked here.
        /// </summary>
        public NewSessionCommandResponse(string sessionId, IWebDriverCapabilities capabilities)
        {
            SessionId = sessionId;
            Capabilities = capabilities;
        }
    }
}
