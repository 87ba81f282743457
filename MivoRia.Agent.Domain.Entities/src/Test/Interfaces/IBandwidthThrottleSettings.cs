/*
 * Read-only throttle profile mapped from IFeederBandwidthThrottleSettings: a name, download and
 * upload bit rates, a latency and a change date.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

[SourceEntityMapping( typeof( IFeederBandwidthThrottleSettings ) )]
public interface IBandwidthThrottleSettings
{
    [SourceEntityMapping( typeof( IFeederBandwidthThrottleSettings ), PropertyName = "ChangeDate" )]
    DateTime ChangeDate { get; }

    /// <summary>
    /// Rates are plain ints in bits per second, so the largest expressible rate is 2,147,483,647
    /// bits per second, about 2.1 gigabits per second.
    /// </summary>
    [SourceEntityMapping( typeof( IFeederBandwidthThrottleSettings ), PropertyName = "DownloadBitsPerSec" )]
    [CpValueType( "TBD Rate" )]
    int DownloadBitsPerSec { get; }

    [SourceEntityMapping( typeof( IFeederBandwidthThrottleSettings ), PropertyName = "Id" )]
    [CpValueType( "TBD database id" )]
    int Id { get; }

    /// <summary>
    /// Mapped from LatencyMSec but exposed as the Milliseconds value type, so the unit is carried
    /// by the type rather than by the property name.
    /// </summary>
    [SourceEntityMapping( typeof( IFeederBandwidthThrottleSettings ), PropertyName = "LatencyMSec" )]
    Milliseconds Latency { get; }

    [SourceEntityMapping( typeof( IFeederBandwidthThrottleSettings ), PropertyName = "Name" )]
    string Name { get; }

    [SourceEntityMapping( typeof( IFeederBandwidthThrottleSettings ), PropertyName = "UploadBitsPerSec" )]
    [CpValueType( "TBD Rate" )]
    int UploadBitsPerSec { get; }
}
