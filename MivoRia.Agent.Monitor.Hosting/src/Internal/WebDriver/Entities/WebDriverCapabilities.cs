/*
 * Mutable data holder for session capabilities. It exposes the same ten values through a read
 * interface and through IWebDriverCapabilitiesMutable. The public auto-properties are the only
 * storage. Each explicit mutable member forwards its getter and setter to the public property of
 * the same name, so a write through either view is visible through the other. The nullable
 * booleans let a capability missing from the JSON stay null instead of defaulting to false.
 * LanbeRaOptions is typed as the options interface, and WebDriverMivoriaMonitorOptionsConverter
 * supplies those instances during deserialization.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities
{
    internal class WebDriverCapabilities : IWebDriverCapabilities, IWebDriverCapabilitiesMutable
    {
        public WebDriverCapabilities() 
        {
        }

        #region IWebDriverCapabilities

        public string BrowserName { get; set; }

        public string BrowserVersion { get; set; }

        public string PlatformName { get; set; }

        /// <summary>
        /// Null means the value was not given, which is different from an explicit false.
        /// </summary>
        public bool? AcceptInsecureCerts { get; set; }

        public string PageLoadStrategy { get; set; }

        public IWebDriverProxyConfiguration Proxy { get; set; }

        public bool? SetWindowRect { get; set; }

        public IWebDriverSessionTimeoutsConfiguration Timeouts { get; set; }

        public string UnhandledPromptBehavior { get; set; }

        /// <summary>
        /// Both interfaces declare this member under this name, so renaming it here would break the
        /// explicit forwarding member below.
        /// </summary>
        public IWebDriverMivoriaMonitorOptions LanbeRaOptions { get; set; }
        
        #endregion /* IWebDriverCapabilities */

        #region IWebDriverCapabilitiesMutable

        /// <summary>
        /// Each member below only forwards to its public counterpart, so adding a capability means
        /// adding it in both regions.
        /// </summary>
        string IWebDriverCapabilitiesMutable.BrowserName
        {
            get => BrowserName;
            set => BrowserName = value;
        }

        string IWebDriverCapabilitiesMutable.BrowserVersion
        {
            get => BrowserVersion;
            set => BrowserVersion = value;
        }
        
        string IWebDriverCapabilitiesMutable.PlatformName
        {
            get => PlatformName;
            set => PlatformName = value;
        }

        bool? IWebDriverCapabilitiesMutable.AcceptInsecureCerts
        {
            get => AcceptInsecureCerts;
            set => AcceptInsecureCerts = value;
        }

        string IWebDriverCapabilitiesMutable.PageLoadStrategy
        {
            get => PageLoadStrategy;
            set => PageLoadStrategy = value;
        }

        IWebDriverProxyConfiguration IWebDriverCapabilitiesMutable.Proxy
        {
            get => Proxy;
            set => Proxy = value;
        }

        bool? IWebDriverCapabilitiesMutable.SetWindowRect
        {
            get => SetWindowRect;
            set => SetWindowRect = value;
        }

        IWebDriverSessionTimeoutsConfiguration IWebDriverCapabilitiesMutable.Timeouts
        {
            get => Timeouts;
            set => Timeouts = value;
        }

        string IWebDriverCapabilitiesMutable.UnhandledPromptBehavior
        {
            get => UnhandledPromptBehavior;
            set => UnhandledPromptBehavior = value;
        }

        IWebDriverMivoriaMonitorOptions IWebDriverCapabilitiesMutable.LanbeRaOptions
        {
            get => LanbeRaOptions;
            set => LanbeRaOptions = value;
        }

        #endregion /* IWebDriverCapabilitiesMutable */
    }
}
