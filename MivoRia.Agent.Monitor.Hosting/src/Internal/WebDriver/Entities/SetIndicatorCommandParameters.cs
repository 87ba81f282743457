/*
 * Settable parameter entity naming an indicator by Id and carrying a float Value.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities
{
    public class SetIndicatorCommandParameters : ISetIndicatorCommandParameters
    {
        public string Id { get; set; }
        public float Value { get; set; }
    }
}
