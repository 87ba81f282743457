/*
 * Describes one queued web page test run: identifiers, scheduling times, retry and status values,
 * the running machine and a byte-array payload. The values sit in public auto-properties, and a
 * read-only interface and a mutable interface forward each member to those same properties. An
 * update through the mutable view or the class is therefore visible through the read-only view at
 * once.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models;

internal class WebPageTestRunData : Hawk.Interfaces.IWebPageTestRunData, Hawk.Interfaces.IWebPageTestRunDataMutable
{
    public int InstantDivisionId { get; set; }
    public long InstantTestId { get; set; }
    /// <summary>
    /// LastRunTime and QueueTime read as DateTime.MinValue until assigned.
    /// </summary>
    public DateTime LastRunTime { get; set; }
    public int NodeId { get; set; }
    public int Priority { get; set; }
    public DateTime QueueTime { get; set; }
    /// <summary>
    /// Nullable, so null (no count recorded) stays distinct from 0 retries; a caller incrementing
    /// it must handle null first, since null + 1 is still null.
    /// </summary>
    public int? RetryCount { get; set; }
    public string? RunningMachine { get; set; }
    /// <summary>
    /// Null means no value was assigned, unlike InstantTestId, whose unset value is 0.
    /// </summary>
    public long? SaasTestId { get; set; }
    public ScheduleSlippage Slippage { get; set; }
    /// <summary>
    /// Status is a raw byte rather than an enum, so any value from 0 to 255 is stored unchecked.
    /// </summary>
    public byte Status { get; set; }
    /// <summary>
    /// The array reference is stored as given, and the read-only view returns that same array, so a
    /// holder of the read-only view can still change its elements.
    /// </summary>
    public byte[]? TestData { get; set; }
    public string? TestKey { get; set; }
    public byte Version { get; set; }

    int Interfaces.IWebPageTestRunData.InstantDivisionId => InstantDivisionId;
    int Interfaces.IWebPageTestRunDataMutable.InstantDivisionId
    {
        get => InstantDivisionId;
        set => InstantDivisionId = value;
    }

    long Interfaces.IWebPageTestRunData.InstantTestId => InstantTestId;
    long Interfaces.IWebPageTestRunDataMutable.InstantTestId
    {
        get => InstantTestId;
        set => InstantTestId = value;
    }

    DateTime Interfaces.IWebPageTestRunData.LastRunTime => LastRunTime;
    DateTime Interfaces.IWebPageTestRunDataMutable.LastRunTime
    {
        get => LastRunTime;
        set => LastRunTime = value;
    }

    int Interfaces.IWebPageTestRunData.NodeId => NodeId;
    int Interfaces.IWebPageTestRunDataMutable.NodeId
    {
        get => NodeId;
        set => NodeId = value;
    }

    int Interfaces.IWebPageTestRunData.Priority => Priority;
    int Interfaces.IWebPageTestRunDataMutable.Priority
    {
        get => Priority;
        set => Priority = value;
    }

    DateTime Interfaces.IWebPageTestRunData.QueueTime => QueueTime;
    DateTime Interfaces.IWebPageTestRunDataMutable.QueueTime
    {
        get => QueueTime;
        set => QueueTime = value;
    }

    int? Interfaces.IWebPageTestRunData.RetryCount => RetryCount;
    int? Interfaces.IWebPageTestRunDataMutable.RetryCount
    {
        get => RetryCount;
        set => RetryCount = value;
    }

    string? Interfaces.IWebPageTestRunData.RunningMachine => RunningMachine;
    string? Interfaces.IWebPageTestRunDataMutable.RunningMachine
    {
        get => RunningMachine;
        set => RunningMachine = value;
    }

    long? Interfaces.IWebPageTestRunData.SaasTestId => SaasTestId;
    long? Interfaces.IWebPageTestRunDataMutable.SaasTestId
    {
        get => SaasTestId;
        set => SaasTestId = value;
    }

    ScheduleSlippage Interfaces.IWebPageTestRunData.Slippage => Slippage;
    ScheduleSlippage Interfaces.IWebPageTestRunDataMutable.Slippage
    {
        get => Slippage;
        set => Slippage = value;
    }

    byte Interfaces.IWebPageTestRunData.Status => Status;
    byte Interfaces.IWebPageTestRunDataMutable.Status
    {
        get => Status;
        set => Status = value;
    }

    byte[]? Interfaces.IWebPageTestRunData.TestData => TestData;
    byte[]? Interfaces.IWebPageTestRunDataMutable.TestData
    {
        get => TestData;
        set => TestData = value;
    }

    string? Interfaces.IWebPageTestRunData.TestKey => TestKey;
    string? Interfaces.IWebPageTestRunDataMutable.TestKey
    {
        get => TestKey;
        set => TestKey = value;
    }

    byte Interfaces.IWebPageTestRunData.Version => Version;
    byte Interfaces.IWebPageTestRunDataMutable.Version
    {
        get => Version;
        set => Version = value;
    }
}
