/*
 * Named bandwidth profile with download and upload rates, a latency held in the Milliseconds value
 * type, and a change date. Explicit IBandwidthThrottleSettingsMutable members forward to the
 * public properties, so both views share one set of values.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using System;

namespace MivoRia.Agent.Domain.Entities.Test.Models;

internal class BandwidthThrottleSettings : IBandwidthThrottleSettings, IBandwidthThrottleSettingsMutable
{
    public DateTime ChangeDate { get; set; }
    /// <summary>
    /// Rates are in bits per second, not bytes: a 1 Mbit/s link is 1000000 here, not 125000.
    /// </summary>
    public int DownloadBitsPerSec { get; set; }
    public int Id { get; set; }
    public Milliseconds Latency { get; set; }
    /// <summary>
    /// Name starts as null despite its non-nullable type and must be set.
    /// </summary>
    public string Name { get; set; } = null!;
    public int UploadBitsPerSec { get; set; }

    DateTime IBandwidthThrottleSettingsMutable.ChangeDate 
    { 
        get => ChangeDate;
        set => ChangeDate = value; 
    }

    /// <summary>
    /// Like the other forwarders, this adds no validation, so a negative rate written through the
    /// interface is stored as given.
    /// </summary>
    int IBandwidthThrottleSettingsMutable.DownloadBitsPerSec
    {
        get => DownloadBitsPerSec; 
        set => DownloadBitsPerSec = value;
    }

    int IBandwidthThrottleSettingsMutable.Id 
    {
        get => Id; 
        set => Id = value; 
    }

    Milliseconds IBandwidthThrottleSettingsMutable.Latency 
    { 
        get => Latency; 
        set => Latency = value;
    }

    string IBandwidthThrottleSettingsMutable.Name 
    {
        get => Name; 
        set => Name = value;
    }

    int IBandwidthThrottleSettingsMutable.UploadBitsPerSec 
    {
        get => UploadBitsPerSec; 
        set => UploadBitsPerSec = value;
    }
}
