/*
 * Lets an ICMP ping test take an optional attempt count, then starts one run per test URL through
 * the base actor, with monitor value 8 on each command line.
 */
using System;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;

namespace MivoRia.Hawk.Agent.Service.Api.Actors
{
    public class ActorPingIcmp : ActorBase
    {
        public ActorPingIcmp(ITestMediator testOrchestrator, IHawkSyntheticNodeServiceConfig hawkSyntheticNodeServiceConfig, IErrorAccumulator errorAccumulator, ILoggerWrapper loggerWrapper, INetworkMediator networkMediator)
        : base(testOrchestrator, hawkSyntheticNodeServiceConfig, errorAccumulator, loggerWrapper, networkMediator)
        { }

        /// <summary>
        /// A missing pingAttempts returns false and records nothing. A present value must parse as
        /// an integer from 0 to 255, the byte range, to become the option. For example, "4" gives
        /// -ping_attempts=4, while "256" or "four" add a 400 entry.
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
        /// Each URL gets its own instance number, which is passed to the base and placed at the end
        /// of api_url after the execution id. The first URL uses the starting value and each later
        /// URL one more.
        /// </summary>
        public override void ExecuteAsync(int testInstance = 0, string commandLine = "")
        {
            foreach (var testUrl in Test.TestUrls)
            {
                commandLine = " -monitor=8 -url=" + testUrl +
                    String.Format(" -api_url={0}{1}/{2}", Program.ResultsUrl, Test.TestExecutionId.Value, testInstance.ToString());
                    base.ExecuteAsync(testInstance++, commandLine);
            }
        }
    }
}
