/*
 * Handles a DELETE on the session path by telling the session to delete itself. The command takes
 * no parameters and has no response body.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Commands
{
    [CommandMapping("DELETE", "session")]
    internal class DeleteSessionCommand : WebDriverCommand, IDeleteSessionCommand
    {
        public DeleteSessionCommand(IWebDriverEntitySerializer entitySerializer)
            : base(entitySerializer)
        {
        }

        public override IWebDriverCommandResponse Execute(IWebDriverSession webDriverSession)
        {
            webDriverSession.DeleteSession();
            // Returns null instead of a response object, because deleting the session produces no
            // result to send back.
            return null;
        }

        /// <summary>
        /// Left empty because this command reads nothing from its JSON parameters.
        /// </summary>
        public override void Initialize(string jsonCommandParameters)
        {
        }
    }
}
