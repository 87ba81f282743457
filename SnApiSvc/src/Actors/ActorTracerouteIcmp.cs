/*
 * Runs the base actor once for each test URL, building a command line that carries the URL and a
 * results path ending in a per-URL instance number.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;

namespace MivoRia.Hawk.Agent.Service.Api.Actors
{
    public class ActorTracerouteIcmp : ActorBase
    {
        public ActorTracerouteIcmp(ITestMediator testOrchestrator, IHawkSyntheticNodeServiceConfig hawkSyntheticNodeServiceConfig, IErrorAccumulator errorAccumulator, ILoggerWrapper loggerWrapper, INetworkMediator networkMediator) : base(testOrchestrator, hawkSyntheticNodeServiceConfig, errorAccumulator, loggerWrapper, networkMediator)
        {
        }
        public override void ExecuteAsync(int testInstance = 0, string commandLine = "")
        {
            foreach (var url in Test.TestUrls)
            {
                // The incoming commandLine is overwritten here, and the path uses testInstance
                // before the post-increment below advances it.
                commandLine = $" -monitor=9 -url={url} -api_url={Program.ResultsUrl}{Test.TestExecutionId.Value}/{testInstance}";
                base.ExecuteAsync(testInstance++, commandLine);
            }
        }
    }
}
