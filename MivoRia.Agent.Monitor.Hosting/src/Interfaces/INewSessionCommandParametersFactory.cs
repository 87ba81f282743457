/*
 * Produces the parameter object for a WebDriver new-session command.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface INewSessionCommandParametersFactory
    {
        INewSessionCommandParameters Create();
    }
}
