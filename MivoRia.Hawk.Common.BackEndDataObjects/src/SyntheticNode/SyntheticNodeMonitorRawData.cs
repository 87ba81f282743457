/*
 * Holds one synthetic-node monitor sample: a monitor type, a location id, an optional secondary
 * location id, a report window time, a machine name and a payload whose type depends on the
 * monitor type. The payload is either built from the monitor type through
 * SyntheticNodeUtility.CreateRawData or supplied by the caller, and the RawData setter links it
 * back to this instance. Binary reading and writing are versioned: the base class handles its own
 * part and the version first, then the monitor type byte and payload follow, and later fields
 * appear only when Version is above 1, 2, 3 or 4. The JSON and XML paths carry only the monitor
 * type and payload, so the monitor type must be set before any ReadNoMonitorData call. Equality
 * checks location, time, name and payload only when either side was read from binary.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public class SyntheticNodeMonitorRawData : BaseVersionedData, IBinaryReaderNoEndOfRecord, ICloneable, IComparable<SyntheticNodeMonitorRawData>, IEquatable<SyntheticNodeMonitorRawData>, IJsonReaderWriter, IKey, IRandomize, ISyntheticNodeMonitorRawData
    {
        /// <summary>
        /// Default randomization settings handed to RandomizeUtility together with the caller's
        /// parameter dictionary; the Key constants below give their names.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeHasSyntheticLocationDestinationId = new BooleanRandomizeParameter(RandomizeHasSyntheticLocationDestinationIdKey, 20);
        /// <summary>
        /// Both monitor-type settings use the same key, so GetDataWebhookVersionParameters can swap
        /// the billing set for the webhook set under that one name.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMonitorType = new RandomizeParameter(RandomizeMonitorTypeKey, SyntheticUtility.MonitorTypesForBilling.Select(monitor => (long)monitor).ToArray());
        private static readonly RandomizeParameter RandomizeMonitorTypeForWebhooks = new RandomizeParameter(RandomizeMonitorTypeKey, SyntheticUtility.MonitorTypesForDataWebhook.Select(monitor => (long)monitor).ToArray());
        private static readonly RandomizeParameter RandomizeReportWindowUtc = new RandomizeParameter(RandomizeReportWindowUtcKey, 1, 100);
        private static readonly RandomizeParameter RandomizeSyntheticLocationDestinationId = new RandomizeParameter(RandomizeSyntheticLocationDestinationIdKey, 1, 100);
        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1, 100);
        private static readonly RandomizeParameter RandomizeSyntheticMachineName = new EnglishStringRandomizeParameter(RandomizeSyntheticMachineNameKey, RandomizeStringCase.Random, 8, 16);

        /// <summary>
        /// Newest binary layout; the read and write methods gate fields on Version being above 1,
        /// 2, 3 and 4, so every version from 1 to 5 stays readable.
        /// </summary>
        public const byte CurrentVersionValue = 5;
        public const string ClassName = "SyntheticNodeMonitorRawData";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeHasSyntheticLocationDestinationIdKey = ClassName + ".HasSyntheticLocationDestinationId";
        public const string RandomizeMonitorTypeKey = ClassName + ".MonitorType";
        public const string RandomizeReportWindowUtcKey = ClassName + ".ReportWindowUtc";
        public const string RandomizeSyntheticLocationDestinationIdKey = ClassName + ".SyntheticLocationDestinationId";
        public const string RandomizeSyntheticLocationIdKey = ClassName + ".SyntheticLocationId";
        public const string RandomizeSyntheticMachineNameKey = ClassName + ".SyntheticMachineName";

        private const string JsonKeyData = "Data";

        private AvailableMonitorType _monitorType;
        private DateTime _reportWindowUtc;
        private short _syntheticLocationId;

        /// <summary>
        /// Type-specific payload; many members dereference it without a null check, so most of this
        /// object needs it to be set.
        /// </summary>
        private BaseSyntheticNodeRawData _rawData;
        private string _syntheticMachineName;

        /// <summary>
        /// Set by binary reads and cleared by JSON, XML and monitor-data reads; Equals uses it to
        /// decide how many fields to compare.
        /// </summary>
        protected bool _isReadFromBinary;

        /// <summary>
        /// Includes the secondary id, so samples that differ only by destination get different
        /// keys; the last argument is always 0 here.
        /// </summary>
        public string KeyString => SyntheticNodeUtility.GetKey(_reportWindowUtc, _syntheticLocationId, (byte)_monitorType, SyntheticLocationIdSecondary, 0);

        public (long, int, byte, int) KeyTuple => SyntheticNodeUtility.GetKeyTuple(_reportWindowUtc, _syntheticLocationId, (byte)_monitorType, SyntheticLocationIdSecondary);

        /// <summary>
        /// Reads IsVerifyOnError from the payload, so RawData must be set before this is used.
        /// </summary>
        public (long, int, byte, int, bool, long) RealtimeKeyTuple => (_reportWindowUtc.Ticks, _syntheticLocationId, (byte)_monitorType, SyntheticLocationIdSecondary, _rawData.IsVerifyOnError, 0);

        public string KeyStringScheduleWindowNode => SyntheticNodeUtility.GetKeyScheduleWindowNode(_reportWindowUtc, _syntheticLocationId);

        /// <summary>
        /// The setter is private; CreateRawData, UpdateRawData and the readers go through it so
        /// every new payload points back to this instance.
        /// </summary>
        public BaseSyntheticNodeRawData RawData
        {
            get => _rawData;
            private set
            {
                _rawData = value;

                if (null != _rawData)
                {
                    _rawData.MonitorRawData = this;
                }
            }
        }

        /// <summary>
        /// An unset window (DateTime.MinValue), as after Clear or a version 1 binary read, falls
        /// back to the payload's ActualRuntimeUtc; in that case the payload must exist.
        /// </summary>
        public DateTime ReportWindowUtcEffective
        {
            get
            {
                var result = _reportWindowUtc;

                if (result.Equals(DateTime.MinValue))
                {
                    result = _rawData.ActualRuntimeUtc;
                }

                return result;
            }
        }

        public DateTime ReportWindowUtcInternal => _reportWindowUtc;
        /// <summary>
        /// Lazily computed window buckets; Clear and ReadNoEndOfRecord reset them to null so they
        /// are rebuilt from the new window.
        /// </summary>
        private DateTime? _reportWindowUtc1Hour;
        private DateTime? _reportWindowUtc5Minute;
        /// <summary>
        /// Truncates to the hour: 10:47:12.500 becomes 10:00:00, because Date drops the time and
        /// only the hour is added back.
        /// </summary>
        public DateTime ReportWindowUtcInternal1Hour => _reportWindowUtc1Hour ?? (_reportWindowUtc1Hour = _reportWindowUtc.Date.AddHours(_reportWindowUtc.Hour)).Value;

        /// <summary>
        /// Rounds down to a five-minute boundary: for 10:47:12 the minute 47 minus 47 % 5 = 2 gives
        /// 45, so the result is 10:45:00.
        /// </summary>
        public DateTime ReportWindowUtcInternal5Minute => _reportWindowUtc5Minute ?? (_reportWindowUtc5Minute = _reportWindowUtc.Date.AddHours(_reportWindowUtc.Hour).AddMinutes(_reportWindowUtc.Minute - (_reportWindowUtc.Minute % 5))).Value;

        public int ReportWindowUtcInternalMinute => _reportWindowUtc.Minute;

        public int SyntheticLocationIdSecondary { get; set; }

        /// <summary>
        /// The value goes through ConfigParameter.SetMember with the limit 64 and the randomize
        /// key; the result is interned so repeated machine names share one string instance.
        /// </summary>
        public string SyntheticMachineName
        {
            get => _syntheticMachineName;
            set
            {
                var syntheticMachineName = _syntheticMachineName;

                ConfigParameter.SetMember(ref syntheticMachineName, value, 64, RandomizeSyntheticMachineNameKey, ConfigParameter.SetMemberOptions.None);

                _syntheticMachineName = null != syntheticMachineName ? string.Intern(syntheticMachineName) : null;
            }
        }

        public bool IsNewData { get; set; }

        public long TestId { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Delegated to the payload, so it requires RawData to be set.
        /// </summary>
        public bool IsDirty
        {
            get => _rawData.IsDirty;
            set => _rawData.IsDirty = value;
        }

        public object Key => KeyString;

        public AvailableMonitorType MonitorType
        {
            get => _monitorType;
            set => _monitorType = value;
        }

        /// <summary>
        /// The getter returns the effective window, so after setting DateTime.MinValue it returns
        /// the payload runtime; use ReportWindowUtcInternal for the stored value.
        /// </summary>
        public DateTime ReportWindowUtc
        {
            get => ReportWindowUtcEffective;
            set => _reportWindowUtc = value;
        }

        public short SyntheticLocationId
        {
            get => _syntheticLocationId;
            set => _syntheticLocationId = value;
        }

        public SyntheticNodeMonitorRawData()
        {
        }

        /// <summary>
        /// The payload is cloned so the copy and the source never share one; the cached hour and
        /// five-minute windows, TestId and _isReadFromBinary are not carried over and start at
        /// their defaults.
        /// </summary>
        public SyntheticNodeMonitorRawData(SyntheticNodeMonitorRawData copyFrom) : base(copyFrom)
        {
            IsNewData = copyFrom.IsNewData;

            _monitorType = copyFrom._monitorType;
            _reportWindowUtc = copyFrom._reportWindowUtc;
            SyntheticLocationIdSecondary = copyFrom.SyntheticLocationIdSecondary;
            _syntheticLocationId = copyFrom._syntheticLocationId;
            _syntheticMachineName = copyFrom._syntheticMachineName;

            if (null != copyFrom._rawData)
                RawData = (BaseSyntheticNodeRawData)copyFrom._rawData.Clone();
        }

        /// <summary>
        /// Only the monitor type is set; location, window and name keep their defaults while a
        /// matching empty payload is created.
        /// </summary>
        public SyntheticNodeMonitorRawData(AvailableMonitorType monitorType)
        {
            _monitorType = monitorType;

            CreateRawData();
        }

        public SyntheticNodeMonitorRawData(AvailableMonitorType monitorType, short syntheticLocationId, DateTime reportWindowUtc, int syntheticLocationSecondaryId = 0)
        {
            _monitorType = monitorType;
            _reportWindowUtc = reportWindowUtc;
            _syntheticLocationId = syntheticLocationId;
            SyntheticLocationIdSecondary = syntheticLocationSecondaryId;

            CreateRawData();
        }

        /// <summary>
        /// Takes the caller's payload as is instead of creating one; a null payload is rejected.
        /// </summary>
        public SyntheticNodeMonitorRawData(AvailableMonitorType monitorType, short syntheticLocationId, DateTime reportWindowUtc, BaseSyntheticNodeRawData rawData, int syntheticLocationIdSecondary = 0)
        {
            if (null == rawData)
                throw new ArgumentNullException(nameof(rawData));

            _monitorType = monitorType;
            _reportWindowUtc = reportWindowUtc;
            _syntheticLocationId = syntheticLocationId;
            RawData = rawData;
            SyntheticLocationIdSecondary = syntheticLocationIdSecondary;
        }

        /// <summary>
        /// Window, location ids and machine name come from the primary test results; the machine
        /// name passes through the property setter, so it is limited and interned like any other
        /// assignment.
        /// </summary>
        public SyntheticNodeMonitorRawData(AvailableMonitorType monitorType, PrimaryBaseSyntheticNodeTestResultsData snData, BaseSyntheticNodeRawData rawData, Results resultsFromVerifyOnError = null)
        {
            if (null == rawData)
                throw new ArgumentNullException(nameof(rawData));

            _monitorType = monitorType;
            _reportWindowUtc = snData.ReportWindowTime;

            // Use 'Report Time' of the verify on error test if non has been provided by the primary location.
            if (_reportWindowUtc.Equals(DateTime.MinValue) && resultsFromVerifyOnError != null)
            {
                var vonePrim = resultsFromVerifyOnError.PrimaryBaseSyntheticNodeTestResults;
                if (vonePrim != null)
                {
                    _reportWindowUtc = vonePrim.ReportWindowTime;
                }
            }

            SyntheticLocationIdSecondary = snData.SyntheticLocationIdSecondaryForMerging;
            _syntheticLocationId = snData.SyntheticLocationId;
            SyntheticMachineName = snData.SyntheticMachineName;
            RawData = rawData;
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Replaces the monitor-type entry of the returned dictionary so randomized types are drawn
        /// from the data-webhook set instead of the billing set.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetDataWebhookVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var result = GetVersionParameters(version, parameters);
            result[RandomizeMonitorTypeForWebhooks.Name] = RandomizeMonitorTypeForWebhooks;

            return result;
        }

        /// <summary>
        /// Virtual so derived types can return their own copies; here it uses the copy constructor,
        /// which also clones the payload.
        /// </summary>
        public virtual object Clone()
        {
            return new SyntheticNodeMonitorRawData(this);
        }

        /// <summary>
        /// Any object that is not this type, null included, sorts before this one with -1.
        /// </summary>
        public int CompareTo(object other)
        {
            if (other is SyntheticNodeMonitorRawData otherRawData)
                return CompareTo(otherRawData);

            return -1;
        }

        /// <summary>
        /// Sort order is the effective window, then the payload, monitor type, location id and
        /// secondary id; this instance's payload must be set. Example: equal windows and payloads
        /// with types 2 and 3 put type 2 first.
        /// </summary>
        public int CompareTo(SyntheticNodeMonitorRawData other)
        {
            var result = ReportWindowUtcEffective.CompareTo(other.ReportWindowUtcEffective);

            if (0 == result)
            {
                result = _rawData.CompareTo(other._rawData);

                if (0 == result)
                {
                    result = _monitorType.CompareTo(other._monitorType);

                    if (0 == result)
                    {
                        result = _syntheticLocationId.CompareTo(other._syntheticLocationId);

                        if (0 == result)
                        {
                            result = SyntheticLocationIdSecondary.CompareTo(other.SyntheticLocationIdSecondary);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the record and then an end-of-record marker; Read expects the same marker after
        /// the fields.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            WriteNoEndOfRecord(writer);

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Field order must match ReadNoEndOfRecord exactly. Version 1 writes only the type byte
        /// and payload; 2 and 3 add the location id and a BackEnd-format window, with 3 also adding
        /// the machine name; 4 switches to the default DateTime format; 5 also appends the
        /// secondary id as Int32.
        /// </summary>
        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write((byte)_monitorType);
            _rawData.Write(writer);

            var version = Version;

            if (1 < version)
            {
                writer.Write(_syntheticLocationId);

                if (3 < version)
                {
                    BinaryFileUtility.WriteDateTime(writer, _reportWindowUtc);
                }
                else
                {
                    BinaryFileUtility.WriteDateTime(writer, _reportWindowUtc, DateTimeUtility.Format.BackEnd);
                }

                if (2 < version)
                {
                    BinaryFileUtility.WriteVarString1(writer, _syntheticMachineName);

                    if (4 < version)
                        writer.Write(SyntheticLocationIdSecondary);
                }
            }
        }

        /// <summary>
        /// Uses the default payload factory.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            Read(reader, null);
        }

        /// <summary>
        /// The optional factory lets the caller choose the payload type for the monitor type read
        /// from the stream.
        /// </summary>
        public void Read(BinaryReader reader, Func<AvailableMonitorType, BaseSyntheticNodeRawData> actionCreateRawDataOverride)
        {
            if (null != actionCreateRawDataOverride)
                ReadNoEndOfRecord(reader, actionCreateRawDataOverride);
            else
                ReadNoEndOfRecord(reader);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            ReadNoEndOfRecord(reader, null);
        }

        /// <summary>
        /// Version is known only after base.Read, and the payload type only after the type byte, so
        /// the order of these steps is fixed.
        /// </summary>
        public void ReadNoEndOfRecord(BinaryReader reader, Func<AvailableMonitorType, BaseSyntheticNodeRawData> actionCreateRawDataOverride)
        {
            _isReadFromBinary = true;

            base.Read(reader);

            _monitorType = (AvailableMonitorType)reader.ReadByte();

            // A factory that returns null falls back to the default payload for this monitor type.
            var rawData = actionCreateRawDataOverride?.Invoke(_monitorType);

            if (null == rawData)
            {
                rawData = SyntheticNodeUtility.CreateRawData(_monitorType);
            }

            RawData = rawData;
            _rawData.Read(reader);

            var version = Version;

            // Fields are reset before the version-gated reads so an older record never keeps
            // values from an earlier read or cached window buckets.
            _reportWindowUtc = DateTime.MinValue;
            _syntheticMachineName = null;
            SyntheticLocationIdSecondary = 0;
            _reportWindowUtc1Hour = null;
            _reportWindowUtc5Minute = null;

            if (1 < version)
            {
                _syntheticLocationId = reader.ReadInt16();
                // The location id is pushed into the payload so both hold the same value after a
                // read.
                _rawData.SyntheticLocationId = _syntheticLocationId;

                if (3 < version)
                {
                    BinaryFileUtility.ReadDateTime(reader, ref _reportWindowUtc);
                }
                else
                {
                    BinaryFileUtility.ReadDateTime(reader, ref _reportWindowUtc, DateTimeUtility.Format.BackEnd);
                }

                if (2 < version)
                {
                    string syntheticMachineName = "";

                    BinaryFileUtility.ReadVarString1(reader, ref syntheticMachineName);

                    // Interned as in the property setter; the read bypasses that setter and its
                    // limit.
                    _syntheticMachineName = null != syntheticMachineName ? string.Intern(syntheticMachineName) : null;

                    if (4 < version)
                        SyntheticLocationIdSecondary = reader.ReadInt32();
                }
            }
            else
            {
                // Version 1 records do not store the location id, so it is taken from the payload.
                _syntheticLocationId = _rawData.SyntheticLocationId;
            }
        }

        /// <summary>
        /// Writes "V" and "MonitorTypeId", then lets the payload add its own keys to the same
        /// dictionary, so payload keys share one level with these two.
        /// </summary>
        public virtual void Write(out JsonObject writer)
        {
            var dictionary = new Dictionary<string, JsonObject>();

            writer = new JsonObject(dictionary);

            dictionary["V"] = new JsonObject((long)Version);

            dictionary["MonitorTypeId"] = new JsonObject((long)_monitorType);
            WriteNoMonitorData(dictionary);
        }

        /// <summary>
        /// Adds payload keys to the caller's dictionary; nothing is written when there is no
        /// payload.
        /// </summary>
        public virtual void WriteNoMonitorData(IDictionary<string, JsonObject> dictionary)
        {
            if (_rawData != null)
                _rawData.Write(dictionary);
        }

        /// <summary>
        /// Clear runs first, but it does not reset Version, so a missing "V" keeps the previous
        /// version. The version is clamped before the byte cast: 300 becomes 255 and -1 becomes 0.
        /// A missing "MonitorTypeId" leaves the type at 0, and a non-dictionary input returns with
        /// the payload untouched.
        /// </summary>
        public virtual void Read(JsonObject reader)
        {
            Clear();

            _isReadFromBinary = false;

            var dictionary = reader.DictionaryObject;

            if (null == dictionary)
                return;

            if (dictionary.TryGetValue("V", out var value) && value.IsInteger)
                Version = (byte)Math.Min(255, Math.Max(0, value.IntegerObject));

            if (dictionary.TryGetValue("MonitorTypeId", out value) && value.IsInteger)
                _monitorType = (AvailableMonitorType)(int)value.IntegerObject;

            ReadNoMonitorData(reader);
        }

        /// <summary>
        /// Always replaces the payload with a fresh one for the current monitor type, so the type
        /// must be set before this call; if the factory yields null, nothing is read.
        /// </summary>
        public virtual void ReadNoMonitorData(IDictionary<string, JsonObject> dictionary)
        {
            _isReadFromBinary = false;

            RawData = SyntheticNodeUtility.CreateRawData(_monitorType);

            _rawData?.Read(dictionary);
        }

        public virtual void ReadNoMonitorData(JsonObject reader)
        {
            _isReadFromBinary = false;

            RawData = SyntheticNodeUtility.CreateRawData(_monitorType);

            _rawData?.Read(reader);
        }

        /// <summary>
        /// Only the payload is written to XML; the monitor type and key fields are not.
        /// </summary>
        public virtual void WriteNoMonitorData(XmlNode parent, XmlDocument document)
        {
            if (null != _rawData)
                _rawData.Write(parent, document);
        }

        /// <summary>
        /// Like the JSON overloads, it builds a new payload from the current monitor type before
        /// reading.
        /// </summary>
        public virtual void ReadNoMonitorData(XmlNode parent)
        {
            _isReadFromBinary = false;

            RawData = SyntheticNodeUtility.CreateRawData(_monitorType);

            _rawData?.Read(parent);
        }

        /// <summary>
        /// Base data and monitor type are always compared; location, window, machine name,
        /// secondary id and payload are compared only if either side was read from binary. Example:
        /// two JSON-read samples of the same type but with different location ids are equal.
        /// </summary>
        public bool Equals(SyntheticNodeMonitorRawData other)
        {
            var compareBinaryData = _isReadFromBinary || other._isReadFromBinary;

            return base.Equals(other) && _monitorType.Equals(other._monitorType) &&
                (!compareBinaryData ||
                    (SyntheticLocationIdSecondary.Equals(other.SyntheticLocationIdSecondary) &&
                     _syntheticLocationId.Equals(other._syntheticLocationId) &&
                     _reportWindowUtc.Equals(other._reportWindowUtc) &&
                     string.Equals(_syntheticMachineName, other._syntheticMachineName) &&
                     ObjectUtility.Equals(_rawData, other._rawData)));
        }

        /// <summary>
        /// Clear, then draw version and type, then build and randomize a matching payload; the
        /// later fields are gated by version in the same steps as the binary layout.
        /// </summary>
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _monitorType = (AvailableMonitorType)RandomizeUtility.RandomByte(parameters, RandomizeMonitorType);

            RawData = SyntheticNodeUtility.CreateRawData(_monitorType);
            _rawData.Randomize(parameters);

            var version = Version;

            _reportWindowUtc = DateTime.MinValue;
            _syntheticMachineName = null;
            SyntheticLocationIdSecondary = 0;

            if (1 < version)
            {
                _syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);

                _reportWindowUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeReportWindowUtc);

                if (2 < version)
                {
                    SyntheticMachineName = RandomizeUtility.RandomString(parameters, RandomizeSyntheticMachineName);

                    if (4 < version)
                    {
                        // Ping and traceroute types may get a random destination location id,
                        // while BGP types may get the fixed secondary id 1; other types keep 0.
                        if ((SyntheticUtility.IsSyntheticPingMonitorType(_monitorType) ||
                             SyntheticUtility.IsSyntheticTraceRouteMonitorType(_monitorType)) &&
                            RandomizeUtility.RandomBoolean(parameters, RandomizeHasSyntheticLocationDestinationId))
                        {
                            SyntheticLocationIdSecondary = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationDestinationId);
                        }
                        else if (SyntheticUtility.IsSyntheticBgpMonitorType(_monitorType) &&
                                 RandomizeUtility.RandomBoolean(parameters, RandomizeHasSyntheticLocationDestinationId))
                        {
                            SyntheticLocationIdSecondary = 1;
                        }
                    }
                }
            }
            else
            {
                // Version 1 has no location id of its own, so it mirrors the payload, as the
                // binary reader does.
                _syntheticLocationId = _rawData.SyntheticLocationId;
            }
        }

        /// <summary>
        /// Leaves the payload, Version, TestId and IsNewData unchanged; callers that need a new
        /// payload must create one after clearing.
        /// </summary>
        public virtual void Clear()
        {
            _syntheticMachineName = null;
            _monitorType = 0;
            _reportWindowUtc = DateTime.MinValue;
            _reportWindowUtc1Hour = null;
            _reportWindowUtc5Minute = null;
            SyntheticLocationIdSecondary = 0;
            _syntheticLocationId = 0;
        }

        /// <summary>
        /// Opens a key/value table whose rows come from GetMonitorContent.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            writer.Table().TableKeyValueHeader();

            return writer.ToString();
        }

        /// <summary>
        /// Shows the stored window, not the effective one. The destination row appears only for a
        /// positive secondary id, and a missing machine name shows as a non-breaking space so the
        /// cell still renders.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            writer.TableKeyValueRecord("Monitor-Type", _monitorType);
            writer.TableKeyValueRecord("Synthetic-Location-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, _syntheticLocationId));

            if (0 < SyntheticLocationIdSecondary)
                writer.TableKeyValueRecord("Synthetic-Location-Destination-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, SyntheticLocationIdSecondary));

            writer.TableKeyValueRecord("Report-Window (UTC)", _reportWindowUtc.GetString(DateTimeUtility.Format.BackEndWithMillisecUtc));
            writer.TableKeyValueRecord("Synthetic-Machine-Name", _syntheticMachineName ?? "&nbsp;");

            return writer.ToString();
        }

        public string GetUniqueKeyString()
        {
            // Uniqueness: Test Id, Synthetic Location Id, Monitor Type Id.
            return $"{TestId},{KeyString}";
        }

        /// <summary>
        /// Unlike KeyString, this tuple uses the effective window and adds TestId; the location id
        /// is widened to int.
        /// </summary>
        public object GetUniqueKeyObject()
        {
            return (TestId, ReportWindowUtcEffective, (int)_syntheticLocationId, (byte)_monitorType, SyntheticLocationIdSecondary);
        }

        /// <summary>
        /// Same as GetUniqueKeyString() but uses the given test id, e.g. 42 gives "42," followed by
        /// KeyString.
        /// </summary>
        public string GetUniqueKeyString(long testId)
        {
            return $"{testId},{KeyString}";
        }

        /// <summary>
        /// Returns null when the requested type differs from this sample's type or there is no
        /// payload; otherwise the payload computes the metric.
        /// </summary>
        public double? GetTimingMSec(AvailableMonitorType monitorType, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            if (monitorType != _monitorType || null == _rawData)
                return null;

            return _rawData.GetMetricValue(metricType, helperData);
        }

        /// <summary>
        /// Returns false in the same two cases; otherwise the payload decides whether it added to
        /// the measurement.
        /// </summary>
        public bool AggregateMeasurement(Measurement measurement, AvailableMonitorType monitorType, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            if (monitorType != _monitorType || null == _rawData)
                return false;

            return _rawData.AggregateMeasurement(measurement, metricType, helperData);
        }

        /// <summary>
        /// Gets the approximate report window UTC.
        /// </summary>
        /// <param name="reportPriority">The report priority.</param>
        /// <returns>The requested reporting window time.</returns>
        /// <remarks>
        /// <para>
        /// For any priority other than the default one, the 1 hour window (ReportWindowUtcInternal1Hour) is returned,
        /// otherwise the actual persisted reporting window time is returned.
        /// </para>
        /// </remarks>
        public DateTime GetReportWindowUtcByPriority(AvailableReportPriority reportPriority)
        {
            // Example: a stored 10:47 window with any non-zero priority returns 10:00.
            if (0 != reportPriority)
                return ReportWindowUtcInternal1Hour;

            return _reportWindowUtc;
        }

        /// <summary>
        /// Drops any current payload and links a new empty one for the current monitor type.
        /// </summary>
        public void CreateRawData()
        {
            RawData = SyntheticNodeUtility.CreateRawData(_monitorType);
        }

        /// <summary>
        /// Accepts null; the setter then clears the payload without linking anything.
        /// </summary>
        public void UpdateRawData(BaseSyntheticNodeRawData rawData)
        {
            RawData = rawData;
        }
    }
}
