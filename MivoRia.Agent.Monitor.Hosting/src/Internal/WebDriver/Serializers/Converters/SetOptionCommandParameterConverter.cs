/*
 * Creation converter for set-option parameters. It fixes the interface and entity types and passes
 * the lifetime scope to the generic base, which checks that the two types match.
 */
using Autofac;
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Serializers.Converters
{
    internal class SetOptionCommandParameterConverter : WebDriverEntityJsonConverter<ISetOptionCommandParameters, SetOptionCommandParameters>
    {
        public SetOptionCommandParameterConverter(ILifetimeScope globalScope) : base(globalScope)
        {
        }
    }
}
