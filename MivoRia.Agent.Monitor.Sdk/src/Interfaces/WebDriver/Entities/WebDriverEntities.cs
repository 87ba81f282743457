using System.Collections.Generic;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;

namespace MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities
{
    /// <summary>
    /// Reads command parameters from JSON into the entity type behind an interface, and writes
    /// replies as camel-case JSON.
    /// </summary>
    public interface IWebDriverEntitySerializer
    {
        /// <summary>
        /// TEntity is the concrete type built from the JSON, and the result is handed back as
        /// TInterface. The constraint guarantees the entity implements that interface.
        /// </summary>
        TInterface Deserialize<TInterface, TEntity>(string json) where TEntity : TInterface;

        string Serialize<TInterface>(TInterface entity);
    }

    /// <summary>The W3C capabilities of a new session, with the MivoRia monitor options.</summary>
    public interface IWebDriverCapabilities
    {
        string BrowserName { get; }
        string BrowserVersion { get; }
        string PlatformName { get; }
        bool? AcceptInsecureCerts { get; }
        string PageLoadStrategy { get; }
        IWebDriverProxyConfiguration Proxy { get; }
        bool? SetWindowRect { get; }
        IWebDriverSessionTimeoutsConfiguration Timeouts { get; }
        string UnhandledPromptBehavior { get; }
        IWebDriverMivoriaMonitorOptions LanbeRaOptions { get; }
    }

    /// <summary>
    /// The same members as IWebDriverCapabilities, with setters, for code that fills capabilities
    /// in before they are sent.
    /// </summary>
    public interface IWebDriverCapabilitiesMutable
    {
        string BrowserName { get; set; }
        string BrowserVersion { get; set; }
        string PlatformName { get; set; }
        bool? AcceptInsecureCerts { get; set; }
        string PageLoadStrategy { get; set; }
        IWebDriverProxyConfiguration Proxy { get; set; }
        bool? SetWindowRect { get; set; }
        IWebDriverSessionTimeoutsConfiguration Timeouts { get; set; }
        string UnhandledPromptBehavior { get; set; }
        IWebDriverMivoriaMonitorOptions LanbeRaOptions { get; set; }
    }

    public interface IWebDriverProxyConfiguration { }
    public interface IWebDriverSessionTimeoutsConfiguration { }
    public interface IWebDriverMivoriaMonitorOptions { }

    public interface INewSessionCommandParameters
    {
        IWebDriverCapabilities DesiredCapabilities { get; }
    }

    public interface INewSessionCommandParametersMutable
    {
        IWebDriverCapabilities DesiredCapabilities { get; set; }
    }

    public interface INewSessionCommandResponse : IWebDriverCommandResponse
    {
        string SessionId { get; }
        IWebDriverCapabilities Capabilities { get; }
    }

    public interface INavigateToCommandParameters
    {
        string Url { get; }
    }

    public interface INavigateToCommandParametersMutable
    {
        string Url { get; set; }
    }

    /// <summary>
    /// Adds the request details to a plain navigation: extra headers, whether it is a child
    /// request, the HTTP method and the body to send.
    /// </summary>
    public interface IExtendedNavigateToCommandParameters : INavigateToCommandParameters
    {
        IReadOnlyList<IHeaderInfo> Headers { get; }
        bool IsChild { get; }
        string Method { get; }
        string SendData { get; }
    }

    /// <summary>Which requests a header set by extended navigation applies to.</summary>
    public enum HeaderCategory
    {
        Default,
        All
    }

    public interface IHeaderInfo
    {
        HeaderCategory Category { get; }
        string ChildRegex { get; }
        string Name { get; }
        string Value { get; }
    }

    public interface IGetResponseContentCommandParameters
    {
        bool IsChildRequest { get; }
        bool IsReverse { get; }
        /// <summary>
        /// Null means the command gives no bound.
        /// </summary>
        int? EndIndex { get; }
        int? StartIndex { get; }
        string Pattern { get; }
        string SourceType { get; }
        string Encoding { get; }
    }

    public interface IGetResponseContentCommandResponse : IWebDriverCommandResponse
    {
        bool IsBinary { get; }
        string ExtractedValue { get; }
    }

    public interface ISetOptionCommandParameters
    {
        string Name { get; }
        string Value { get; }
    }

    public interface ISetIndicatorCommandParameters
    {
        string Id { get; }
        float Value { get; }
    }

    public interface ISetStepNameParameters
    {
        string Value { get; }
    }

    public interface ISetTracepointCommandParameters
    {
        string Id { get; }
        string Value { get; }
    }

    public interface IStartStepCommandParameters
    {
        string StepName { get; }
        /// <summary>
        /// When true, no step is created for StepName.
        /// </summary>
        bool SkipStepCreation { get; }
    }

    public interface IStatusCommandResponse : IWebDriverCommandResponse
    {
        /// <summary>
        /// Ready tells whether a new session can be created; Message gives the reason in words.
        /// </summary>
        bool Ready { get; }
        string Message { get; }
    }
}
