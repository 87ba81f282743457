using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    /// <summary>
    /// Produces fresh, empty WebDriver capabilities objects.
    /// </summary>
    public interface IWebDriverCapabilitiesFactory
    {
        IWebDriverCapabilities Create();
    }
}
