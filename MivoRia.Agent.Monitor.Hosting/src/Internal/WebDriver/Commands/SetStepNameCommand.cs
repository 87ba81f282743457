/*
 * Handles the POST cp/setstepname command. Initialize reads a single step name from the JSON
 * parameters, and Execute passes it to the session's SetStepName and returns no response object.
 */
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Commands
{
    [CommandMapping("POST", "cp/setstepname")]
    internal class SetStepNameCommand : WebDriverCommand, ISetStepNameCommand
    {
        public SetStepNameCommand(IWebDriverEntitySerializer entitySerializer)
            : base(entitySerializer)
        {
        }

        protected string Value { get; set; }

        public override IWebDriverCommandResponse Execute(IWebDriverSession webDriverSession)
        {
            // Value is still null if Execute runs before Initialize.
            webDriverSession.SetStepName(Value);
            return null;
        }

        public override void Initialize(string jsonCommandParameters)
        {
            var parameters = EntitySerializer.Deserialize<ISetStepNameParameters, SetStepNameParameters>
                (jsonCommandParameters);

            Value = parameters.Value;
        }
    }
}
