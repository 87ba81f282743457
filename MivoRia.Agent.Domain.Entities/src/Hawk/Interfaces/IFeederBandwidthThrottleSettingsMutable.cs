/*
 * Settable twin of the throttle profile; the rates are int bits per second, so each tops out at
 * 2,147,483,647, about 2.1 gigabits per second.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederBandwidthThrottleSettingsMutable
    {
        DateTime ChangeDate { get; set; }
        int DownloadBitsPerSec { get; set; }
        int Id { get; set; }
        int LatencyMSec { get; set; }
        string Name { get; set; }
        int UploadBitsPerSec { get; set; }
        byte Version { get; set; }
    }
}
