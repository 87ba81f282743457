/*
 * Lets JSON for INewSessionCommandParameters be read as NewSessionCommandParameters, passing the
 * global lifetime scope to the shared WebDriver entity converter base.
 */
using Autofac;
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Serializers.Converters
{
    internal class NewSessionCommandParametersConverter : WebDriverEntityJsonConverter<INewSessionCommandParameters, NewSessionCommandParameters>
    {
        public NewSessionCommandParametersConverter(ILifetimeScope globalScope) : base(globalScope)
        {
        }
    }
}
