/*
 * Creation converter for session capabilities. It supplies the interface and entity types to the
 * generic base, and its constructor fails if the entity does not implement the interface.
 */
using Autofac;
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Serializers.Converters
{
    internal class WebDriverCapabilitiesConverter : WebDriverEntityJsonConverter<IWebDriverCapabilities, WebDriverCapabilities>
    {
        public WebDriverCapabilitiesConverter(ILifetimeScope globalScope) : base(globalScope)
        {
        }
    }
}
