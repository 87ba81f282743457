/*
 * Holds the fields both header commands read from their JSON body: the header name, the header
 * value and the child pattern text.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities
{
    internal class SetHeaderCommandParameters : ISetHeaderCommandParameters
    {
        public SetHeaderCommandParameters() { }

        public string Name { get; set; }

        public string Value { get; set; }

        public string ChildRegex { get; set; }
    }
}
