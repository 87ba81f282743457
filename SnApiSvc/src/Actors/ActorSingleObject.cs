/*
 * Runs a single-object test. For each test URL it builds a command line with monitor value 2, the
 * URL and a results address, and hands it to the base actor. No parameter validation is overridden
 * here.
 */
using System;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;

namespace MivoRia.Hawk.Agent.Service.Api.Actors
{
    public class ActorSingleObject : ActorBase
    {
        public ActorSingleObject(ITestMediator testOrchestrator, IHawkSyntheticNodeServiceConfig hawkSyntheticNodeServiceConfig, IErrorAccumulator errorAccumulator, ILoggerWrapper loggerWrapper, INetworkMediator networkMediator)
        : base(testOrchestrator, hawkSyntheticNodeServiceConfig, errorAccumulator, loggerWrapper, networkMediator)
        { }

        /// <summary>
        /// The instance number rises by one per URL, starting from the value passed in.
        /// </summary>
        public override void ExecuteAsync(int testInstance = 0, string commandLine = "")
        {
            foreach (var testUrl in Test.TestUrls)
            {
                commandLine =
                   " -monitor=2 -url=" + testUrl + String.Format(" -api_url={0}{1}/{2}", Program.ResultsUrl, Test.TestExecutionId.Value, testInstance.ToString());

                base.ExecuteAsync(testInstance++, commandLine);
            }
        }
    }
}
