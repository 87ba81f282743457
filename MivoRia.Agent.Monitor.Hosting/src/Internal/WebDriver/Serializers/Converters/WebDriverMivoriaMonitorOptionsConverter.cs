/*
 * Creation converter for the monitor options inside capabilities. It pairs the options interface
 * with its concrete entity and passes the lifetime scope to the generic base.
 */
using Autofac;
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Serializers.Converters
{
    internal class WebDriverMivoriaMonitorOptionsConverter : WebDriverEntityJsonConverter<IWebDriverMivoriaMonitorOptions, WebDriverMivoriaMonitorOptions>
    {
        public WebDriverMivoriaMonitorOptionsConverter(ILifetimeScope globalScope) : base(globalScope)
        {
        }
    }
}
