/*
 * A named throttle profile with download and upload rates in bits per second and a latency in
 * milliseconds, in read-only and settable forms.
 */
using System;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederBandwidthThrottleSettings
    {
        DateTime ChangeDate { get; }
        /// <summary>
        /// As an int, a rate caps at 2,147,483,647 bits per second, about 2.1 Gbit/s.
        /// </summary>
        int DownloadBitsPerSec { get; }
        int Id { get; }
        int LatencyMSec { get; }
        string Name { get; }
        int UploadBitsPerSec { get; }
    }

    public interface IFeederBandwidthThrottleSettingsMutable
    {
        DateTime ChangeDate { get; set; }
        int DownloadBitsPerSec { get; set; }
        int Id { get; set; }
        int LatencyMSec { get; set; }
        string Name { get; set; }
        int UploadBitsPerSec { get; set; }
    }
}
