/*
 * Answers GET status with a fixed reply built by the injected response factory. It reads no
 * parameters and ignores the session.
 */
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Commands
{
    [CommandMapping("GET", "status")]
    internal class StatusCommand : WebDriverCommand, IStatusCommand
    {
        protected IWebDriverCommandResponseFactory WebDriverCommandResponseFactory;

        public StatusCommand(IWebDriverEntitySerializer entitySerializer, IWebDriverCommandResponseFactory webDriverCommandResponseFactory) : base(entitySerializer)
        {
            WebDriverCommandResponseFactory = webDriverCommandResponseFactory;
        }

        public override IWebDriverCommandResponse? Execute(IWebDriverSession webDriverSession)
        {
            // The same true flag and text go to the factory on every call, so the reply never
            // depends on session state.
            var response = WebDriverCommandResponseFactory.Create(true, "Mivoria Plugin Test Monitor System");
            return response;
        }

        /// <summary>
        /// Left empty because a status request has no parameters to read.
        /// </summary>
        public override void Initialize(string jsonCommandParameters)
        {
        }
    }
}
