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
    /// Confidence index stats (tests and failures by kind) of one synthetic location and report day.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class SyntheticLocationConfidenceIndexData : BaseConfidenceIndexData,
                                               IEquatable<SyntheticLocationConfidenceIndexData>
        {
        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeVersionSyntheticLocation = new RandomizeParameter(RandomizeVersionSyntheticLocationKey, CurrentVersionValueSyntheticLocation);

        /// <summary>
        /// Version of the location fields, kept apart from the base version so each layer's layout
        /// can change on its own.
        /// </summary>
        public const byte CurrentVersionValueSyntheticLocation = 1;
        public const string ClassName = "SyntheticLocationConfidenceIndexData";
        public const string RandomizeSyntheticLocationIdKey = ClassName + ".SyntheticLocationId";
        public const string RandomizeVersionSyntheticLocationKey = ClassName + ".Version";
        private byte _versionSyntheticLocation = 1;
        private int _syntheticLocationId;

        /// <summary>
        /// Synthetic location the tests ran from
        /// </summary>
        public int SyntheticLocationId
            {
            get => _syntheticLocationId;

            set => _syntheticLocationId = value;
            }

        /// <summary>
        /// Defines the object's version for reading history; only settable from inside the class
        /// </summary>
        public byte VersionSyntheticLocation
            {
            get => _versionSyntheticLocation;

            // Validation applies on reads and randomizing; copying sets the field directly.
            private set => _versionSyntheticLocation = ValidateVersionForReading(value, CurrentVersionValueSyntheticLocation);
            }

        /// <summary>
        /// The key truncates the report date to the day, so two records for the same location on
        /// the same date share a key whatever their time.
        /// </summary>
        public (DateTime, int) ValueKey => GetKey(ReportDate, SyntheticLocationId);

        public override object Key => ValueKey;

        public SyntheticLocationConfidenceIndexData() { }

        public SyntheticLocationConfidenceIndexData(DateTime reportDate, int syntheticLocationId) : base(reportDate)
            {
            this._syntheticLocationId = syntheticLocationId;
            }

        public SyntheticLocationConfidenceIndexData(SyntheticLocationConfidenceIndexData copyFrom) : base(copyFrom)
            {
            _versionSyntheticLocation = copyFrom._versionSyntheticLocation;
            _syntheticLocationId = copyFrom._syntheticLocationId;
            }

        /// <summary>
        /// Applies the base version filter first, then the location version filter, so both version
        /// keys are honoured.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
            {
            IDictionary<string, RandomizeParameter> local = BaseConfidenceIndexData.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, local, CurrentVersionValueSyntheticLocation, RandomizeVersionSyntheticLocationKey);
            }

        public static (DateTime, int) GetKey(DateTime reportDate, int syntheticLocationId)
            {
            return (DateTimeUtility.TruncateToMinute(reportDate, DateTimeUtility.Range.Day), syntheticLocationId);
            }

        public override object Clone()
            {
            return new SyntheticLocationConfidenceIndexData(this);
            }

        /// <summary>
        /// The location fields follow the base fields and come before the end-of-record marker that
        /// Write appends.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
            {
            base.WriteNoEndOfRecord(writer);
            // Validates and may adjust the location version field through ref before writing it.
            writer.Write(ValidateVersionForWriting(ref _versionSyntheticLocation, CurrentVersionValueSyntheticLocation));
            writer.Write(_syntheticLocationId);
            }

        /// <summary>
        /// Must read in the same order as WriteNoEndOfRecord: base fields, then location version
        /// byte, then location id.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
            {
            base.ReadNoEndOfRecord(reader);
            VersionSyntheticLocation = reader.ReadByte();
            _syntheticLocationId = reader.ReadInt32();
            }

        public bool Equals(SyntheticLocationConfidenceIndexData other)
            {
            return base.Equals(other) && _versionSyntheticLocation.Equals(other._versionSyntheticLocation) && _syntheticLocationId.Equals(other._syntheticLocationId);
            }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
            {
            // The base randomizes first, so the base version and counters are set before the
            // location fields.
            base.Randomize(parameters);
            VersionSyntheticLocation = RandomizeUtility.RandomByte(parameters, RandomizeVersionSyntheticLocation);
            _syntheticLocationId = RandomizeUtility.RandomInt(parameters, RandomizeSyntheticLocationId);
            }

        protected override string GetMonitorHeaderKeys(MonitorFormat format)
            {
            HtmlWriter sb = new HtmlWriter();
            sb.Append(base.GetMonitorHeaderKeys(format))
               .Th("Synthetic-Location-ID");
            return sb.ToString();
            }

        protected override string GetMonitorContentKeys(MonitorFormat format)
            {
            HtmlWriter sb = new HtmlWriter();
            sb.Append(base.GetMonitorContentKeys(format))
               .Td(_syntheticLocationId);
            return sb.ToString();
            }
        }
    }
