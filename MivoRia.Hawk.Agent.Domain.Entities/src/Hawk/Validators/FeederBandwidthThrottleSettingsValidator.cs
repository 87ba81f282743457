/*
 * Checks bandwidth throttle settings. The download and upload rates and the latency are compared
 * against int bounds, Id against 1 and int.MaxValue, and Name against 64 characters. Validation
 * stops at the first ArgumentOutOfRangeException.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    using System;
    using Domain.Entities.Hawk.Interfaces;

    internal class FeederBandwidthThrottleSettingsValidator : IValidator<IFeederBandwidthThrottleSettings>
    {
        public void Validate(IFeederBandwidthThrottleSettings value)
        {
            if (value.DownloadBitsPerSec != 0 && value.DownloadBitsPerSec < int.MinValue)
                throw new ArgumentOutOfRangeException("DownloadBitsPerSec < int.min");

            if (value.DownloadBitsPerSec != 0 && value.DownloadBitsPerSec > int.MaxValue)
                throw new ArgumentOutOfRangeException("DownloadBitsPerSec > int.max");

            // Id must be at least 1, so a settings record with Id 0 throws 'Id < 1' even when its
            // download rate is valid. The latency, name and upload checks after it do not run.
            if (value.Id < 1)
                throw new ArgumentOutOfRangeException("Id < 1");

            if (value.Id > int.MaxValue)
                throw new ArgumentOutOfRangeException("Id > int.max");

            if (value.LatencyMSec != 0 && value.LatencyMSec < int.MinValue)
                throw new ArgumentOutOfRangeException("LatencyMSec < int.min");

            if (value.LatencyMSec != 0 && value.LatencyMSec > int.MaxValue)
                throw new ArgumentOutOfRangeException("LatencyMSec > int.max");

            // Names of up to 64 characters pass; null passes as length 0.
            if ((value.Name?.Length ?? 0) > 64)
                throw new ArgumentOutOfRangeException("Name > 64");

            if (value.UploadBitsPerSec != 0 && value.UploadBitsPerSec < int.MinValue)
                throw new ArgumentOutOfRangeException("UploadBitsPerSec < int.min");

            if (value.UploadBitsPerSec != 0 && value.UploadBitsPerSec > int.MaxValue)
                throw new ArgumentOutOfRangeException("UploadBitsPerSec > int.max");
        }
    }
}
