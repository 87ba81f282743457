/*
 * Read-only view of the locator subscription settings, implemented by
 * AipLocatorSubscriptionWorkerPolicy, which fills them from its defaults and, for the config type,
 * from the active environment. It groups the machine overrides, the filename parts, the polling
 * interval, the query parameter names and the response header names, and offers no way to change
 * them.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    internal interface IAipLocatorSubscriptionWorkerPolicy
    {
        string AgentMachineHostName { get; }
        string AgentMachineMacAddress { get; }

        string ApplicationBuildType { get; }
        string ApplicationConfigType { get; }
        string ApplicationExtension { get; }
        string ApplicationName { get; }
        string BaseFilenameFormat { get; }

        int PollingIntervalMsec { get; }

        string QueryParameterApplication { get; }
        string QueryParameterBuildType { get; }
        string QueryParameterExtension { get; }
        string QueryParameterConfigType { get; }
        string QueryParameterTimestamp { get; }
        string QueryParameterVersion { get; }

        string ResponseHeaderNameBuildType { get; }
        string ResponseHeaderNameConfigType { get; }
        string ResponseHeaderNameTimestamp { get; }
        string ResponseHeaderNameVersion { get; }
    }
}
