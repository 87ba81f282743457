/*
 * Handles a POST to cp/setheaderall. Initialize parses the JSON body into a name, a value and an
 * optional child pattern, then Execute compiles the pattern and passes all three to the session's
 * SetHeaderAll. Execute reads only what Initialize stored, so until Initialize runs, all three are
 * null.
 */
using Autofac;
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Common.Shared.SafeRegex;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Commands
{
    [CommandMapping("POST", "cp/setheaderall")]
    internal class SetHeaderAllCommand : WebDriverCommand, ISetHeaderAllCommand
    {
        protected string Name { get; set; }

        protected string Value { get; set; }

        protected string ChildRegex { get; set; }

        public SetHeaderAllCommand(
            IWebDriverEntitySerializer entitySerializer, ILifetimeScope globalScope) : base(entitySerializer, globalScope) { }

        public override IWebDriverCommandResponse Execute(IWebDriverSession webDriverSession)
        {
            Regex childRegex = null;
            // A null pattern sends null to the session, while an empty string is still compiled.
            if (ChildRegex != null)
            {
                try
                {
                    childRegex = new Regex(ChildRegex);
                }
                catch (System.ArgumentException)
                {
                    // A pattern that fails to compile becomes an invalid-argument error that names
                    // ChildRegex, so no raw ArgumentException escapes.
                    throw new InvalidArgumentException(webDriverSession.ToString(), "ChildRegex");
                }
            }

            webDriverSession.SetHeaderAll(Name, Value, childRegex);

            return null;
        }

        public override void Initialize(string jsonCommandParameters)
        {
            // This uses the same parameter type as cp/setheader, so both routes accept the same
            // JSON fields.
            ISetHeaderCommandParameters parameters = base.EntitySerializer.Deserialize<ISetHeaderCommandParameters, SetHeaderCommandParameters>(jsonCommandParameters);
            Name = parameters.Name;
            Value = parameters.Value;
            ChildRegex = parameters.ChildRegex;
        }
    }
}
