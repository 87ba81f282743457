/*
 * Handles the POST cp/setoptionall command. Initialize reads a name and value, using the same
 * parameter type as SetOptionCommand. Execute forwards them to the session's SetOptionAll with
 * null as the third argument and returns no response object.
 */
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Commands
{
    [CommandMapping("POST", "cp/setoptionall")]
    internal class SetOptionAllCommand : WebDriverCommand, ISetOptionAllCommand
    {
        public SetOptionAllCommand(IWebDriverEntitySerializer entitySerializer)
            : base(entitySerializer)
        {
        }

        protected string Name { get; set; }

        protected string Value { get; set; }

        public override IWebDriverCommandResponse Execute(IWebDriverSession webDriverSession)
        {
            // Initialize must run first; before it, both Name and Value are null.
            webDriverSession.SetOptionAll(Name, Value, null);
            return null;
        }

        public override void Initialize(string jsonCommandParameters)
        {
            var parameters = EntitySerializer.Deserialize<ISetOptionCommandParameters, SetOptionCommandParameters>
                (jsonCommandParameters);

            Name = parameters.Name;
            Value = parameters.Value;
        }
    }
}
