using Autofac;
using Xunit;
using Container = MivoRia.Agent.Foundation.Container.Container;

namespace AgentFoundation.Tests;

public class LoggingTests
{
    [Fact]
    public void InterceptedClass_LogsVirtualCallsToConsoleAndRollingFile()
    {
        using var dir = new TempDir();
        var logDir = Directory.CreateDirectory(Path.Combine(dir.Path, "logs")).FullName;
        var config = dir.File("App.config.json", """
        {
          "modules": [
            {
              "type": "MivoRia.Agent.Foundation.Logging.RegisterTypeModule, MivoRia.Agent.Foundation.Logging",
              "parameters": {
                "type": "AgentFoundation.Tests.Calculator, AgentFoundation.Tests",
                "instanceScope": "SingleInstance"
              }
            }
          ]
        }
        """);
        // Trace output goes to rolling files in logDir. The variables are restored when env is
        // disposed.
        using var env = new EnvVars(("GlobalLogger_MinimumLogLevel", "Info"), ("GlobalLogger_TraceLogEnable", "true"),
                                    ("GlobalLogger_FileLogDirectoryLinux", logDir));
        var console = new StringWriter();
        var stdout = Console.Out;
        // Synchronized because log lines may be written from other threads. Console.Out is
        // process-wide, so it is restored in finally.
        Console.SetOut(TextWriter.Synchronized(console));
        try
        {
            Container.Initialize(config).DoLifetime(scope =>
            {
                var calculator = scope.Resolve<Calculator>();
                // The resolved object must be a generated subclass; only virtual members such as
                // Add are intercepted.
                Assert.NotEqual(typeof(Calculator), calculator.GetType());
                Assert.Equal(5, calculator.Add(2, 3));
            });
        }
        finally
        {
            Console.SetOut(stdout);
        }

        var consoleText = console.ToString();
        Assert.Contains("INF", consoleText);
        Assert.Contains("Calculator", consoleText);
        Assert.Contains("Calling", consoleText);
        Assert.Contains("Add", consoleText);
        string FileText() => string.Concat(Directory.GetFiles(logDir, "output*.log").Select(f =>
        {
            // FileShare.ReadWrite because the logger may still hold the file open.
            using var s = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(s).ReadToEnd();
        }));
        // The file sink may lag the call, so poll until the return line appears.
        Assert.True(Wait.Until(() => FileText().Contains("returns 5")), $"trace file: {FileText()}");
        Assert.Contains("<Calculator>", FileText());
    }
}
