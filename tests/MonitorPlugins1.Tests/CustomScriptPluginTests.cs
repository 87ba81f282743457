using System.Text;
using MivoRia.Agent.Domain.ValueTypes.Time;
using Xunit;

namespace MonitorPlugins1.Tests;

/// <summary>
/// The custom-script plug-in (MivoRia.Agent.Monitor.Plugins.CustomTestMonitor, with the ProcessHandler library
/// MivoRia.Agent.Monitor.Plugins.ProcessHandler): the test's JSON names a script in the monitor's sandbox (policy data
/// directory + "sandbox"); the plug-in checks owner and mode (read+execute for the owner only), runs it with the JSON
/// values as CP_UNSAFE_VAR_* variables and reports its output, exit code and run time.
/// </summary>
public class CustomScriptPluginTests
{
    private const string Script = "#!/bin/sh\necho \"greeting=$CP_UNSAFE_VAR_greeting\"\necho 'to stderr' >&2\nexit 3\n";

    [Fact]
    public void Script_RunsWithJsonValues_AndReportsOutput()
    {
        using var director = Director(UnixFileMode.UserRead | UnixFileMode.UserExecute);

        var data = PluginHost.Metric(PluginHost.RunSession(director, new Uri("cp-shell://localhost"), Caps()));

        Assert.False(data.ContainsKey("common.results.waterfall.error-code"), data.GetValueOrDefault("common.results.waterfall.error-code")?.ToString());
        Assert.Equal("greeting=hello\n\nSTDERR\nto stderr\n", data["cp-shell.results.command-execution-output"]);
        Assert.Equal(3u, data["cp-shell.results.command-return-code"]);
        Assert.False(((TimeFrame)data["cp-shell.results.command-execution-time"]).IsInvalid);
    }

    [Fact]
    public void ScriptWritableByOthers_IsRefused()
    {
        using var director = Director(UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute | UnixFileMode.OtherWrite);

        var data = PluginHost.Metric(PluginHost.RunSession(director, new Uri("cp-shell://localhost"), Caps()));

        Assert.Equal("cp-shell.results.error.file-permissions-incorrect", data["common.results.waterfall.error-code"]);
        Assert.False(data.ContainsKey("cp-shell.results.command-execution-output"));
    }

    private static MivoRia.Agent.Monitor.Hosting.Support.TestMonitorsDirector Director(UnixFileMode scriptMode)
    {
        var dataDir = PluginHost.TempDir();
        var sandbox = Directory.CreateDirectory(Path.Combine(dataDir, "sandbox")).FullName;
        var script = Path.Combine(sandbox, "probe.sh");
        File.WriteAllText(script, Script);
        File.SetUnixFileMode(script, scriptMode);
        File.SetUnixFileMode(sandbox, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        return PluginHost.Director("CustomTestMonitor", new Dictionary<string, string> { ["DataDirectory"] = dataDir });
    }

    private static MivoRia.Agent.Monitor.Sdk.Interfaces.ITestMonitorCapabilities Caps() => PluginHost.Caps(
        ("common.test.send-data-bytes", Encoding.UTF8.GetBytes("{\"shell_command_file_name\":\"probe.sh\",\"greeting\":\"hello\"}")));
}
