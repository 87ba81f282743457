/*
 * Checks the pingAttempts test parameter and turns it into an extra command-line option, then runs
 * the base actor once per test URL. Each run gets its own instance number, which also appears in
 * its results path. ValidateParameters sets AdditionalCommandLineOptions only when the value
 * passes.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;

namespace MivoRia.Hawk.Agent.Service.Api.Actors
{
    public class ActorPingUdp : ActorBase
    {
        public ActorPingUdp(ITestMediator testOrchestrator, IHawkSyntheticNodeServiceConfig hawkSyntheticNodeServiceConfig, IErrorAccumulator errorAccumulator, ILoggerWrapper loggerWrapper, INetworkMediator networkMediator) : base(testOrchestrator, hawkSyntheticNodeServiceConfig, errorAccumulator, loggerWrapper, networkMediator)
        {
        }

        public override bool ValidateParameters()
        {
            var validationSucceeded = false;
            var pingAttempts = 0;
            // If the pingAttempts key is absent, the method returns false and records no error.
            if (Test.Parameters.TryGetValue(nameof(pingAttempts), out var attempt))
            {
                // Accepts whole numbers from 0 to 255 inclusive: "3" gives -ping_attempts=3, while
                // "256", "-1" or "abc" fall through to the 400 error below.
                if (int.TryParse(attempt, out pingAttempts) && pingAttempts >= byte.MinValue && pingAttempts <= byte.MaxValue)
                {
                    AdditionalCommandLineOptions = $"-ping_attempts={pingAttempts}";
                    validationSucceeded = true;
                }
                if (!validationSucceeded)
                {
                    ErrorAccumulator.Errors.Add(new ErrorEntry()
                    {
                        code = 400,
                        message = $"{nameof(ValidateParameters)} the {nameof(pingAttempts)} value must be between {byte.MinValue} and {byte.MaxValue}",
                    });
                }
            }

            return validationSucceeded;
        }

        public override void ExecuteAsync(int testInstance = 0, string commandLine = "")
        {
            foreach (var url in Test.TestUrls)
            {
                // The command line is rebuilt on each pass, so any value passed in is discarded,
                // and the results path uses testInstance before it is incremented.
                commandLine = $" -monitor=11 -url={url} -api_url={Program.ResultsUrl}{Test.TestExecutionId.Value}/{testInstance}";
                // The post-increment passes the current number to the base run, so starting at 0
                // with two URLs gives instances 0 and 1, each matching its results path.
                base.ExecuteAsync(testInstance++, commandLine);
            }
        }
    }
}
