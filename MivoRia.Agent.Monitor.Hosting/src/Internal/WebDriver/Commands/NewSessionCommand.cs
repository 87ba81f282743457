/*
 * Handles the POST session command. Initialize records the desired capabilities and builds the
 * monitor capabilities from the test object and proxy settings. Execute initializes the session
 * with those capabilities, applies the test's request headers and returns the session id with the
 * desired capabilities. The generic Initialize overloads check and store the test and proxy
 * objects before building capabilities, because MonitorCapabilitiesFactory.Create reads them. The
 * single-argument Initialize uses whatever Test and ProxySettings already hold.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;
using MivoRia.Common.Shared.SafeRegex;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Commands
{
    [CommandMapping("POST", "session")]
    internal class NewSessionCommand : WebDriverCommand, INewSessionCommand2
    {
        public NewSessionCommand(
            IWebDriverEntitySerializer entitySerializer,
            ITestMonitorCapabilitiesFactory monitorCapabilitiesFactory,
            IWebDriverCommandResponseFactory webDriverCommandResponseFactory) : base(entitySerializer)
        {
            MonitorCapabilitiesFactory = monitorCapabilitiesFactory;
            WebDriverCommandResponseFactory = webDriverCommandResponseFactory;
        }

        /// <summary>
        /// Indexed by a header's RequestHeaderTypeId. A null entry, or an index outside the table,
        /// means the header supplies its own name through HeaderName.
        /// </summary>
        protected static readonly string[] HeaderNames = new string[]
        {
            null,
            "User-Agent",
            "Accept",
            "Accept-Encoding",
            "Accept-Language",
            "Accept-Charset",
            "Cookie",
            "Cache-Control",
            "Connection",
            "Pragma",
            "Referer",
            null,
            "Host",
            "request-override",
            "dns-override",
            "request-block",
            "request-delay",
            "dns-resolver-override"
        };

        protected IWebDriverCapabilities DesiredCapabilities { get; private set; }

        protected ITestMonitorCapabilities MonitorCapabilities { get; private set; }

        protected ITestMonitorCapabilitiesFactory MonitorCapabilitiesFactory { get; }

        protected IWebDriverCommandResponseFactory WebDriverCommandResponseFactory { get; }

        protected IBaseTest Test { get; private set; }

        protected IProxySettings ProxySettings { get; private set; }

        /// <summary>
        /// This is null until Initialize sets DesiredCapabilities.
        /// </summary>
        public string MonitorSchemeId => DesiredCapabilities?.BrowserName;

        public void Initialize<T, P>(string jsonCommandParameters, T testObj, P proxySettings) where T : class where P : class
        {
            SetupInitialize(testObj, proxySettings);
            Initialize(jsonCommandParameters);
        }

        public void Initialize<T, P>(INewSessionCommandParameters sessionCommandParameters, T testObj, P proxySettings)
            where T : class
            where P : class
        {
            SetupInitialize(testObj, proxySettings);
            DesiredCapabilities = sessionCommandParameters.DesiredCapabilities;
            MonitorCapabilities = MonitorCapabilitiesFactory.Create(Test, ProxySettings);
        }

        public override IWebDriverCommandResponse Execute(IWebDriverSession webDriverSession)
        {
            webDriverSession.Initialize(MonitorCapabilities);

            // Headers are applied only after the session is initialized, and only when the test
            // has at least one.
            if (Test?.Test.RequestHeaders?.Any() == true)
                SetHeaders(webDriverSession);

            var sessionId = webDriverSession.SessionId.ToString();
            var result = WebDriverCommandResponseFactory.Create(sessionId, DesiredCapabilities);

            return result;
        }

        public override void Initialize(string jsonCommandParameters)
        {
            // Test and ProxySettings must already be set for the monitor capabilities to include
            // them.
            var sessionCommandParameters = EntitySerializer.Deserialize<INewSessionCommandParameters, NewSessionCommandParameters>(jsonCommandParameters);
            DesiredCapabilities = sessionCommandParameters.DesiredCapabilities;
            MonitorCapabilities = MonitorCapabilitiesFactory.Create(Test, ProxySettings);
        }

        /// <summary>
        /// For each header: type id 1 gives User-Agent from the table. Type id 11, whose entry is
        /// null, or an id past the end such as 40, falls back to HeaderName. An empty resulting
        /// name skips the header. A non-empty ChildHostPattern is compiled as a Singleline regex
        /// and passed along; otherwise null is passed.
        /// </summary>
        protected void SetHeaders(IWebDriverSession webDriverSession)
        {
            foreach (var header in Test.Test.RequestHeaders)
            {
                Regex childHostPattern = !string.IsNullOrEmpty(header.ChildHostPattern)
                                            ? new Regex(header.ChildHostPattern, RegexOptions.Singleline)
                                            : null;

                var headerNameIndex = (int)header.RequestHeaderTypeId;
                string headerName = null;
                if (headerNameIndex >= 0 && headerNameIndex < HeaderNames.Length)
                {
                    headerName = HeaderNames[headerNameIndex];
                }

                if (headerName == null)
                {
                    headerName = header.HeaderName;
                }

                if (!string.IsNullOrEmpty(headerName))
                    webDriverSession.SetHeaderAll(headerName, header.RequestValue, childHostPattern);
            }
        }
        
        /// <summary>
        /// Null arguments are accepted and leave Test or ProxySettings null. A non-null argument of
        /// the wrong type throws ArgumentException before either property is changed.
        /// </summary>
        private void SetupInitialize<T, P>(T testObj, P proxySettings) where T : class where P : class
        {
            if (testObj != null && !(testObj is IBaseTest))
                throw new ArgumentException($"unexpected type {testObj.GetType()} passed", nameof(testObj));

            if (proxySettings != null && !(proxySettings is IProxySettings))
                throw new ArgumentException($"unexpected type {proxySettings.GetType()} passed", nameof(proxySettings));

            this.Test = testObj as IBaseTest;
            this.ProxySettings = proxySettings as IProxySettings;
        }
    }
}
