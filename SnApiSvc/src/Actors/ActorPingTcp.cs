/*
 * Lets a TCP ping test take an optional attempt count, then starts one run per test URL through
 * the base actor, with monitor value 11 on each command line.
 */
using System;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;

namespace MivoRia.Hawk.Agent.Service.Api.Actors
{
    public class ActorPingTcp : ActorBase
    {
        public ActorPingTcp(ITestMediator testOrchestrator, IHawkSyntheticNodeServiceConfig hawkSyntheticNodeServiceConfig, IErrorAccumulator errorAccumulator, ILoggerWrapper loggerWrapper, INetworkMediator networkMediator)
        : base(testOrchestrator, hawkSyntheticNodeServiceConfig, errorAccumulator, loggerWrapper, networkMediator)
        { }

        /// <summary>
        /// Without pingAttempts the result is false and no error is added. Otherwise the text must
        /// be an integer within 0 to 255. For example, "10" sets -ping_attempts=10, while "-1" or
        /// "1000" produce a 400 entry and leave the option unset.
        /// </summary>
        public override bool ValidateParameters()
        {
            bool valid = false;
            int pingCount = 0;
            string pingAttempts = null;
            if (Test.Parameters.TryGetValue("pingAttempts", out pingAttempts))
            {
                if ((Int32.TryParse(pingAttempts, out pingCount) == true)
                    && ((pingCount >= 0) & (pingCount <= Byte.MaxValue)))
                {
                    AdditionalCommandLineOptions = String.Format("-ping_attempts={0}", pingCount);
                    valid = true;
                }
                if (!valid)
                {
                    ErrorAccumulator.Errors.Add(new ErrorEntry { code = 400, message = String.Format("{0} the pingAttempts value must be between {1} and {2}", nameof(ValidateParameters), Byte.MinValue, Byte.MaxValue) });
                }
            }
            return valid;
        }

        /// <summary>
        /// The instance passed to the base and the one written into api_url are the same value,
        /// because the post-increment applies only after the call. Starting at 0, three URLs report
        /// as 0, 1 and 2.
        /// </summary>
        public override void ExecuteAsync(int testInstance = 0, string commandLine = "")
        {
           
            foreach (var testUrl in Test.TestUrls)
            {
                commandLine = " -monitor=11 -url=" + testUrl +
                    String.Format(" -api_url={0}{1}/{2}", Program.ResultsUrl, Test.TestExecutionId.Value, testInstance.ToString());
                    base.ExecuteAsync(testInstance++, commandLine);
            }
        }
    }
}
