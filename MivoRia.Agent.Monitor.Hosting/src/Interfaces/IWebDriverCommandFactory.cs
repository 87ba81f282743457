using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    /// <summary>
    /// Resolves a WebDriver command object from its command identifier.
    /// </summary>
    public interface IWebDriverCommandFactory
    {
        IWebDriverCommand CreateById(string commandId);
    }
}
