/*
 * Runs a TCP traceroute test by starting one run per test URL through the base actor, with monitor
 * value 29.
 */
using System;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;

namespace MivoRia.Hawk.Agent.Service.Api.Actors
{
    public class ActorTracerouteTcp : ActorBase
    {
        public ActorTracerouteTcp(ITestMediator testOrchestrator,IHawkSyntheticNodeServiceConfig hawkSyntheticNodeServiceConfig, IErrorAccumulator errorAccumulator, ILoggerWrapper loggerWrapper, INetworkMediator networkMediator)
        : base(testOrchestrator, hawkSyntheticNodeServiceConfig, errorAccumulator, loggerWrapper, networkMediator)
        { }

        /// <summary>
        /// Each run's api_url ends with ResultsUrl, then the execution id, then the instance
        /// number. For execution 7 starting at 0, the second URL reports under 7/1.
        /// </summary>
        public override void ExecuteAsync(int testInstance = 0, string commandLine = "")
        {
            //
            // Run the test
            //
            foreach (var url in Test.TestUrls)
            {
                commandLine = 
                    " -monitor=29 -url=" + url +
                    String.Format(" -api_url={0}{1}/{2}", Program.ResultsUrl, Test.TestExecutionId.Value, testInstance.ToString());
                base.ExecuteAsync(testInstance++, commandLine);
            }
        }
    }
}
