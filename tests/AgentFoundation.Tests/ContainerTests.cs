using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Object;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Foundation.Tasks.Interfaces;
using Xunit;
using Container = MivoRia.Agent.Foundation.Container.Container;

namespace AgentFoundation.Tests;

public class ContainerTests
{
    [Fact]
    public void Initialize_RegistersAutoModulesAndConfiguredComponents()
    {
        using var dir = new TempDir();
        // The component is named by assembly-qualified type. "greeting" binds Greeter's
        // constructor parameter by name.
        var config = dir.File("App.config.json", """
        {
          "components": [
            {
              "type": "AgentFoundation.Tests.Greeter, AgentFoundation.Tests",
              "services": [ { "type": "AgentFoundation.Tests.IGreeter, AgentFoundation.Tests" } ],
              "instanceScope": "single-instance",
              "parameters": { "greeting": "hello from config" }
            }
          ]
        }
        """);

        Container.Initialize(config).DoLifetime(scope =>
        {
            var greeter = scope.Resolve<IGreeter>();
            Assert.Equal("hello from config", greeter.Greeting);
            // single-instance scope: both resolves return one object.
            Assert.Same(greeter, scope.Resolve<IGreeter>());
            // AutoRegisterModules of the referenced libraries (Container, Tasks, Platform).
            Assert.NotNull(scope.Resolve<ILifetimeScopeManager>());
            Assert.NotNull(scope.Resolve<IRepeatingTask>());
            // Holds only when the tests run on a Linux host.
            Assert.Equal(PlatformType.Linux, scope.Resolve<IPlatform>().OperatingSystem.TypeId);
            // The lower bound of 0.01 requires a non-zero memory reading.
            Assert.InRange(scope.Resolve<IDeviceInfo>().MemoryUsagePercentage, 0.01, 100);
        });
    }

    [Fact]
    public void Initialize_RejectsMissingAndMalformedConfigFiles()
    {
        using var dir = new TempDir();
        // A missing file must throw FileNotFoundException, and malformed JSON exactly
        // FormatException.
        Assert.Throws<FileNotFoundException>(() => Container.Initialize(Path.Combine(dir.Path, "none.config.json")));
        Assert.Throws<FormatException>(() => Container.Initialize(dir.File("bad.config.json", "{ not json")));
    }

    [Fact]
    public void AssemblyDirectoryAndClassName_NameTheEntryAssembly()
    {
        var (directory, name) = ReflectionUtility.GetAssemblyDirectoryAndClassName();
        Assert.True(Directory.Exists(directory));
        // The name is the entry assembly's simple name, which PolicyTests uses to name its .conf
        // files.
        Assert.Equal(System.Reflection.Assembly.GetEntryAssembly()!.GetName().Name, name);
    }
}
