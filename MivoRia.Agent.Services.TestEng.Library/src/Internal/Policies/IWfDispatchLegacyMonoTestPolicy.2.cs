/*
 * Settings for dispatching tests to the legacy agent: an on/off flag, the dispatch URL and
 * direct-listener endpoint, the legacy process file name and directory, and a maximum retry count.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    /// <summary>
    /// Interface for exposing DispatchLegacyMonoTestFactory specific information.
    /// </summary>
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
