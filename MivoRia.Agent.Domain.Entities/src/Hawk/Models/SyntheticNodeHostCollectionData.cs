/*
 * Holds the timing breakdown for one host, with DNS, connect, optional SSL, send, wait and receive
 * times in milliseconds, together with a name, a version byte and a reference in _Base to zone
 * data. The list in SyntheticNodeHostCollectionDictionary holds values of this interface type.
 * Each member exists once as an auto-property and twice more as explicit getter-only and
 * getter-setter interface members that read and write it.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class SyntheticNodeHostCollectionData : ISyntheticNodeHostCollectionData, ISyntheticNodeHostCollectionDataMutable
    {

        #region Default Constructor

        public SyntheticNodeHostCollectionData()
        {
        }

        #endregion


        #region ISyntheticNodeHostCollectionData

        /// <summary>
        /// Only the reference is stored, so the zone data it points to is not copied and may be
        /// shared with other objects.
        /// </summary>
        public IBaseZoneData _Base { get; set; }

        /// <summary>
        /// Timings are plain ints with no range check, so negatives are kept as given; no total is
        /// computed here, so a sum such as 5 + 20 + 30 + 100 + 40 = 195 ms is left to callers.
        /// </summary>
        public int ConnectTimeMSec { get; set; }

        public int DnsTimeMSec { get; set; }

        public string NameForSerialization { get; set; }

        public int ReceiveTimeMSec { get; set; }

        public int SendTimeMSec { get; set; }

        /// <summary>
        /// Nullable, unlike the other timings: null stays distinct from 0, so a reader must decide
        /// how to treat a missing value.
        /// </summary>
        public int? SslTimeMSec { get; set; }

        public byte VersionHostCollection { get; set; }

        public int WaitTimeMSec { get; set; }

        IBaseZoneData ISyntheticNodeHostCollectionData._Base => _Base;

        IBaseZoneData ISyntheticNodeHostCollectionDataMutable._Base { get => _Base; set => _Base = value; }

        int ISyntheticNodeHostCollectionData.ConnectTimeMSec => ConnectTimeMSec;

        int ISyntheticNodeHostCollectionDataMutable.ConnectTimeMSec { get => ConnectTimeMSec; set => ConnectTimeMSec = value; }

        int ISyntheticNodeHostCollectionData.DnsTimeMSec => DnsTimeMSec;

        int ISyntheticNodeHostCollectionDataMutable.DnsTimeMSec { get => DnsTimeMSec; set => DnsTimeMSec = value; }

        string ISyntheticNodeHostCollectionData.NameForSerialization => NameForSerialization;

        string ISyntheticNodeHostCollectionDataMutable.NameForSerialization { get => NameForSerialization; set => NameForSerialization = value; }

        int ISyntheticNodeHostCollectionData.ReceiveTimeMSec => ReceiveTimeMSec;

        int ISyntheticNodeHostCollectionDataMutable.ReceiveTimeMSec { get => ReceiveTimeMSec; set => ReceiveTimeMSec = value; }

        int ISyntheticNodeHostCollectionData.SendTimeMSec => SendTimeMSec;

        int ISyntheticNodeHostCollectionDataMutable.SendTimeMSec { get => SendTimeMSec; set => SendTimeMSec = value; }

        int? ISyntheticNodeHostCollectionData.SslTimeMSec => SslTimeMSec;

        int? ISyntheticNodeHostCollectionDataMutable.SslTimeMSec { get => SslTimeMSec; set => SslTimeMSec = value; }

        byte ISyntheticNodeHostCollectionData.VersionHostCollection => VersionHostCollection;

        byte ISyntheticNodeHostCollectionDataMutable.VersionHostCollection { get => VersionHostCollection; set => VersionHostCollection = value; }

        int ISyntheticNodeHostCollectionData.WaitTimeMSec => WaitTimeMSec;

        int ISyntheticNodeHostCollectionDataMutable.WaitTimeMSec { get => WaitTimeMSec; set => WaitTimeMSec = value; }

        #endregion

    }
}
