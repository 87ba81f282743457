/*
 * Serves POST cp/startstep. Initialize reads the step name and the skip flag from the JSON body,
 * and Execute passes both to the session's AddStep. Without Initialize, Execute sends a null name
 * and false.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Commands
{
    [CommandMapping("POST", "cp/startstep")]
    internal class StartStepCommand : WebDriverCommand, IStartStepCommand
    {
        protected string StepName { get; set; }
        protected bool SkipStepCreation { get; set; }

        public StartStepCommand(IWebDriverEntitySerializer entitySerializer) : base(entitySerializer) { }

        public override IWebDriverCommandResponse? Execute(IWebDriverSession webDriverSession)
        {
            // The flag is passed on as it is; AddStep on the session decides what skipping means.
            webDriverSession.AddStep(StepName, SkipStepCreation);
            return null;
        }

        public override void Initialize(string jsonCommandParameters)
        {
            var parameters = EntitySerializer.Deserialize<IStartStepCommandParameters, Entities.StartStepCommandParameters>(jsonCommandParameters);
            StepName = parameters.StepName;
            SkipStepCreation = parameters.SkipStepCreation;
        }
    }
}
