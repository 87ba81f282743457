/*
 * Confidence counts for one division on one report date, keyed by the truncated date and the
 * division id. The class adds its own version byte and the division id after the base counters in
 * the binary record, and a Division-ID column after the date in the monitor table. Reading and
 * randomizing set the version through a private setter that runs ValidateVersionForReading.
 * Writing passes the field by reference to ValidateVersionForWriting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Alerts
    {
    /// <summary>
    /// Serializable data object holding confidence index stats for feeders and data.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class DivisionConfidenceIndexData : BaseConfidenceIndexData,
                                               IEquatable<DivisionConfidenceIndexData>
        {
        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeVersionDivision = new RandomizeParameter(RandomizeVersionDivisionKey, CurrentVersionValueDivision);

        /// <summary>
        /// Separate from the base CurrentVersionValue: this byte versions only the fields added
        /// here and is written right after the base fields.
        /// </summary>
        public const byte CurrentVersionValueDivision = 1;
        public const string ClassName = "DivisionConfidenceIndexData";
        public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";
        public const string RandomizeVersionDivisionKey = ClassName + ".Version";
        /// <summary>
        /// Starts at 1, the current division version, for objects built in code.
        /// </summary>
        private byte _versionDivision = 1;
        private int _divisionId;

        /// <summary>
        /// Division the Feeder has the agent assigned to
        /// </summary>
        public int DivisionId
            {
            get => _divisionId;

            set => _divisionId = value;
            }

        /// <summary>
        /// Defines the object's version for reading history; only settable from inside the class
        /// </summary>
        public byte VersionDivision
            {
            get => _versionDivision;

            private set => _versionDivision = ValidateVersionForReading(value, CurrentVersionValueDivision);
            }

        /// <summary>
        /// Objects whose dates truncate to the same value and that share a division get equal keys.
        /// </summary>
        public (DateTime, int) ValueKey => GetKey(ReportDate, DivisionId);

        public override object Key => ValueKey;

        public DivisionConfidenceIndexData() { }

        public DivisionConfidenceIndexData(DateTime reportDate, int divisionId) : base(reportDate)
            {
            this._divisionId = divisionId;
            }

        public DivisionConfidenceIndexData(DivisionConfidenceIndexData copyFrom) : base(copyFrom)
            {
            _versionDivision = copyFrom._versionDivision;
            _divisionId = copyFrom._divisionId;
            }

        /// <summary>
        /// Applies the base version parameters first, then this class's version key, so one call
        /// prepares both version levels for Randomize.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
            {
            IDictionary<string, RandomizeParameter> local = BaseConfidenceIndexData.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, local, CurrentVersionValueDivision, RandomizeVersionDivisionKey);
            }

        public static (DateTime, int) GetKey(DateTime reportDate, int divisionId)
            {
            return (DateTimeUtility.TruncateToMinute(reportDate, DateTimeUtility.Range.Day), divisionId);
            }

        public override object Clone()
            {
            return new DivisionConfidenceIndexData(this);
            }

        /// <summary>
        /// Layout after the base fields is the division version byte, then the division id as
        /// Int32. The base Write adds the end-of-record marker afterwards.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
            {
            base.WriteNoEndOfRecord(writer);
            writer.Write(ValidateVersionForWriting(ref _versionDivision, CurrentVersionValueDivision));
            writer.Write(_divisionId);
            }

        /// <summary>
        /// Reads in the same order as WriteNoEndOfRecord. Assigning through VersionDivision runs
        /// the reading validation on the stored byte.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
            {
            base.ReadNoEndOfRecord(reader);
            VersionDivision = reader.ReadByte();
            _divisionId = reader.ReadInt32();
            }

        /// <summary>
        /// base.Equals binds to BaseConfidenceIndexData.Equals, so the date and all counters are
        /// compared along with the fields here.
        /// </summary>
        public bool Equals(DivisionConfidenceIndexData other)
            {
            return base.Equals(other) && _versionDivision.Equals(other._versionDivision) && _divisionId.Equals(other._divisionId);
            }

        /// <summary>
        /// Base values are drawn first. The division id then comes from RandomizeDivisionId, whose
        /// bounds are 1 and 10.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
            {
            base.Randomize(parameters);
            VersionDivision = RandomizeUtility.RandomByte(parameters, RandomizeVersionDivision);
            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            }

        protected override string GetMonitorHeaderKeys(MonitorFormat format)
            {
            HtmlWriter sb = new HtmlWriter();
            sb.Append(base.GetMonitorHeaderKeys(format))
               .Th("Division-ID");
            return sb.ToString();
            }

        /// <summary>
        /// Adds the division cell after the base date cell, matching the header order above.
        /// </summary>
        protected override string GetMonitorContentKeys(MonitorFormat format)
            {
            HtmlWriter sb = new HtmlWriter();
            sb.Append(base.GetMonitorContentKeys(format))
               .Td(_divisionId);
            return sb.ToString();
            }
        }
    }
