/*
 * Runs a DNS trace for each endpoint URL in the test by building a command line and passing it to
 * the base async execution. URLs whose host is a literal IP address are skipped, reported as
 * informational entries with code 0, and then removed from Test.TestUrls. Each launched URL gets
 * the next test instance number, counting up from the one passed in.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;

namespace MivoRia.Hawk.Agent.Service.Api.Actors
{
    public class ActorDnsTrace : ActorBase
    {
        public ActorDnsTrace(
            ITestMediator testOrchestrator,
            IHawkSyntheticNodeServiceConfig hawkSyntheticNodeServiceConfig,
            IErrorAccumulator errorAccumulator,
            ILoggerWrapper loggerWrapper,
            INetworkMediator networkMediator)
            : base(testOrchestrator, hawkSyntheticNodeServiceConfig, errorAccumulator, loggerWrapper, networkMediator)
        {
        }

        public override void ExecuteAsync(int testInstance = 0, string commandLine = "")
        {
            bool atLeastOnExecuted = false;
            var testUrls = Test.TestUrls;
            // Removal waits until after the loop, because changing the list during enumeration
            // would throw.
            List<string> removeList = new List<string>();
            foreach (string testUrl in testUrls)
            {
                // A relative or malformed URL throws here, and the exception is not caught in this
                // method.
                Uri uriResult = new Uri(testUrl);

                if (IPAddress.TryParse(uriResult.Host, out var ip))
                {
                    var error = new ErrorEntry
                    {
                        code = 0,
                        message = $"Found IP address {ip.ToString()}. No DNS trace test will be executed for this IP address."
                    };
                    ErrorAccumulator.Errors.Add(error);
                    Logger.Info(error, null);

                    removeList.Add(testUrl);

                    continue;
                }

                // Any commandLine passed in is discarded. The api_url ends in the execution id, a
                // slash and the instance, so instance 1 ends in /1.
                commandLine = " -monitor=10 -url=" + QuoteArgument(testUrl) +
                    $" -api_url={Program.ResultsUrl}" +
                    $"{Test.TestExecutionId.Value}/{testInstance.ToString()}";

                // The post-increment means the number in api_url matches the value passed to the
                // base. Example: starting at 0 with URLs a and b gives instances 0 and 1.
                base.ExecuteAsync(testInstance++, commandLine);
                atLeastOnExecuted = true;
            }

            foreach (string removeUrl in removeList)
            {
                Test.TestUrls.Remove(removeUrl);
            }

            // Also reached when TestUrls is empty.
            if(!atLeastOnExecuted)
            {
                var error = new ErrorEntry
                {
                    code = 0,
                    message = $"All of the endpoint URLs were IP addresses. No DNS trace tests were executed."
                };
                ErrorAccumulator.Errors.Add(error);
                Logger.Info(error, null);
            }
        }

        /// <summary>
        /// Wraps the value in double quotes. Backslashes directly before a quote are doubled, plus
        /// one more to escape the quote, and trailing backslashes are doubled before the closing
        /// quote. Other backslashes are kept. Example: a\"b becomes "a\\\"b" and c:\dir\ becomes
        /// "c:\dir\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var sb = new StringBuilder();
            sb.Append('"');
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }

                sb.Append(c);
                backslashes = 0;
            }

            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
