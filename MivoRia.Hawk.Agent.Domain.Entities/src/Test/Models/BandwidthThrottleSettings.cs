/*
 * Carries one bandwidth throttle profile: a name, an id, download and upload rates, a latency held
 * as a Milliseconds value and a change timestamp. Public auto-properties hold the data. Each
 * explicit IBandwidthThrottleSettingsMutable member reads and writes the property of the same
 * name, so both views share one value.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class BandwidthThrottleSettings : IBandwidthThrottleSettings, IBandwidthThrottleSettingsMutable
    {
        #region Public Properties

        /// <summary>size=0x4
        ///  type=DateTime
        ///  offset=0x20</summary>
        public System.DateTime ChangeDate { get; set; }

        /// <summary>size=0x4
        ///  type=int
        ///  offset=0x10</summary>
        public int DownloadBitsPerSec { get; set; }

        /// <summary>size=0x4
        ///  type=int
        ///  offset=0x0</summary>
        public int Id { get; set; }

        /// <summary>size=0x4
        ///  type=int
        ///  offset=0xc</summary>
        public Milliseconds Latency { get; set; }

        /// <summary>size=0x4
        ///  type=string
        ///  offset=0x8</summary>
        public string Name { get; set; }

        /// <summary>size=0x4
        ///  type=int
        ///  offset=0x14</summary>
        public int UploadBitsPerSec { get; set; }

        #endregion Public Properties
        #region Explicit Interface Properties

        /// <summary>
        /// DateTime defaults to DateTime.MinValue until it is assigned. Its Kind is kept as given,
        /// with no conversion to or from UTC.
        /// </summary>
        System.DateTime IBandwidthThrottleSettingsMutable.ChangeDate
        {
            get { return ChangeDate; }
            set { ChangeDate = value; }
        }

        int IBandwidthThrottleSettingsMutable.DownloadBitsPerSec
        {
            get { return DownloadBitsPerSec; }
            set { DownloadBitsPerSec = value; }
        }

        int IBandwidthThrottleSettingsMutable.Id
        {
            get { return Id; }
            set { Id = value; }
        }

        /// <summary>
        /// Latency is kept as the Milliseconds value type, so callers pass a typed duration rather
        /// than a bare number.
        /// </summary>
        Milliseconds IBandwidthThrottleSettingsMutable.Latency
        {
            get { return Latency; }
            set { Latency = value; }
        }

        string IBandwidthThrottleSettingsMutable.Name
        {
            get { return Name; }
            set { Name = value; }
        }

        /// <summary>
        /// Rates are plain ints with no lower bound, so zero or negative values are stored
        /// unchanged.
        /// </summary>
        int IBandwidthThrottleSettingsMutable.UploadBitsPerSec
        {
            get { return UploadBitsPerSec; }
            set { UploadBitsPerSec = value; }
        }

        #endregion Explicit Interface Properties
    }
}
