using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;

namespace MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands
{
    /// <summary>
    /// One WebDriver command: initialized from its JSON parameters, then executed against a
    /// monitor's session. Commands with no reply return null.
    /// </summary>
    public interface IWebDriverCommand
    {
        IWebDriverCommandResponse Execute(IWebDriverSession webDriverSession);

        void Initialize(string jsonCommandParameters);
    }

    /// <summary>The reply of a WebDriver command; the entity interfaces give its content.</summary>
    public interface IWebDriverCommandResponse
    {
    }

    /// <summary>POST session: starts a session for the monitor named by the capabilities' browser name.</summary>
    public interface INewSessionCommand : IWebDriverCommand
    {
        string MonitorSchemeId { get; }

        void Initialize<T, P>(string jsonCommandParameters, T testObj, P proxySettings) where T : class where P : class;
    }

    public interface INewSessionCommand2 : INewSessionCommand
    {
        void Initialize<T, P>(INewSessionCommandParameters sessionCommandParameters, T testObj, P proxySettings) where T : class where P : class;
    }

    /// <summary>POST url: runs the test for a URL; a URL with no scheme gets the monitor's scheme id.</summary>
    public interface INavigateToCommand : IWebDriverCommand
    {
        void Initialize(string jsonCommandParameters, string testMonitorId);
    }

    public interface INavigateToCommand2 : INavigateToCommand
    {
        void Initialize(INavigateToCommandParameters navigateToCommandParameters, string testMonitorId);
    }

    public interface IExtendedNavigateToCommand : INavigateToCommand2 { }
    public interface IStatusCommand : IWebDriverCommand { }
    public interface IDeleteSessionCommand : IWebDriverCommand { }
    public interface IGetResponseContentCommand : IWebDriverCommand { }
    public interface ISetHeaderCommand : IWebDriverCommand { }
    public interface ISetHeaderAllCommand : IWebDriverCommand { }
    public interface ISetOptionCommand : IWebDriverCommand { }
    public interface ISetOptionAllCommand : IWebDriverCommand { }
    public interface ISetIndicatorCommand : IWebDriverCommand { }
    public interface ISetStepNameCommand : IWebDriverCommand { }
    public interface ISetTracepointCommand : IWebDriverCommand { }
    public interface IStartStepCommand : IWebDriverCommand { }
}
