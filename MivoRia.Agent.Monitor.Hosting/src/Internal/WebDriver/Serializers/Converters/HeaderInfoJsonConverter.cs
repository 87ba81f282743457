/*
 * Binds IHeaderInfo to the concrete HeaderInfo for JSON, delegating all work to the shared base
 * converter with the global lifetime scope.
 */
using Autofac;
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Serializers.Converters;

internal class HeaderInfoJsonConverter : WebDriverEntityJsonConverter<IHeaderInfo, HeaderInfo>
{
    public HeaderInfoJsonConverter(ILifetimeScope globalScope) : base(globalScope)
    {
    }
}
