using Autofac;
using Xunit;
using Container = MivoRia.Agent.Foundation.Container.Container;

// Container.Initialize and the policy sources use process-wide state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AgentDomain.Tests;

internal static class Agent
{
    /// <summary>
    /// Runs the action in the agent's container: the AutoRegisterModules of the referenced
    /// libraries (entities, serializer, DTO, policies) and an empty application config.
    /// </summary>
    public static void InScope(Action<ILifetimeScope> action, string configJson = "{}")
    {
        var config = Path.Combine(Path.GetTempPath(), $"agentdomain-{Guid.NewGuid():N}.config.json");
        File.WriteAllText(config, configJson);
        try { Container.Initialize(config).DoLifetime(action); }
        finally { File.Delete(config); }
    }
}
