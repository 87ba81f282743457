/*
 * Declares a writable form of the throttle profile, with no feeder mapping attributes. Rates stay
 * int bits per second, and latency uses the Milliseconds value type.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
/// Writable mirror of IBandwidthThrottleSettings with the same units.
/// </summary>
public interface IBandwidthThrottleSettingsMutable
{
    DateTime ChangeDate { get; set; }
    [CpValueType( "TBD Rate" )]
    int DownloadBitsPerSec { get; set; }
    [CpValueType( "TBD database id" )]
    int Id { get; set; }
    Milliseconds Latency { get; set; }
    string Name { get; set; }
    [CpValueType( "TBD Rate" )]
    int UploadBitsPerSec { get; set; }
}
