/*
 * Settable parameter entity for starting a step: its name and a flag to skip creating it.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities
{
    public class StartStepCommandParameters : IStartStepCommandParameters
    {
        public StartStepCommandParameters()
        {
        }

        public string StepName {get; set; }
        public bool SkipStepCreation {get; set; }
    }
}
