using Autofac;
using MivoRia.Agent.Foundation.Tasks.Interfaces;
using Xunit;
using Container = MivoRia.Agent.Foundation.Container.Container;

namespace AgentFoundation.Tests;

public class RepeatingTaskTests
{
    [Fact]
    public void FailingFunctionFaultsTheReturnedTaskAndEndsTheRun()
    {
        using var dir = new TempDir();
        Container.Initialize(dir.File("App.config.json", "{}")).DoLifetime(scope =>
        {
            var task = scope.Resolve<IRepeatingTask>();
            var calls = 0;
            var run = task.StartAsync(_ =>
            {
                // Interlocked because calls may run off the test thread. The third call throws.
                if (Interlocked.Increment(ref calls) == 3)
                    throw new InvalidOperationException("third call fails");
                return Task.CompletedTask;
            }, 20, CancellationToken.None);
            Assert.True(task.IsRunning);

            // The function's exception comes through GetResult unwrapped, and the run ends with
            // IsRunning false.
            var error = Assert.Throws<InvalidOperationException>(() => run.GetAwaiter().GetResult());
            Assert.Equal("third call fails", error.Message);
            Assert.False(task.IsRunning);
        });
    }
}
