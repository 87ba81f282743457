/*
 * Settings for dispatching tests to a legacy process: an on/off flag, a dispatch URL, a listener
 * endpoint, the process file name and directory, and a retry limit.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface IWfDispatchLegacyMonoTestPolicy
    {
        bool Enabled { get; }

        string LegacyAgentTestDispatchUrl { get; }

        string LegacyDirectTestListenerEndpoint { get; }

        string LegacyProcessFileName { get; }

        string LegacyProcessFileDirectory { get; }

        int MaxRetryCount { get; }
    }
}
