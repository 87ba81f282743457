/*
 * Holds one named set of bandwidth limits: download and upload rates in bits per second, a latency
 * in milliseconds, an id and a change date. Each value is a public auto-property. Two explicitly
 * implemented interfaces, one getter-only and one with setters, forward to those properties, so
 * both share one state.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using System;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederBandwidthThrottleSettings : IFeederBandwidthThrottleSettings, IFeederBandwidthThrottleSettingsMutable
    {
        DateTime IFeederBandwidthThrottleSettings.ChangeDate => this.ChangeDate;
        DateTime IFeederBandwidthThrottleSettingsMutable.ChangeDate { get => this.ChangeDate; set => this.ChangeDate = value; }
        /// <summary>
        /// The rates are int, so the largest value that can be stored is int.MaxValue,
        /// 2,147,483,647 bits per second, or about 2.1 gigabits per second.
        /// </summary>
        int IFeederBandwidthThrottleSettings.DownloadBitsPerSec => this.DownloadBitsPerSec;
        int IFeederBandwidthThrottleSettingsMutable.DownloadBitsPerSec { get => this.DownloadBitsPerSec; set => this.DownloadBitsPerSec = value; }
        int IFeederBandwidthThrottleSettings.Id => this.Id;
        int IFeederBandwidthThrottleSettingsMutable.Id { get => this.Id; set => this.Id = value; }
        int IFeederBandwidthThrottleSettings.LatencyMSec => this.LatencyMSec;
        int IFeederBandwidthThrottleSettingsMutable.LatencyMSec { get => this.LatencyMSec; set => this.LatencyMSec = value; }
        string IFeederBandwidthThrottleSettings.Name => this.Name;
        string IFeederBandwidthThrottleSettingsMutable.Name { get => this.Name; set => this.Name = value; }
        int IFeederBandwidthThrottleSettings.UploadBitsPerSec => this.UploadBitsPerSec;
        int IFeederBandwidthThrottleSettingsMutable.UploadBitsPerSec { get => this.UploadBitsPerSec; set => this.UploadBitsPerSec = value; }

        /// <summary>
        /// Public Properties
        /// </summary>
        public DateTime ChangeDate { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Setters store any int, including zero and negative values, because this class makes no
        /// range check.
        /// </summary>
        public int DownloadBitsPerSec { get; set; }
        public int LatencyMSec { get; set; }
        public string Name { get; set; }
        public int UploadBitsPerSec { get; set; }

    }
}
