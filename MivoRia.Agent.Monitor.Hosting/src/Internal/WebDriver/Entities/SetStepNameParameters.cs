/*
 * Settable parameter entity that carries a single string Value for the step-name command.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities
{
    internal class SetStepNameParameters : ISetStepNameParameters
    {
        public SetStepNameParameters()
        {
        }

        #region ISetStepNameParameters

        public string Value {get; set;}

        #endregion /*ISetStepNameParameters*/
    }
}
