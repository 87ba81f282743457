/*
 * Produces the parameter object for a WebDriver navigate-to command.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface INavigateToCommandParametersFactory
    {
        INavigateToCommandParameters Create();
    }
}
