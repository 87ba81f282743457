using Autofac;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Interfaces;
using Xunit;

// The tests share process-wide state (environment variables, Console.Out).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AgentFoundation.Tests;

/// <summary>
/// Registered from App.config.json in ContainerTests, with its greeting supplied as a parameter.
/// </summary>
public interface IGreeter { string Greeting { get; } }

public class Greeter : IGreeter
{
    public Greeter(string greeting) => Greeting = greeting;
    public string Greeting { get; }
}

public class Calculator
{
    /// <summary>
    /// Virtual so the logging proxy subclass can intercept it.
    /// </summary>
    public virtual int Add(int a, int b) => a + b;
}

public interface IDemoPolicy
{
    string Layered { get; }
    string FromJson { get; }
    string FromSystem { get; }
    string FromManaged { get; }
    string EnvPrefixed { get; }
    string OtherEnv { get; }
    string Quoted { get; }
    string Bad { get; }
}

/// <summary>
/// Settings named Demo_&lt;Property&gt; fill these properties. A property keeps "default" when no
/// source gives it a usable value.
/// </summary>
internal class DemoPolicy : Policy, IDemoPolicy
{
    private static class Default
    {
        public const string Value = "default";
    }

    public DemoPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary) { }

    public string Layered { get; private set; } = Default.Value;
    public string FromJson { get; private set; } = Default.Value;
    public string FromSystem { get; private set; } = Default.Value;
    public string FromManaged { get; private set; } = Default.Value;
    public string EnvPrefixed { get; private set; } = Default.Value;
    public string OtherEnv { get; private set; } = Default.Value;
    public string Quoted { get; private set; } = Default.Value;
    public string Bad { get; private set; } = Default.Value;
}

/// <summary>
/// Named in a test's .config.json: points the system and managed .conf sources at test folders
/// through their directory-override constructor parameters.
/// </summary>
public class ConfSourcesModule : Autofac.Module
{
    private readonly string _systemDir;
    private readonly string _managedDir;

    public ConfSourcesModule(string systemDir, string managedDir)
    {
        _systemDir = systemDir;
        _managedDir = managedDir;
    }

    protected override void Load(ContainerBuilder builder)
    {
        const string ns = "MivoRia.Agent.Foundation.Policy.Internal.PolicySources.";
        var asm = typeof(Policy).Assembly;
        // The source types are internal, so they are loaded by name; true makes a missing name
        // throw. Positional parameter 0 replaces the directory argument.
        builder.RegisterType(asm.GetType(ns + "LinuxSystemConfPolicySource", true))
            .WithParameter(new PositionalParameter(0, _systemDir)).Keyed<IPolicySource>(PlatformType.Linux).InstancePerLifetimeScope();
        builder.RegisterType(asm.GetType(ns + "LinuxManagedConfPolicySource", true))
            .WithParameter(new PositionalParameter(0, _managedDir)).Keyed<IPolicySource>(PlatformType.Linux).InstancePerLifetimeScope();
    }
}

internal sealed class TempDir : IDisposable
{
    /// <summary>
    /// Each instance is a fresh folder under the system temp path.
    /// </summary>
    public string Path { get; } = Directory.CreateTempSubdirectory("agentfoundation-").FullName;
    public string File(string name, string text)
    {
        var path = System.IO.Path.Combine(Path, name);
        // Creates intermediate folders, so names such as etc/x.conf work.
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        System.IO.File.WriteAllText(path, text);
        return path;
    }
    /// <summary>
    /// Recursive, so every file a test wrote goes with the folder.
    /// </summary>
    public void Dispose() => Directory.Delete(Path, true);
}

/// <summary>Sets environment variables for one test and restores them afterwards.</summary>
internal sealed class EnvVars : IDisposable
{
    private readonly Dictionary<string, string?> _old = new();
    public EnvVars(params (string key, string value)[] vars)
    {
        foreach (var (key, value) in vars)
        {
            // A null old value removes the variable again on Dispose.
            _old[key] = Environment.GetEnvironmentVariable(key);
            Environment.SetEnvironmentVariable(key, value);
        }
    }
    public void Dispose()
    {
        foreach (var (key, value) in _old) Environment.SetEnvironmentVariable(key, value);
    }
}

internal static class Wait
{
    public static bool Until(Func<bool> condition, int timeoutMs = 5000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (DateTime.UtcNow < end)
        {
            if (condition()) return true;
            // Polls every 20 ms until the deadline.
            Thread.Sleep(20);
        }
        // One last check after the deadline, so a condition met during the final sleep still
        // counts.
        return condition();
    }
}
