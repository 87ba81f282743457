using Autofac;
using MivoRia.Agent.Foundation.Object;
using MivoRia.Agent.Foundation.Policy;
using Xunit;
using Container = MivoRia.Agent.Foundation.Container.Container;

namespace AgentFoundation.Tests;

public class PolicyTests
{
    [Fact]
    public void PolicyValue_LayersDefaultsJsonSystemManagedAndEnvironment()
    {
        using var dir = new TempDir();
        // The .conf files must be named after the entry assembly to be picked up.
        var app = ReflectionUtility.GetAssemblyDirectoryAndClassName().name;
        // DEV| lines apply because ActiveConfigurationEnvironment is dev, and QA| lines do not.
        // The unterminated quote leaves Bad at its default.
        dir.File($"etc/{app}.conf", """
            # system-wide settings
            ActiveConfigurationEnvironment=dev
            Demo_Layered=system
            Demo_FromSystem=system
            Demo_EnvPrefixed=plain-value
            DEV|Demo_EnvPrefixed=dev-value
            QA|Demo_OtherEnv=qa-value
            Demo_Quoted=" spaced "
            Demo_Bad="unterminated
            """);
        dir.File($"managed/{app}.conf", "Demo_Layered=managed\nDemo_FromManaged=managed\n");
        var config = dir.File("App.config.json", $$"""
        {
          "modules": [
            {
              "type": "MivoRia.Agent.Foundation.Policy.PolicySettingsModule, MivoRia.Agent.Foundation.Policy",
              "parameters": { "configurationSettings": { "Demo_Layered": "json", "Demo_FromJson": "json" } }
            },
            {
              "type": "AgentFoundation.Tests.ConfSourcesModule, AgentFoundation.Tests",
              "parameters": { "systemDir": "{{dir.Path}}/etc", "managedDir": "{{dir.Path}}/managed" }
            }
          ]
        }
        """);
        // Layered is set in json, system, managed and the environment; the environment value must
        // win.
        using var env = new EnvVars(("Demo_Layered", "env"));

        Container.Initialize(config).DoLifetime(scope =>
        {
            var policy = scope.Resolve<IDemoPolicy>();
            Assert.Equal("env", policy.Layered);
            Assert.Equal("json", policy.FromJson);
            Assert.Equal("system", policy.FromSystem);
            Assert.Equal("managed", policy.FromManaged);
            Assert.Equal("dev-value", policy.EnvPrefixed);
            Assert.Equal("default", policy.OtherEnv);
            Assert.Equal(" spaced ", policy.Quoted);
            Assert.Equal("default", policy.Bad);
            // The active environment is reported upper-cased, though written as dev.
            Assert.Equal("DEV", scope.Resolve<ISystemPolicy>().ActiveConfigurationEnvironment);
        });
    }
}
