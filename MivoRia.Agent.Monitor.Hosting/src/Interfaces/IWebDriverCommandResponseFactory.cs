using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface IWebDriverCommandResponseFactory
    {
        /// <summary>
        /// isBinary marks the extracted value as encoded binary data rather than text.
        /// </summary>
        IWebDriverCommandResponse Create(string extractedValue, bool isBinary);

        /// <summary>
        /// Response for a created session, carrying its id and capabilities.
        /// </summary>
        IWebDriverCommandResponse Create(string sessionId, IWebDriverCapabilities capabilities);

        /// <summary>
        /// Response for a readiness query.
        /// </summary>
        IWebDriverCommandResponse Create(bool ready, string message);
    }
}
