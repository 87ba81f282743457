/*
 * Serves POST cp/settracepoint. Initialize reads Id and Value from the JSON body, and Execute
 * hands them to the session's SetTracepoint. Initialize has to run first, or Execute passes null
 * for both values.
 */
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Commands
{
    [CommandMapping("POST", "cp/settracepoint")]
    internal class SetTracepointCommand : WebDriverCommand, ISetTracepointCommand
    {
        protected string Id { get; set; }
        protected string Value { get; set; }

        public SetTracepointCommand(IWebDriverEntitySerializer entitySerializer) : base(entitySerializer) { }

        public override IWebDriverCommandResponse? Execute(IWebDriverSession webDriverSession)
        {
            webDriverSession.SetTracepoint(Id, Value);
            // Returns null, so this command builds no response object of its own.
            return null;
        }

        public override void Initialize(string jsonCommandParameters)
        {
            // The serializer is given both the parameter interface and the Entities class to read
            // the JSON into.
            var parameters = EntitySerializer.Deserialize<ISetTracepointCommandParameters, Entities.SetTracepointCommandParameters>(jsonCommandParameters);
            Id = parameters.Id;
            Value = parameters.Value;
        }
    }
}
