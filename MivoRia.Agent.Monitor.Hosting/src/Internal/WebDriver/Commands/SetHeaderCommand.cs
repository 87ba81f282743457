/*
 * Handles a POST to cp/setheader the same way as cp/setheaderall, but ends in the session's
 * SetHeader instead of SetHeaderAll. Initialize stores the parsed name, value and optional child
 * pattern. Execute compiles the pattern, if there is one, and hands all three to the session.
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
    [CommandMapping("POST", "cp/setheader")]
    internal class SetHeaderCommand : WebDriverCommand, ISetHeaderCommand
    {
        protected string Name { get; set; }

        protected string Value { get; set; }

        protected string ChildRegex { get; set; }

        public SetHeaderCommand(IWebDriverEntitySerializer entitySerializer, ILifetimeScope globalScope) :
            base(entitySerializer, globalScope) { }

        public override IWebDriverCommandResponse Execute(IWebDriverSession webDriverSession)
        {
            Regex childRegex = null;
            if (ChildRegex != null)
            {
                try
                {
                    childRegex = new Regex(ChildRegex);
                }
                catch (System.ArgumentException)
                {
                    // A pattern that fails to compile is rethrown as an invalid-argument error,
                    // keyed to the session's string form and the ChildRegex field.
                    throw new InvalidArgumentException(webDriverSession.ToString(), "ChildRegex");
                }
            }

            webDriverSession.SetHeader(Name, Value, childRegex);

            // The command always returns null and builds no response entity.
            return null;
        }

        public override void Initialize(string jsonCommandParameters)
        {
            // Name and Value are copied as given, including null, and are not checked here.
            ISetHeaderCommandParameters parameters = base.EntitySerializer.Deserialize<ISetHeaderCommandParameters, SetHeaderCommandParameters>(jsonCommandParameters);
            Name = parameters.Name;
            Value = parameters.Value;
            ChildRegex = parameters.ChildRegex;
        }
    }
}
