/*
 * Handles the POST url command. It stores a URL, and optionally TestMonitorId, and on Execute
 * sends the session to that address. An absolute URL is used as it is; anything else is rebuilt
 * with TestMonitorId as its scheme. Execute returns no response object.
 */
using System;
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Commands
{
    [CommandMapping("POST", "url")]
    internal class NavigateToCommand : WebDriverCommand, INavigateToCommand2
    {
        public NavigateToCommand(IWebDriverEntitySerializer entitySerializer)
            : base(entitySerializer)
        {
        }

        protected string Url { get; set; }

        protected string TestMonitorId { get; set; }

        /// <summary>
        /// Parses the JSON first and then sets TestMonitorId. The single-argument Initialize leaves
        /// TestMonitorId unset.
        /// </summary>
        public void Initialize(string jsonCommandParameters, string testMonitorId)
        {
            Initialize(jsonCommandParameters);
            TestMonitorId = testMonitorId;
        }

        public void Initialize(INavigateToCommandParameters navigateToCommandParameters, string testMonitorId)
        {
            Url = navigateToCommandParameters.Url;
            TestMonitorId = testMonitorId;
        }

        public override IWebDriverCommandResponse Execute(IWebDriverSession webDriverSession)
        {
            try
            {
                Uri uri;
                var isValidUrl = Uri.TryCreate(Url, UriKind.Absolute, out uri);

                if (isValidUrl)
                {
                    webDriverSession.Get(uri);
                }
                else
                {
                    uri = new Uri($"{TestMonitorId}://{Url}");
                    webDriverSession.Get(uri);
                }

                return null;
            }
            catch (InvalidArgumentException)
            {
                // An invalid argument reported by the session is rethrown naming Url and carrying
                // the session's string form.
                throw new InvalidArgumentException(webDriverSession.ToString(), nameof(Url));
            }
            catch (FatalPluginMonitorException)
            {
                // These catch clauses must stay above the general catch, which would otherwise
                // wrap them into UnknownErrorException.
                throw;
            }
            catch (WebDriverCommandException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Diagnostic wrapper: include a clear message plus the original exception's full details (type + stack trace)
                var sessionInfo = webDriverSession.ToString();
                var diagnosticMessage =
                    $"NavigateToCommand.Execute failed. Url='{Url ?? "<null>"}', TestMonitorId='{TestMonitorId ?? "<null>"}'. " +
                    $"Exception details:{Environment.NewLine}{ex}";

                throw new UnknownErrorException(sessionInfo, diagnosticMessage);
            }
        }

        public override void Initialize(string jsonCommandParameters)
        {
            var parameters = EntitySerializer.Deserialize<INavigateToCommandParameters, NavigateToCommandParameters>(jsonCommandParameters);
            Url = parameters.Url;
        }
    }
}
