/*
 * Holds one named bandwidth throttle profile: download and upload rates, a latency figure, an id,
 * a change date and a version. It is exposed through a read-only interface and a mutable interface
 * whose explicit members both forward to the public auto-properties, so one stored value serves
 * all views. No range check is applied to any rate or latency.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederBandwidthThrottleSettings
        : IFeederBandwidthThrottleSettings
        , IFeederBandwidthThrottleSettingsMutable
    {
        /// <summary>
        /// Leaves Name null, every int and Version at 0 and ChangeDate at DateTime.MinValue until
        /// the properties are set.
        /// </summary>
        public FeederBandwidthThrottleSettings()
        {            
        }

        public DateTime ChangeDate { get; set; }
        /// <summary>
        /// An int, so the largest rate it can hold is 2,147,483,647 bits per second, about 2.1
        /// billion. A negative value is stored without complaint, because the property has no
        /// guard.
        /// </summary>
        public int DownloadBitsPerSec { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Stored as a plain int with no unit conversion; the two views read and write it
        /// unchanged.
        /// </summary>
        public int LatencyMSec { get; set; }
        public string Name { get; set; }
        public int UploadBitsPerSec { get; set; }
        public byte Version { get; set; }

        DateTime IFeederBandwidthThrottleSettings.ChangeDate => ChangeDate;
        DateTime IFeederBandwidthThrottleSettingsMutable.ChangeDate
        {
            get => ChangeDate;
            set => ChangeDate = value;
        }

        int IFeederBandwidthThrottleSettings.DownloadBitsPerSec => DownloadBitsPerSec;
        int IFeederBandwidthThrottleSettingsMutable.DownloadBitsPerSec
        {
            get => DownloadBitsPerSec;
            set => DownloadBitsPerSec = value;
        }

        int IFeederBandwidthThrottleSettings.Id => Id;
        int IFeederBandwidthThrottleSettingsMutable.Id
        {
            get => Id;
            set => Id = value;
        }

        int IFeederBandwidthThrottleSettings.LatencyMSec => LatencyMSec;
        int IFeederBandwidthThrottleSettingsMutable.LatencyMSec
        {
            get => LatencyMSec;
            set => LatencyMSec = value;
        }

        string IFeederBandwidthThrottleSettings.Name => Name;
        string IFeederBandwidthThrottleSettingsMutable.Name
        {
            get => Name;
            set => Name = value;
        }

        int IFeederBandwidthThrottleSettings.UploadBitsPerSec => UploadBitsPerSec;
        int IFeederBandwidthThrottleSettingsMutable.UploadBitsPerSec
        {
            get => UploadBitsPerSec;
            set => UploadBitsPerSec = value;
        }

        byte IFeederBandwidthThrottleSettings.Version => Version;
        byte IFeederBandwidthThrottleSettingsMutable.Version
        {
            get => Version;
            set => Version = value;
        }
    }
}
