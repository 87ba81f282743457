/*
 * Wraps a content-zone step chain with a monitor type, synthetic location id, report window and
 * dirty flag, and keys it by window, location and monitor type. Create turns one test result into
 * a chain of SyntheticNodeContentZoneRawData nodes under one wrapper; for emulated results the
 * chain also holds every step the result links to. The binary record holds the wrapper fields
 * followed by the nested chain. The NoEndOfRecord methods do the same without the closing marker,
 * which Write and Read add. Clone and the copy constructor deep-copy the whole chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public class SyntheticNodeMonitorContentZoneRawData : BaseVersionedData, IBinaryReaderNoEndOfRecord, ICloneable, IEquatable<SyntheticNodeMonitorContentZoneRawData>, IKey, IRandomize, ISyntheticNodeMonitorRawData
    {
        public SyntheticNodeMonitorContentZoneRawData()
        {
        }

        /// <summary>
        /// The nested chain is deep-copied, every next step included, so the copy can be changed
        /// without touching the source.
        /// </summary>
        public SyntheticNodeMonitorContentZoneRawData(SyntheticNodeMonitorContentZoneRawData copyFrom)
            : base(copyFrom)
        {
            _contentZoneRawData = new SyntheticNodeContentZoneRawData(copyFrom._contentZoneRawData);
            _isDirty = copyFrom._isDirty;
            _monitorType = copyFrom._monitorType;
            _reportWindowUtc = copyFrom._reportWindowUtc;
            _syntheticLocationId = copyFrom._syntheticLocationId;
        }

        /// <summary>
        /// If contentZoneRawData is null, the default empty instance is kept. With
        /// doDictionaryClone false the wrapper holds the caller's instance itself. With true it
        /// holds a copy of the whole chain, not just the dictionary.
        /// </summary>
        public SyntheticNodeMonitorContentZoneRawData(AvailableMonitorType monitorType, PrimaryBaseSyntheticNodeTestResultsData resultsData, SyntheticNodeContentZoneRawData contentZoneRawData, bool doDictionaryClone)
        {
            _monitorType = monitorType;
            _syntheticLocationId = resultsData.SyntheticLocationId;
            _reportWindowUtc = resultsData.ReportWindowTime;

            if (null != contentZoneRawData)
            {
                if (false == doDictionaryClone)
                {
                    _contentZoneRawData = contentZoneRawData;
                }
                else
                {
                    _contentZoneRawData = new SyntheticNodeContentZoneRawData(contentZoneRawData);
                }
            }
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// The first node is not cloned, so the wrapper and the loop share it, and linking later
        /// steps onto it adds them to the wrapper's chain. For emulated results with steps A then B
        /// after the first, the loop sets first.NextStepRawData to A's node, then A's
        /// node.NextStepRawData to B's node, and stops when NextStep is null. Dictionaries from the
        /// results are shared, not copied.
        /// </summary>
        public static SyntheticNodeMonitorContentZoneRawData Create(AvailableMonitorType monitorType, SyntheticNodeSingleObjectTestResultsData data)
        {
            SyntheticNodeContentZoneRawData contentZoneRawData = new SyntheticNodeContentZoneRawData(data, false);
            SyntheticNodeMonitorContentZoneRawData monitorContentZoneRawData = new SyntheticNodeMonitorContentZoneRawData(monitorType, data, contentZoneRawData, false);
            if (data is SyntheticNodeEmulatedTestResultsData emulatedTestResultsData)
            {
                SyntheticNodeContentZoneRawData currentContentZoneRawData = contentZoneRawData;
                SyntheticNodeEmulatedTestResultsData nextStepData = emulatedTestResultsData.NextStep;
                while (null != nextStepData)
                {
                    contentZoneRawData = new SyntheticNodeContentZoneRawData(nextStepData, false);
                    // Add link for next one
                    currentContentZoneRawData.NextStepRawData = contentZoneRawData;
                    currentContentZoneRawData = contentZoneRawData;
                    nextStepData = nextStepData.NextStep;
                }
            }
            return monitorContentZoneRawData;
        }

        public virtual object Clone()
        {
            return new SyntheticNodeMonitorContentZoneRawData(this);
        }

        /// <summary>
        /// Writes the same bytes as WriteNoEndOfRecord, followed by the end-of-record marker that
        /// Read expects.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            // Write out the version
            WriteNoEndOfRecord(writer);

            // End of record
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Field order here is the order ReadNoEndOfRecord consumes: base version data, monitor
        /// type, location id as 16 bits, report window in compressed form, dirty flag, then the
        /// nested chain with its own end-of-record marker.
        /// </summary>
        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            // base version
            base.Write(writer);

            // Monitor-Type
            writer.Write((byte)_monitorType);

            // Synthetic-Location-ID
            writer.Write(_syntheticLocationId);

            // Report-Window-UTC
            BinaryFileUtility.WriteDateTime(writer, _reportWindowUtc, DateTimeUtility.Format.Compressed);

            // Is-Dirty
            writer.Write(_isDirty);

            // Content-Zone
            _contentZoneRawData.Write(writer);
        }

        public override void Read(BinaryReader reader)
        {
            ReadNoEndOfRecord(reader);

            // End of record
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// The nested instance is filled in place, and its own Read resets its cached sum and its
        /// version-gated fields.
        /// </summary>
        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            // base version
            base.Read(reader);

            // Monitor-Type
            _monitorType = (AvailableMonitorType)reader.ReadByte();

            // Synthetic-Location-ID
            _syntheticLocationId = reader.ReadInt16();

            // Report-Window-UTC
            BinaryFileUtility.ReadDateTime(reader, ref _reportWindowUtc, DateTimeUtility.Format.Compressed);

            // Is-Dirty
            _isDirty = reader.ReadBoolean();

            // Content-Zone
            _contentZoneRawData.Read(reader);
        }

        /// <summary>
        /// The dirty flag is included, so two records with the same key and content compare unequal
        /// when only one of them is dirty.
        /// </summary>
        public bool Equals(SyntheticNodeMonitorContentZoneRawData other)
        {
            bool ret = base.Equals(other)
                && _monitorType.Equals(other._monitorType)
                && _syntheticLocationId.Equals(other._syntheticLocationId)
                && _reportWindowUtc.Equals(other._reportWindowUtc)
                && _isDirty.Equals(other._isDirty)
                && ObjectUtility.Equals(_contentZoneRawData, other._contentZoneRawData);
            return ret;
        }

        /// <summary>
        /// The wrapper and the nested chain read their versions from the same parameters dictionary
        /// but under different keys, so each version is randomized on its own. The monitor type is
        /// drawn from the numeric values SyntheticUtility builds from its browser-or-emulated flag
        /// set.
        /// </summary>
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear first
            Clear();

            // Version
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // Is-Dirty
            _isDirty = RandomizeUtility.RandomBoolean(parameters, RandomizeIsDirty);

            // Monitor-Type
            _monitorType = (AvailableMonitorType)RandomizeUtility.RandomByte(parameters, RandomizeMonitorType);

            // Synthetic-Location-ID
            _syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);

            // Report-Window-UTC
            _reportWindowUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeReportWindowUtc);

            _contentZoneRawData.Randomize(parameters);
        }

        /// <summary>
        /// The nested instance is cleared in place, not replaced, which also drops its cached
        /// all-steps sum.
        /// </summary>
        public virtual void Clear()
        {
            _contentZoneRawData.Clear();
            _isDirty = false;
            _monitorType = 0;
            _reportWindowUtc = DateTime.MinValue;
            _syntheticLocationId = 0;
        }

        /// <summary>
        /// Five header cells, in the same order as the five cells GetMonitorContent writes for each
        /// row.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter builder = new HtmlWriter();

            builder.Table()
                .Th("Monitor<br/>Type")
                .Th("Synthetic<br/>Location-ID")
                .Th("Report-Window (UTC)")
                .Th("Is-Dirty?")
                .Th("Content-Zones").TrEnd();

            return builder.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter builder = new HtmlWriter();
            builder.Tr()
                .Td(_monitorType)
                .Td(_syntheticLocationId)
                .Td(DateTimeUtility.GetString(_reportWindowUtc, DateTimeUtility.Format.FullMonitor))
                .Td(_isDirty)
                .Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _contentZoneRawData))
                .TrEnd();
            return builder.ToString();
        }

        /// <summary>
        /// Built only from report window, location id and monitor type, so records that differ only
        /// in content or dirty flag share a key.
        /// </summary>
        public string KeyString
        {
            get
            {
                return SyntheticNodeUtility.GetKey(_reportWindowUtc, _syntheticLocationId, (byte)_monitorType);
            }
        }

        public SyntheticNodeContentZoneRawData ContentZoneRawData
        {
            get
            {
                return _contentZoneRawData;
            }
            set
            {
                _contentZoneRawData = value;
            }
        }

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        /// <summary>
        /// This type reads and writes only one layout. The nested chain carries its own version
        /// separately.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                _isDirty = value;
            }
        }

        /// <summary>
        /// Returns KeyString as an object.
        /// </summary>
        public object Key => KeyString;

        public AvailableMonitorType MonitorType
        {
            get
            {
                return _monitorType;
            }

            set
            {
                _monitorType = value;
            }
        }


        public DateTime ReportWindowUtc
        {
            get
            {
                return _reportWindowUtc;
            }
            set
            {
                _reportWindowUtc = value;
            }
        }


        /// <summary>
        /// Always 0, and assignments are ignored. This value is not part of the binary record.
        /// </summary>
        public int SyntheticLocationIdSecondary
        {
            get { return 0; }
            set { ; }
        }

        public short SyntheticLocationId
        {
            get
            {
                return _syntheticLocationId;
            }
            set
            {
                _syntheticLocationId = value;
            }
        }

        // Randomize stuff
        public const string RandomizeVersionKey = "SyntheticNodeMonitorContentZoneData.Version";
        public const string RandomizeIsDirtyKey = "SyntheticNodeMonitorContentZoneData.IsDirty";
        public const string RandomizeMonitorTypeKey = "SyntheticNodeMonitorContentZoneData.MonitorType";
        public const string RandomizeReportWindowUtcKey = "SyntheticNodeMonitorContentZoneData.ReportWindowUtc";
        public const string RandomizeSyntheticLocationIdKey = "SyntheticNodeMonitorContentZoneData.SyntheticLocationId";
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeIsDirty = new RandomizeParameter(RandomizeIsDirtyKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeMonitorType = new RandomizeParameter(RandomizeMonitorTypeKey, SyntheticUtility.ConvertMonitorTypeBitFlagsToNumericArray(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserOrEmulated));
        private static readonly RandomizeParameter RandomizeReportWindowUtc = new RandomizeParameter(RandomizeReportWindowUtcKey, 1, 100);
        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1, 99);
        private const string JsonKeyData = "Data";


        private AvailableMonitorType _monitorType;
        /// <summary>
        /// Starts as an empty instance. Write, Read, Clear and Randomize all call it without a null
        /// check, so they expect it to be non-null.
        /// </summary>
        private SyntheticNodeContentZoneRawData _contentZoneRawData = new SyntheticNodeContentZoneRawData();
        private bool _isDirty;
        private DateTime _reportWindowUtc;
        private short _syntheticLocationId;
    }
}
