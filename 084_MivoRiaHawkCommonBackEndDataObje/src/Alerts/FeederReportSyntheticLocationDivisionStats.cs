/*
 * Confidence counts for one division and one synthetic location on one report date, built from a
 * ReportSyntheticLocationDivisionStats entity row or by copying. The class extends the base record
 * with its own version byte, the division id and a 16-bit location id, and adds two key columns to
 * the monitor table. It offers three views of its identity: a tuple key using the truncated date,
 * a comma-separated name, and an ordering by full date, division and location. Reads and
 * randomizing go through the private VersionLocal setter so the reading validation runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Alerts
    {
    /// <summary>
    /// Serializable data object holding confidence index stats for feeders and data.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class FeederReportSyntheticLocationDivisionStats : BaseConfidenceIndexData,
                                                              IComparable<FeederReportSyntheticLocationDivisionStats>,
                                                              IEquatable<FeederReportSyntheticLocationDivisionStats>,
                                                              IName
        {
        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1, 100);
        private static readonly RandomizeParameter RandomizeVersionLocal = new RandomizeParameter(RandomizeVersionLocalKey, CurrentVersionValueLocal);

        /// <summary>
        /// Versions only the fields this class adds, independently of the base counter version.
        /// </summary>
        public const byte CurrentVersionValueLocal = 1;
        public const string ClassName = "FeederReportSyntheticLocationDivisionStats";
        public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";
        public const string RandomizeSyntheticLocationIdKey = ClassName + ".SyntheticLocationId";
        public const string RandomizeVersionLocalKey = ClassName + ".Version";
        private byte _versionLocal = 1;
        private int _divisionId;
        /// <summary>
        /// Stored as short, so the record holds two bytes for it and only Int16 values fit.
        /// </summary>
        private short _syntheticLocationId;

        /// <summary>
        /// Division the Feeder has the agent assigned to
        /// </summary>
        public int DivisionId
            {
            get => _divisionId;

            set => _divisionId = value;
            }

        /// <summary>
        /// The date part is truncated through DateTimeUtility, while ReportDate itself stays
        /// unchanged.
        /// </summary>
        public (DateTime, int, short) ValueKey => GetKey(ReportDate, DivisionId, SyntheticLocationId);

        /// <summary>
        /// Synthetic Location that the feeder is connected to
        /// </summary>
        public short SyntheticLocationId
            {
            get => _syntheticLocationId;

            set => _syntheticLocationId = value;
            }

        /// <summary>
        /// Defines the object's version for reading history; only settable from inside the class
        /// </summary>
        public byte VersionLocal
            {
            get => _versionLocal;

            private set => _versionLocal = ValidateVersionForReading(value, CurrentVersionValueLocal);
            }

        public override object Key => ValueKey;

        /// <summary>
        /// Uses the formatted date, not the truncated one. For example, division 3 and location 12
        /// give the date string followed by ",3,12".
        /// </summary>
        public string Name => GetName(ReportDate, DivisionId, SyntheticLocationId);

        public FeederReportSyntheticLocationDivisionStats() { }

        /// <summary>
        /// The counters and date come from the base entity constructor; only the two ids are copied
        /// here, and the local version stays at 1.
        /// </summary>
        public FeederReportSyntheticLocationDivisionStats(ReportSyntheticLocationDivisionStats stats) : base(stats)
            {
            DivisionId = stats.DivisionId;
            SyntheticLocationId = stats.SyntheticLocationId;
            }

        /// <summary>
        /// Also copies the local version, so the clone writes with the same local version as the
        /// source.
        /// </summary>
        public FeederReportSyntheticLocationDivisionStats(FeederReportSyntheticLocationDivisionStats copyFrom) : base(copyFrom)
            {
            _versionLocal = copyFrom._versionLocal;
            _divisionId = copyFrom._divisionId;
            SyntheticLocationId = copyFrom.SyntheticLocationId;
            }

        /// <summary>
        /// Chains the base version parameters, then this class's local version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
            {
            IDictionary<string, RandomizeParameter> local = BaseConfidenceIndexData.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, local, CurrentVersionValueLocal, RandomizeVersionLocalKey);
            }

        public static (DateTime, int, short) GetKey(DateTime reportDate, int divisionId, short syntheticLocationId)
            {
            return (DateTimeUtility.TruncateToMinute(reportDate, DateTimeUtility.Range.Day), divisionId, syntheticLocationId);
            }

        public static string GetName(DateTime reportDate, int divisionId, short syntheticLocationId)
            {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", reportDate.GetString(DateTimeUtility.Format.Date), divisionId, syntheticLocationId);
            }

        /// <summary>
        /// Orders by full ReportDate, then division, then location. Because Key truncates the date,
        /// two objects can share a Key and still compare unequal here. A null argument throws when
        /// its ReportDate is read.
        /// </summary>
        public int CompareTo(FeederReportSyntheticLocationDivisionStats other)
            {
            int test = ReportDate.CompareTo(other.ReportDate);
            if (test == 0)
                {
                test = DivisionId.CompareTo(other.DivisionId);
                if (test == 0)
                    {
                    test = SyntheticLocationId.CompareTo(other.SyntheticLocationId);
                    }
                }

            return test;
            }

        public override object Clone()
            {
            return new FeederReportSyntheticLocationDivisionStats(this);
            }

        /// <summary>
        /// After the base fields come the local version byte, the division id as Int32 and the
        /// location id as Int16. ReadNoEndOfRecord must read the same types in the same order.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
            {
            base.WriteNoEndOfRecord(writer);
            writer.Write(ValidateVersionForWriting(ref _versionLocal, CurrentVersionValueLocal));
            writer.Write(_divisionId);
            writer.Write(_syntheticLocationId);
            }

        /// <summary>
        /// ReadInt16 matches the two-byte write above, and the version byte goes through the
        /// setter's reading validation.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
            {
            base.ReadNoEndOfRecord(reader);
            VersionLocal = reader.ReadByte();
            _divisionId = reader.ReadInt32();
            SyntheticLocationId = reader.ReadInt16();
            }

        /// <summary>
        /// As in the division class, base.Equals compares the date and all counters before the
        /// local version and ids.
        /// </summary>
        public bool Equals(FeederReportSyntheticLocationDivisionStats other)
            {
            return base.Equals(other) && _versionLocal.Equals(other._versionLocal) && _divisionId.Equals(other._divisionId) && SyntheticLocationId.Equals(other.SyntheticLocationId);
            }

        /// <summary>
        /// Base values are drawn first. The location id is then drawn as a short with bounds 1 and
        /// 100, and the division id with bounds 1 and 10.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
            {
            base.Randomize(parameters);
            VersionLocal = RandomizeUtility.RandomByte(parameters, RandomizeVersionLocal);
            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            SyntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
            }

        /// <summary>
        /// Adds Division-ID and Synthetic Location-ID after the base date column.
        /// GetMonitorContentKeys below adds its cells in the same order.
        /// </summary>
        protected override string GetMonitorHeaderKeys(MonitorFormat format)
            {
            HtmlWriter sb = new HtmlWriter();
            sb.Append(base.GetMonitorHeaderKeys(format))
               .Th("Division-ID")
               .Th("Synthetic<br/>Location-ID");
            return sb.ToString();
            }

        protected override string GetMonitorContentKeys(MonitorFormat format)
            {
            HtmlWriter sb = new HtmlWriter();
            sb.Append(base.GetMonitorContentKeys(format))
               .Td(_divisionId)
               .Td(_syntheticLocationId);
            return sb.ToString();
            }
        }
    }
