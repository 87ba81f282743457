/*
 * Concrete options entity with no members of its own; it is the TEntity used by
 * WebDriverMivoriaMonitorOptionsConverter.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities
{
    public class WebDriverMivoriaMonitorOptions : IWebDriverMivoriaMonitorOptions
    {
        public WebDriverMivoriaMonitorOptions()
        {
        }
    }
}
