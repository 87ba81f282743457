using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

/// <summary>
/// When false, which is the default for bool, the CommEng keeps all background workers running.
/// </summary>
[PolicyDescription("Global settings controlling the high-level operational mode and behavior of the CommEng.")]
public interface ICommEngPolicy
{
    /// <summary>
    /// If enabled, the CommEng will disable several automatic background workers and operations that are not required when running as a stand-alone gateway.
    /// </summary>
    [PolicyDescription("Controls whether or not the entire CommEng is running in pure, stand-alone \"gateway\" mode. This means the CommEng is installed by itself on a separate box and multiple Agent instances are forwarding all communications traffic (messages and HTTP requests) intended for the Core servers through the single, stand-alone CommEng gateway. If enabled, the CommEng disables several automatic background workers and operations that are not required when running as a stand-alone gateway.")]
    bool StandaloneGatewayModeEnabled { get; }
}
