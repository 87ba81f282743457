/*
 * Named bandwidth throttle profile with download and upload rates, a latency and a change date.
 * Public auto-properties store the values, and the explicit IBandwidthThrottleSettingsMutable
 * members forward to them.
 */
using System;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class BandwidthThrottleSettings :
        IBandwidthThrottleSettings
      , IBandwidthThrottleSettingsMutable
    {
        public DateTime ChangeDate { get; set; }
        /// <summary>
        /// The rates are int bits per second, so each is capped at 2,147,483,647.
        /// </summary>
        public int DownloadBitsPerSec { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Latency uses the Milliseconds value type rather than a bare number.
        /// </summary>
        public Milliseconds Latency { get; set; }
        public string Name { get; set; }
        public int UploadBitsPerSec { get; set; }

        #region IBandwidthThrottleSettings Explicit Implementation
        /// <summary>
        /// Forwarding keeps one stored value, whether it is set through the class or through the
        /// mutable interface.
        /// </summary>
        DateTime IBandwidthThrottleSettingsMutable.ChangeDate { get => this.ChangeDate; set => this.ChangeDate = value; }
        int IBandwidthThrottleSettingsMutable.DownloadBitsPerSec { get => this.DownloadBitsPerSec; set => this.DownloadBitsPerSec = value; }
        int IBandwidthThrottleSettingsMutable.Id { get => this.Id; set => this.Id = value; }
        Milliseconds IBandwidthThrottleSettingsMutable.Latency { get => this.Latency; set => this.Latency = value; }
        string IBandwidthThrottleSettingsMutable.Name { get => this.Name; set => this.Name = value; }
        int IBandwidthThrottleSettingsMutable.UploadBitsPerSec { get => this.UploadBitsPerSec; set => this.UploadBitsPerSec = value; }
        #endregion IBandwidthThrottleSettings Explicit Implementation
    }
}
