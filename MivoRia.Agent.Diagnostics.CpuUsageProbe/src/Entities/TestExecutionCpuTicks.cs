namespace MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;

/// <summary>
/// Represents CPU ticks for a single test execution.
/// </summary>
public sealed class TestExecutionCpuTicks
{
    /// <summary>
    /// Null means the value is unavailable, and ToString then returns null.
    /// </summary>
    public TestExecutionCpuTicks(long? value)
    {
        Value = value;
    }

    public long? Value { get; }

    public override string? ToString() => Value?.ToString();
}
