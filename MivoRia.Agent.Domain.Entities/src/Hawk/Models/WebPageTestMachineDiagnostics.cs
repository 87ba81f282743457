/*
 * Carries one machine's diagnostic readings as public auto-properties and serves them through a
 * read-only interface and a mutable interface. Each explicit member of both interfaces forwards to
 * the same properties. Because there is one backing store, a caller holding the mutable view
 * changes what every read-only holder sees. No value is checked on assignment: numbers start at
 * zero, strings at null and LastCheckIn at DateTime.MinValue until something sets them.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models;

internal class WebPageTestMachineDiagnostics : Hawk.Interfaces.IWebPageTestMachineDiagnostics, Hawk.Interfaces.IWebPageTestMachineDiagnosticsMutable
{
    /// <summary>
    /// The value-typed members (long, float, int, DateTime, byte) cannot be null, so a zero reading
    /// and a reading that was never set look the same.
    /// </summary>
    public long AvgTestProcessTimeMsec { get; set; }
    public float CpuUsage { get; set; }
    /// <summary>
    /// Capacity and usage are separate longs with no check that usage stays at or below capacity,
    /// so a caller computing a usage ratio must guard against a capacity of 0.
    /// </summary>
    public long DiskCapacity { get; set; }
    public long DiskUsage { get; set; }
    public string? InstanceId { get; set; }
    /// <summary>
    /// The DateTime is stored as given, with whatever Kind the assigning code used.
    /// </summary>
    public DateTime LastCheckIn { get; set; }
    public string? MachineName { get; set; }
    public long MemoryCapacity { get; set; }
    public long MemoryUsage { get; set; }
    public string? OsVersion { get; set; }
    public int SyntheticLocationId { get; set; }
    /// <summary>
    /// Holds 0 to 255; an unchecked cast from a wider value wraps, so (byte)256 is stored as 0.
    /// </summary>
    public byte Version { get; set; }
    public string? WptVersion { get; set; }

    /// <summary>
    /// Every pair below has the same shape: the read-only member returns the property, and the
    /// mutable member's getter and setter pass straight through. Adding a field therefore means
    /// adding a property and both explicit members.
    /// </summary>
    long Interfaces.IWebPageTestMachineDiagnostics.AvgTestProcessTimeMsec => AvgTestProcessTimeMsec;
    long Interfaces.IWebPageTestMachineDiagnosticsMutable.AvgTestProcessTimeMsec
    {
        get => AvgTestProcessTimeMsec;
        set => AvgTestProcessTimeMsec = value;
    }

    float Interfaces.IWebPageTestMachineDiagnostics.CpuUsage => CpuUsage;
    float Interfaces.IWebPageTestMachineDiagnosticsMutable.CpuUsage
    {
        get => CpuUsage;
        set => CpuUsage = value;
    }

    long Interfaces.IWebPageTestMachineDiagnostics.DiskCapacity => DiskCapacity;
    long Interfaces.IWebPageTestMachineDiagnosticsMutable.DiskCapacity
    {
        get => DiskCapacity;
        set => DiskCapacity = value;
    }

    long Interfaces.IWebPageTestMachineDiagnostics.DiskUsage => DiskUsage;
    long Interfaces.IWebPageTestMachineDiagnosticsMutable.DiskUsage
    {
        get => DiskUsage;
        set => DiskUsage = value;
    }

    string? Interfaces.IWebPageTestMachineDiagnostics.InstanceId => InstanceId;
    string? Interfaces.IWebPageTestMachineDiagnosticsMutable.InstanceId
    {
        get => InstanceId;
        set => InstanceId = value;
    }

    DateTime Interfaces.IWebPageTestMachineDiagnostics.LastCheckIn => LastCheckIn;
    DateTime Interfaces.IWebPageTestMachineDiagnosticsMutable.LastCheckIn
    {
        get => LastCheckIn;
        set => LastCheckIn = value;
    }

    string? Interfaces.IWebPageTestMachineDiagnostics.MachineName => MachineName;
    string? Interfaces.IWebPageTestMachineDiagnosticsMutable.MachineName
    {
        get => MachineName;
        set => MachineName = value;
    }

    long Interfaces.IWebPageTestMachineDiagnostics.MemoryCapacity => MemoryCapacity;
    long Interfaces.IWebPageTestMachineDiagnosticsMutable.MemoryCapacity
    {
        get => MemoryCapacity;
        set => MemoryCapacity = value;
    }

    long Interfaces.IWebPageTestMachineDiagnostics.MemoryUsage => MemoryUsage;
    long Interfaces.IWebPageTestMachineDiagnosticsMutable.MemoryUsage
    {
        get => MemoryUsage;
        set => MemoryUsage = value;
    }

    string? Interfaces.IWebPageTestMachineDiagnostics.OsVersion => OsVersion;
    string? Interfaces.IWebPageTestMachineDiagnosticsMutable.OsVersion
    {
        get => OsVersion;
        set => OsVersion = value;
    }

    int Interfaces.IWebPageTestMachineDiagnostics.SyntheticLocationId => SyntheticLocationId;
    int Interfaces.IWebPageTestMachineDiagnosticsMutable.SyntheticLocationId
    {
        get => SyntheticLocationId;
        set => SyntheticLocationId = value;
    }

    byte Interfaces.IWebPageTestMachineDiagnostics.Version => Version;
    byte Interfaces.IWebPageTestMachineDiagnosticsMutable.Version
    {
        get => Version;
        set => Version = value;
    }

    string? Interfaces.IWebPageTestMachineDiagnostics.WptVersion => WptVersion;
    string? Interfaces.IWebPageTestMachineDiagnosticsMutable.WptVersion
    {
        get => WptVersion;
        set => WptVersion = value;
    }
}
