/*
 * Exposes a get-only named bandwidth throttle profile: download and upload rates in bits per
 * second and a latency in milliseconds.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederBandwidthThrottleSettings
    {
        DateTime ChangeDate { get; }
        int DownloadBitsPerSec { get; }
        int Id { get; }
        int LatencyMSec { get; }
        string Name { get; }
        int UploadBitsPerSec { get; }
        byte Version { get; }
    }
}
