/*
 * Handles the POST cp/setindicator command. Initialize reads an indicator id and a float value
 * from the JSON parameters, and Execute passes them to the session's SetIndicator and returns no
 * response object.
 */
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Commands
{
    [CommandMapping("POST", "cp/setindicator")]
    internal class SetIndicatorCommand : WebDriverCommand, ISetIndicatorCommand
    {
        public SetIndicatorCommand(IWebDriverEntitySerializer entitySerializer)
            : base(entitySerializer)
        {
        }

        protected string Id { get; set; }

        protected float Value { get; set; }

        public override IWebDriverCommandResponse Execute(IWebDriverSession webDriverSession)
        {
            // Initialize must run first; otherwise Id is null and Value is 0.
            webDriverSession.SetIndicator(Id, Value);
            return null;
        }

        public override void Initialize(string jsonCommandParameters)
        {
            var parameters = EntitySerializer.Deserialize<ISetIndicatorCommandParameters, SetIndicatorCommandParameters>
                (jsonCommandParameters);

            Id = parameters.Id;
            Value = parameters.Value;
        }
    }
}
