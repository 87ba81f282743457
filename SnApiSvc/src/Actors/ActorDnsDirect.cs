/*
 * Checks the DNS server that a DNS direct test receives in its post_data parameter and turns it
 * into a command-line option, then starts one run per test URL through the base actor.
 * ValidateParameters stores the chosen server in AdditionalCommandLineOptions. ExecuteAsync builds
 * a command line for each URL and hands it to base.ExecuteAsync. It skips every URL whose host is
 * already an IP address and then removes those URLs from Test.TestUrls.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;

namespace MivoRia.Hawk.Agent.Service.Api.Actors
{
    public class ActorDnsDirect : ActorBase
    {
        public ActorDnsDirect(ITestMediator testOrchestrator,IHawkSyntheticNodeServiceConfig hawkSyntheticNodeServiceConfig, IErrorAccumulator errorAccumulator, ILoggerWrapper loggerWrapper, INetworkMediator networkMediator)
        : base(testOrchestrator, hawkSyntheticNodeServiceConfig, errorAccumulator, loggerWrapper, networkMediator)
        { }

        /// <summary>
        /// Returns false and records nothing when post_data is absent. The alias
        /// cp_host_dns_primary is replaced by the configured primary DNS server, and any other
        /// value must parse as an IP address. The address is written back in its standard text
        /// form, so post_data "0:0:0:0:0:0:0:1" gives "-post_data ::1".
        /// </summary>
        public override bool ValidateParameters()
        {
            bool valid = false;
            if (Test.Parameters.ContainsKey("post_data"))
            {
                IPAddress dynamicAddress = null;
                if (Test.Parameters["post_data"] == "cp_host_dns_primary")
                {
                    dynamicAddress = IPAddress.Parse(HawkSyntheticNodeServiceConfig.PrimaryDnsServer);
                }
                else if(IPAddress.TryParse(Test.Parameters["post_data"], out dynamicAddress))
                {
                    switch (dynamicAddress.AddressFamily)
                    {
                        case System.Net.Sockets.AddressFamily.InterNetwork:
                        case System.Net.Sockets.AddressFamily.InterNetworkV6:
                            break;
                        default:
                            ErrorEntry ee = new ErrorEntry { code = 0, message = "The parameter post_data=\"" + Test.Parameters["post_data"] + "\"is not valid." };
                            ErrorAccumulator.Errors.Add(ee);
                            Logger.Error(ee);
                            break;
                    }

                }
                // A null address means the value was neither the alias nor a parseable address, so
                // it falls through to the 400 error below.
                if (dynamicAddress != null)
                {
                    AdditionalCommandLineOptions = "-post_data " + dynamicAddress.ToString();
                    valid = true;
                }
                if (!valid)
                {
                    ErrorEntry ee = new ErrorEntry { code = 400, message = "The parameter post_data=\"" + Test.Parameters["post_data"] + "\"is not valid." };
                    ErrorAccumulator.Errors.Add(ee);
                    Logger.Error(ee);
                }
            }
            return valid;
        }

        /// <summary>
        /// Instance numbers advance only for URLs that are actually run. With URLs for a host name,
        /// an IP and another host name, the two runs get instances 0 and 1, and their api_url
        /// values end with the execution id followed by /0 and /1.
        /// </summary>
        public override void ExecuteAsync(int testInstance = 0, string commandLine = "")
        {
            //
            // Run the test
            //
            var executeTest = false;
            var skippedUrls = new List<string>();

            foreach (var testUrl in Test.TestUrls)
            {
                //Url should be valid Uri since we validated at Validate stage
                var testUri = new Uri(testUrl);

                IPAddress ipAddressAsTestUrl;
                // Only the host part is parsed, so a URL whose host is a literal address is
                // skipped, because a DNS test has no name to resolve there.
                if(IPAddress.TryParse(testUri.Host, out ipAddressAsTestUrl)) 
                {
                    //We should skip testing this host because it's IP address. 
                    var ee = new ErrorEntry { code = 0, message = "Found IP address " + ipAddressAsTestUrl.ToString() + ". No DNS direct test will be executed for this IP address." };
                    ErrorAccumulator.Errors.Add(ee);
                    Logger.Info(ee);
                    skippedUrls.Add(testUrl);
                    continue;
                }

                commandLine =
                   " -monitor=13 -url=" + testUrl + String.Format(" -api_url={0}{1}/{2}", Program.ResultsUrl, Test.TestExecutionId.Value, testInstance.ToString());
                base.ExecuteAsync(testInstance++, commandLine);

                executeTest = true;
            }
            // Remove IP addresses from TestUrls for accurate SendFailed in the case where all URLs are IPs and no actual tests are run.
            foreach (var url in skippedUrls)
            {
                // Removal waits until after the loop because the foreach above is enumerating
                // Test.TestUrls.
                Test.TestUrls.Remove(url);
            }
            // Also reached when Test.TestUrls is empty, since nothing sets executeTest in that
            // case.
            if(!executeTest)
            {
                var ee = new ErrorEntry { code = 0, message = "All of the endpoint URLs were IP addresses. No DNS direct tests were executed." };
                ErrorAccumulator.Errors.Add(ee);
                Logger.Info(ee);
            }
        }
    }
}
