/*
 * Settable parameter entity for a tracepoint: a string Id and a string Value.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities
{
    public class SetTracepointCommandParameters : ISetTracepointCommandParameters
    {
        public string Id {get; set; }

        public string Value {get; set; }
    }
}
