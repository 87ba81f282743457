/*
 * Holds one synthetic-node monitor record: a monitor type, a location id with an optional
 * secondary location id, a report window time, a machine name, and a type-specific
 * BaseSyntheticNodeRawData payload that the record owns and links back to itself. The record
 * round-trips through a versioned binary layout, JSON and XML, and can be filled with random
 * values. The stored Version decides which trailing binary fields exist and which random fields
 * are drawn. Reading, randomizing and the constructors build the payload from the monitor type, so
 * the monitor type has to be set before any payload is created. Key properties combine window,
 * location, monitor type and secondary id for grouping and lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public class SyntheticNodeMonitorRawData : BaseVersionedData, IBinaryReaderNoEndOfRecord, IBinaryReader, ICloneable, IComparable<SyntheticNodeMonitorRawData>, IEquatable<SyntheticNodeMonitorRawData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IKey, IRandomize, ISyntheticNodeMonitorRawData
    {
        /// <summary>
        /// Binary fields are gated on Version: above 1 adds location and window, above 2 adds
        /// machine name, and above 4 adds the secondary location id. Raising this value needs a
        /// matching branch in both WriteNoEndOfRecord and ReadNoEndOfRecord.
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

        private static readonly RandomizeParameter RandomizeVersion;
        private static readonly RandomizeParameter RandomizeHasSyntheticLocationDestinationId;
        private static readonly RandomizeParameter RandomizeMonitorType;
        /// <summary>
        /// Shares RandomizeMonitorTypeKey with RandomizeMonitorType but draws from the data-webhook
        /// monitor types. GetDataWebhookVersionParameters puts it in place of the billing list.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMonitorTypeForWebhooks;
        private static readonly RandomizeParameter RandomizeReportWindowUtc;
        private static readonly RandomizeParameter RandomizeSyntheticLocationDestinationId;
        private static readonly RandomizeParameter RandomizeSyntheticLocationId;
        private static readonly RandomizeParameter RandomizeSyntheticMachineName;

        private const string JsonKeyData = "Data";

        private AvailableMonitorType _monitorType;

        private DateTime _reportWindowUtc;
        private short _syntheticLocationId;

        private BaseSyntheticNodeRawData _rawData;

        private string _syntheticMachineName;

        /// <summary>
        /// Binary reads set this, and JSON and XML reads clear it. Equals uses it to decide whether
        /// header fields take part in the comparison.
        /// </summary>
        protected bool _isReadFromBinary;

        static SyntheticNodeMonitorRawData()
        {
            // The version list has a single entry, so randomized records use the current layout
            // unless the caller's parameters supply another version.
            RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
            RandomizeHasSyntheticLocationDestinationId = new BooleanRandomizeParameter(RandomizeHasSyntheticLocationDestinationIdKey, 20);
            RandomizeMonitorType = new RandomizeParameter(RandomizeMonitorTypeKey, SyntheticUtility.MonitorTypesForBilling.Select(monitor => (long)monitor).ToArray());
            RandomizeMonitorTypeForWebhooks = new RandomizeParameter(RandomizeMonitorTypeKey, SyntheticUtility.MonitorTypesForDataWebhook.Select(monitor => (long)monitor).ToArray());
            RandomizeReportWindowUtc = new RandomizeParameter(RandomizeReportWindowUtcKey, 1L, 100L);
            RandomizeSyntheticLocationDestinationId = new RandomizeParameter(RandomizeSyntheticLocationDestinationIdKey, 1L, 100L);
            RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1L, 100L);
            RandomizeSyntheticMachineName = new EnglishStringRandomizeParameter(RandomizeSyntheticMachineNameKey, RandomizeStringCase.Mixed, 8, 16);
        }

        #region properties

        /// <summary>
        /// Built from the stored window rather than ReportWindowUtcEffective, so a record with no
        /// window set keys on DateTime.MinValue.
        /// </summary>
        public string KeyString {
            get { return SyntheticNodeUtility.GetKey(_reportWindowUtc, _syntheticLocationId, (byte)_monitorType, SyntheticLocationIdSecondary); }
        }

        public (long, int, byte, int) KeyTuple {
            get { return SyntheticNodeUtility.GetKeyTuple(_reportWindowUtc, _syntheticLocationId, (byte)_monitorType, SyntheticLocationIdSecondary); }
        }

        /// <summary>
        /// Leads with the same fields as KeyTuple but gives the window as raw ticks, then adds the
        /// payload's verify-on-error flag and a constant 0L. Reading it needs a non-null payload.
        /// </summary>
        public (long, int, byte, int, bool, long) RealtimeKeyTuple {
            get { return (_reportWindowUtc.Ticks, _syntheticLocationId, (byte)_monitorType, SyntheticLocationIdSecondary, _rawData.IsVerifyOnError, 0L); }
        }

        public string KeyStringScheduleWindowNode {
            get { return SyntheticNodeUtility.GetKeyScheduleWindowNode(_reportWindowUtc, _syntheticLocationId); }
        }
       
        /// <summary>
        /// The setter is the one place that links a payload back to its owner. For that reason
        /// constructors, readers and Randomize assign through RawData instead of _rawData.
        /// </summary>
        public BaseSyntheticNodeRawData RawData {
            get { return _rawData; }
            private set { 
                _rawData = value;
                if (_rawData is not null) {
                    _rawData.MonitorRawData = this;
                }
            }
        }

        /// <summary>
        /// An unset window (DateTime.MinValue) falls back to the payload's actual runtime, so a
        /// payload must exist whenever the window is unset. Any other stored value is returned
        /// unchanged.
        /// </summary>
        public DateTime ReportWindowUtcEffective {
            get {
                DateTime result = _reportWindowUtc;
                if (result.Equals(DateTime.MinValue)) {
                    result = _rawData.ActualRuntimeUtc;
                }
                return result;
            }
        }

        public DateTime ReportWindowUtcInternal {
            get { return _reportWindowUtc; }
        }

        /// <summary>
        /// The value is cached on first use and reset only by Read and Clear. If ReportWindowUtc
        /// is set again after this getter runs, it keeps returning the old hour. Example: 14:37:20 gives
        /// 14:00:00.
        /// </summary>
        public DateTime ReportWindowUtcInternal1Hour {
            get {
                _reportWindowUtc1Hour ??= _reportWindowUtc.Date.AddHours(_reportWindowUtc.Hour);
                return _reportWindowUtc1Hour.Value;
            }
        }
        private DateTime? _reportWindowUtc1Hour = null;

        /// <summary>
        /// Floors to the five-minute boundary and drops seconds. For example, 14:37:20 gives minute
        /// 37 - 37 % 5 = 35, so 14:35:00. It is cached in the same way as the one-hour value.
        /// </summary>
        public DateTime ReportWindowUtcInternal5Minute {
            get {
                _reportWindowUtc5Minute ??= _reportWindowUtc.Date.AddHours(_reportWindowUtc.Hour).AddMinutes(_reportWindowUtc.Minute - (_reportWindowUtc.Minute % 5));
                return _reportWindowUtc5Minute.Value;
            }
        }
        private DateTime? _reportWindowUtc5Minute = null;

        public int ReportWindowUtcInternalMinute {
            get { return _reportWindowUtc.Minute; }
        }

        /// <summary>
        /// Defaults to 0. Randomize keeps 0 for monitor types other than ping, trace-route and BGP,
        /// and GetMonitorContent shows this id only when it is positive.
        /// </summary>
        public int SyntheticLocationIdSecondary { get; set; }

        public string SyntheticMachineName {
            get { return _syntheticMachineName; }
            set {
                string temp = _syntheticMachineName;
                // The incoming value first passes through ConfigParameter.SetMember, together with
                // 64 and the randomize key, before anything is stored.
                ConfigParameter.SetMember(ref temp, value, 64, RandomizeSyntheticMachineNameKey);
                // A non-null result is interned, so records with the same machine name share one
                // string instance; a null result clears the name.
                if (temp != null) {
                    _syntheticMachineName = string.Intern(temp);
                }
                else {
                    _syntheticMachineName = null;
                }
            }
        }

        public bool IsNewData { get; set; }

        public long TestId { get; set; }

        public override byte CurrentVersion {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// Delegates to the payload, so both the getter and the setter need RawData to be set.
        /// </summary>
        public bool IsDirty {
            get { return _rawData.IsDirty; }
            set { _rawData.IsDirty = value; }
        }

        public object Key {
            get { return KeyString; }
        }

        public AvailableMonitorType MonitorType {
            get { return _monitorType; }
            set { _monitorType = value; }
        }

        /// <summary>
        /// The getter returns the effective window while the setter writes the stored one. Setting
        /// DateTime.MinValue therefore makes the getter report the payload's runtime instead.
        /// </summary>
        public DateTime ReportWindowUtc {
            get { return ReportWindowUtcEffective; }
            set { _reportWindowUtc = value; }
        }

        public short SyntheticLocationId {
            get { return _syntheticLocationId; }
            set { _syntheticLocationId = value; }
        }

        #endregion

        #region constructors

        public SyntheticNodeMonitorRawData()
        {
        }

        /// <summary>
        /// Copies the header fields and clones the payload, so the copy owns a separate payload
        /// linked back to the copy. The hour and five-minute caches start empty and are recomputed
        /// on demand.
        /// </summary>
        public SyntheticNodeMonitorRawData(SyntheticNodeMonitorRawData copyFrom) : base(copyFrom)
        {
            IsNewData = copyFrom.IsNewData;

            _monitorType = copyFrom._monitorType;
            _reportWindowUtc = copyFrom._reportWindowUtc;
            SyntheticLocationIdSecondary = copyFrom.SyntheticLocationIdSecondary;
            _syntheticLocationId = copyFrom._syntheticLocationId;
            _syntheticMachineName = copyFrom._syntheticMachineName;
            // A source without a payload leaves the copy without one as well.
            if (copyFrom._rawData is not null) {
                RawData = (BaseSyntheticNodeRawData)copyFrom._rawData.Clone();
            }
        }

        /// <summary>
        /// Leaves location, window and secondary id at their defaults and creates a fresh payload
        /// for the given monitor type.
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
        /// Uses the caller's payload as is, without cloning, and links it to this record; a null
        /// payload throws ArgumentNullException.
        /// </summary>
        public SyntheticNodeMonitorRawData(AvailableMonitorType monitorType, short syntheticLocationId, DateTime reportWindowUtc, BaseSyntheticNodeRawData rawData, int syntheticLocationIdSecondary = 0)
        {
            if (rawData is null) {
                throw new ArgumentNullException(nameof(rawData));
            }
            _monitorType = monitorType;
            _reportWindowUtc = reportWindowUtc;
            _syntheticLocationId = syntheticLocationId;
            RawData = rawData;
            SyntheticLocationIdSecondary = syntheticLocationIdSecondary;
        }

        public SyntheticNodeMonitorRawData(AvailableMonitorType monitorType, PrimaryBaseSyntheticNodeTestResultsData snData, BaseSyntheticNodeRawData rawData, Results resultsFromVerifyOnError = null)
        {
            if (rawData is null) {
                throw new ArgumentNullException(nameof(rawData));
            }
            _monitorType = monitorType;
            _reportWindowUtc = snData.ReportWindowTime;
            // When the test results carry no report window, the window of the verify-on-error
            // results is used instead, provided those results and their primary results exist.
            if (_reportWindowUtc.Equals(DateTime.MinValue) && resultsFromVerifyOnError is not null && resultsFromVerifyOnError.PrimaryBaseSyntheticNodeTestResults is not null) {
                _reportWindowUtc = resultsFromVerifyOnError.PrimaryBaseSyntheticNodeTestResults.ReportWindowTime;
            }
            SyntheticLocationIdSecondary = snData.SyntheticLocationIdSecondaryForMerging;
            _syntheticLocationId = snData.SyntheticLocationId;
            // Assigns through the property, so the machine name is processed and interned like any
            // other assignment.
            SyntheticMachineName = snData.SyntheticMachineName;
            RawData = rawData;
        }

        #endregion

        #region versioning

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Returns the version parameters with the monitor type entry replaced by the list from
        /// SyntheticUtility.MonitorTypesForDataWebhook. Both entries share one key, so the webhook
        /// list overwrites the billing list.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetDataWebhookVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> result = GetVersionParameters(version, parameters);
            result[RandomizeMonitorTypeForWebhooks.Name] = RandomizeMonitorTypeForWebhooks;
            return result;
        }


        #endregion

        #region ICloneable, IComparable<T>

        /// <summary>
        /// Goes through the copy constructor, so the clone carries its own cloned payload.
        /// </summary>
        public virtual object Clone()
        {
            return new SyntheticNodeMonitorRawData(this);
        }

        /// <summary>
        /// This record sorts before any argument that is not a SyntheticNodeMonitorRawData,
        /// including null, because the result is -1.
        /// </summary>
        public int CompareTo(object other)
        {
            SyntheticNodeMonitorRawData moreData = other as SyntheticNodeMonitorRawData;
            if (moreData is not null)
            {
                return CompareTo(moreData);
            }

            return -1;
        }

        /// <summary>
        /// Orders by effective window, then payload, monitor type, primary location and secondary
        /// location. Each later key only breaks ties left by the earlier ones. For example, two
        /// records in the same window with equal payloads are ordered by monitor type.
        /// </summary>
        public int CompareTo(SyntheticNodeMonitorRawData other)
        {
            int result = ReportWindowUtcEffective.CompareTo(other.ReportWindowUtcEffective);
            if (result == 0)
            {
                result = _rawData.CompareTo(other._rawData);
                if (result == 0)
                {
                    result = _monitorType.CompareTo(other._monitorType);
                    if (result == 0) {
                        result = _syntheticLocationId.CompareTo(other._syntheticLocationId);
                        if (result == 0) {
                            result = SyntheticLocationIdSecondary.CompareTo(other.SyntheticLocationIdSecondary);
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        #region IBinaryReadWrite

        /// <summary>
        /// The end-of-record marker follows the whole record, so this output pairs with Read, which
        /// consumes the marker.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            WriteNoEndOfRecord(writer);
            BinaryFileUtility.WriteEndOfRecord(writer);

        }

        /// <summary>
        /// Writes the base header, the monitor type byte and the payload, then, depending on
        /// Version, a short location id, the window, the machine name via WriteVarString1 and an
        /// int secondary id. The field order must match ReadNoEndOfRecord exactly.
        /// </summary>
        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write((byte)_monitorType);

            _rawData.Write(writer);
            byte version = Version;

            if (version > 1)
            {

                writer.Write(_syntheticLocationId);
                if (version > 3) {
                    BinaryFileUtility.WriteDateTime(writer, _reportWindowUtc);
                }
                else {
                    // Versions 2 and 3 store the window without milliseconds, so those are lost on
                    // a round trip at these versions.
                    BinaryFileUtility.WriteDateTime(writer, _reportWindowUtc, DateTimeUtility.Format.DateAndTimeNoMillisecond);
                }

                if (version > 2) {
                    BinaryFileUtility.WriteVarString1(writer, _syntheticMachineName);
                    if (version > 4) {
                        writer.Write(SyntheticLocationIdSecondary);
                    }
                }
            }

        }

        public override void Read(BinaryReader reader)
        {
            Read(reader, null);
        }

        /// <summary>
        /// The null-factory path goes through the virtual one-argument overload, so a derived
        /// override of it takes part. Either path ends up with SyntheticNodeUtility.CreateRawData
        /// when no factory result is available.
        /// </summary>
        public void Read(BinaryReader reader, Func<AvailableMonitorType, BaseSyntheticNodeRawData> actionCreateRawDataOverride)
        {
            if (actionCreateRawDataOverride is not null) {
                ReadNoEndOfRecord(reader, actionCreateRawDataOverride);
            }
            else {
                ReadNoEndOfRecord(reader);
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            ReadNoEndOfRecord(reader, null);
        }

        public void ReadNoEndOfRecord(BinaryReader reader, Func<AvailableMonitorType, BaseSyntheticNodeRawData> actionCreateRawDataOverride)
        {
            // Marks the record as binary-read before anything else, so Equals will also compare
            // header fields.
            _isReadFromBinary = true;
            base.Read(reader);

            // The monitor type must be read before the payload, because it decides which payload
            // type is built.
            _monitorType = (AvailableMonitorType)reader.ReadByte();

            // A factory that returns null for this monitor type falls back to the default payload
            // creation.
            BaseSyntheticNodeRawData temp = actionCreateRawDataOverride?.Invoke(_monitorType);
            if (temp is null) {
                temp = SyntheticNodeUtility.CreateRawData(_monitorType);
            }
            RawData = temp;

            _rawData.Read(reader);

            byte version = Version;

            // Optional fields are reset first, so a reused instance reading an older version does
            // not keep values from a previous read. The hour and five-minute caches are dropped
            // for the same reason.
            _reportWindowUtc = DateTime.MinValue;
            _syntheticMachineName = null;
            SyntheticLocationIdSecondary = 0;
            _reportWindowUtc1Hour = null;
            _reportWindowUtc5Minute = null;

            if (version > 1)
            {
                _syntheticLocationId = reader.ReadInt16();
                // Copies the location id into the payload so that both agree after the read.
                _rawData.SyntheticLocationId = _syntheticLocationId;

                if (version > 3) {
                    BinaryFileUtility.ReadDateTime(reader, ref _reportWindowUtc);
                }
                else {
                    BinaryFileUtility.ReadDateTime(reader, ref _reportWindowUtc, DateTimeUtility.Format.DateAndTimeNoMillisecond);
                }

                if (version > 2) {
                    string tempString = "";
                    BinaryFileUtility.ReadVarString1(reader, ref tempString);
                    // A null string from the reader leaves the name null; otherwise the string is
                    // interned, as the property setter does.
                    if (tempString is not null) {
                        _syntheticMachineName = string.Intern(tempString);
                    }
                    else {
                        _syntheticMachineName = null;
                    }

                    if (version > 4) {
                        SyntheticLocationIdSecondary = reader.ReadInt32();
                    }
                }
            }
            else
            {
                // Version 1 records carry no location id of their own, so it is taken from the
                // payload.
                _syntheticLocationId = _rawData.SyntheticLocationId;
            }
        }

        #endregion

        #region IJsonReadWrite


        /// <summary>
        /// Writes only the version, the monitor type id and the payload's own fields. Location,
        /// window, machine name and secondary id are not part of the JSON form.
        /// </summary>
        public virtual void Write(out JsonObject writer)
        {
            var dictionary = new Dictionary<string, JsonObject>();
            writer = new JsonObject(dictionary);

            dictionary["V"] = new JsonObject((long)Version);
            dictionary["MonitorTypeId"] = new JsonObject((long)_monitorType);

            WriteNoMonitorData(dictionary);
        }

        public virtual void WriteNoMonitorData(IDictionary<string, JsonObject> dictionary)
        {
            if (_rawData != null)
            {
                _rawData.Write(dictionary);
            }
        }

        /// <summary>
        /// Clear runs first, so after a JSON read every header field other than version and monitor
        /// type holds its cleared value.
        /// </summary>
        public virtual void Read(JsonObject reader)
        {
            Clear();

            _isReadFromBinary = false;

            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            if (dictionary is null) {
                return;
            }

            JsonObject valueObject;

            if (dictionary.TryGetValue("V", out valueObject)) {
                if (valueObject.IsInteger) {
                    // Clamps integer versions into the byte range, so 300 becomes 255 and -4
                    // becomes 0. A non-integer value leaves Version unchanged.
                    Version = (byte)Math.Min(byte.MaxValue, Math.Max(0, valueObject.IntegerObject));
                }
            }

            if (dictionary.TryGetValue("MonitorTypeId", out valueObject)) {
                if (valueObject.IsInteger) {
                    // The integer is cast straight to the enum without a range check.
                    _monitorType = (AvailableMonitorType)(int)valueObject.IntegerObject;
                }
            }

            // The payload is read from the same JSON object that holds V and MonitorTypeId, so its
            // keys sit beside them.
            ReadNoMonitorData(reader);
        }
        
        /// <summary>
        /// Replaces any existing payload with a fresh one for the current monitor type, then reads
        /// it through the BaseVersionedData dictionary overload. If no payload is created, the
        /// dictionary is ignored.
        /// </summary>
        public virtual void ReadNoMonitorData(IDictionary<string, JsonObject> dictionary) {
            _isReadFromBinary = false;

            RawData = SyntheticNodeUtility.CreateRawData(_monitorType);
            if (_rawData != null) {
                ((BaseVersionedData)_rawData).Read(dictionary);
            }
        }

        /// <summary>
        /// Works like the dictionary overload, but hands the whole JSON object to the payload.
        /// </summary>
        public virtual void ReadNoMonitorData(JsonObject reader) {
            _isReadFromBinary = false;

            RawData = SyntheticNodeUtility.CreateRawData(_monitorType);
            if (_rawData != null) {
                _rawData.Read(reader);
            }
        }

        #endregion

        #region IXMLReadWrite

        /// <summary>
        /// Only the payload is written, so monitor type and the header fields must travel some
        /// other way.
        /// </summary>
        public virtual void WriteNoMonitorData(XmlNode parent, XmlDocument document)
        {
            if (_rawData != null) {
                _rawData.Write(parent, document);
            }
        }

        /// <summary>
        /// Only the payload is read, so the monitor type must already be set before this is called.
        /// </summary>
        public virtual void ReadNoMonitorData(XmlNode parent)
        {
            _isReadFromBinary = false;

            RawData = SyntheticNodeUtility.CreateRawData(_monitorType);
            if (_rawData != null)
            {
                ((BaseVersionedData)_rawData).Read(parent);
            }
        }

        #endregion

        #region IEquatable<T>

        /// <summary>
        /// When neither record came from a binary read, header fields are skipped and only the
        /// payloads are compared. Otherwise the base data, monitor type, both location ids, stored
        /// window and machine name must also match. The payload comparison applies in both cases.
        /// </summary>
        public bool Equals(SyntheticNodeMonitorRawData other)
        {
            return ((_isReadFromBinary == false && other._isReadFromBinary == false) || (base.Equals(other) && _monitorType.Equals(other._monitorType) &&
                                                                                         SyntheticLocationIdSecondary.Equals(other.SyntheticLocationIdSecondary) && _syntheticLocationId.Equals(other._syntheticLocationId) &&
                                                                                         _reportWindowUtc.Equals(other._reportWindowUtc) && string.Equals(_syntheticMachineName, other._syntheticMachineName))) && ObjectUtility.Equals(_rawData, other._rawData);
        }

        #endregion



        #region IRandomize

        /// <summary>
        /// Clear runs first. Version and monitor type are drawn before the payload, which is then
        /// built for the drawn type and randomized with the same parameters.
        /// </summary>
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _monitorType = (AvailableMonitorType)RandomizeUtility.RandomByte(parameters, RandomizeMonitorType);

            RawData = SyntheticNodeUtility.CreateRawData(_monitorType);
            _rawData.Randomize(parameters);

            byte version = Version;

            // The optional fields are reset so that lower versions leave them at their defaults,
            // matching what the binary reader does.
            _reportWindowUtc = DateTime.MinValue;
            _syntheticMachineName = null;
            SyntheticLocationIdSecondary = 0;
            if (version > 1)
            {
                _syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
                _reportWindowUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeReportWindowUtc);

                if (version > 2) {
                    SyntheticMachineName = RandomizeUtility.RandomString(parameters, RandomizeSyntheticMachineName);
                    if (version > 4) {
                        // Only ping and trace-route types can get a random secondary id. BGP types
                        // get 1 when the same Boolean parameter allows it. All other types keep 0.
                        if ((SyntheticUtility.IsSyntheticPingMonitorType(_monitorType) || SyntheticUtility.IsSyntheticTraceRouteMonitorType(_monitorType)) && RandomizeUtility.RandomBoolean(parameters, RandomizeHasSyntheticLocationDestinationId)) {
                            SyntheticLocationIdSecondary = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationDestinationId);
                        }
                        else if (SyntheticUtility.IsSyntheticBgpMonitorType(_monitorType) && RandomizeUtility.RandomBoolean(parameters, RandomizeHasSyntheticLocationDestinationId)) {
                            SyntheticLocationIdSecondary = 1;
                        }
                    }
                }
            }
            else
            {
                // As in the binary reader, version 1 takes its location from the payload.
                _syntheticLocationId = _rawData.SyntheticLocationId;
            }
        }

        /// <summary>
        /// The raw data is left untouched here.
        /// </summary>
        public virtual void Clear()
        {
            _syntheticMachineName = null;
            // The monitor type goes back to 0, so a payload created after Clear is built for that
            // value.
            _monitorType = 0;
            _reportWindowUtc = DateTime.MinValue;
            _reportWindowUtc1Hour = null;
            _reportWindowUtc5Minute = null;
            SyntheticLocationIdSecondary = 0;
            _syntheticLocationId = 0;
        }

        #endregion

        #region IMonitorReadableText

        /// <summary>
        /// Only opens a key/value table header; the rows come from GetMonitorContent.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var html = new HtmlWriter();
            html.Table().TableKeyValueHeader();

            return html.ToString();
        }

        /// <summary>
        /// The destination row appears only for a positive secondary id. A null machine name prints
        /// a non-breaking space so that the cell is not empty.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();

            html.TableKeyValueRecord("Monitor-Type", _monitorType);
            html.TableKeyValueRecord("Synthetic-Location-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, _syntheticLocationId));
            if (0 < SyntheticLocationIdSecondary) {
                html.TableKeyValueRecord("Synthetic-Location-Destination-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, SyntheticLocationIdSecondary));
            }
            html.TableKeyValueRecord("Report-Window (UTC)", DateTimeUtility.GetString(_reportWindowUtc, DateTimeUtility.Format.DateInDashTimeInColonFullPrecision));
            html.TableKeyValueRecord("Synthetic-Machine-Name", _syntheticMachineName ?? "&nbsp;");

            return html.ToString();
        }

        /// <summary>
        /// Prefixes KeyString with TestId, so test 42 gives "42," followed by the key string.
        /// </summary>
        public string GetUniqueKeyString()
        {
            return $"{TestId},{KeyString}";
        }

        /// <summary>
        /// Unlike KeyString, this uses the effective window, so a record without a window is keyed
        /// on the payload's runtime here.
        /// </summary>
        public object GetUniqueKeyObject()
        {
            return ((TestId, ReportWindowUtcEffective, (int)_syntheticLocationId, (byte)_monitorType, SyntheticLocationIdSecondary));
        }

        /// <summary>
        /// Same format as the overload without arguments, with the given test id in place of
        /// TestId.
        /// </summary>
        public string GetUniqueKeyString(long testId)
        {
            return $"{testId},{KeyString}";
        }
        #endregion

        #region Synthetic Node Only

        /// <summary>
        /// Returns null when asked about another monitor type or when no payload exists; otherwise
        /// the payload computes the metric.
        /// </summary>
        public double? GetTimingMSec(AvailableMonitorType monitorType, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? result;
            if (monitorType != _monitorType || _rawData is null) {
                result = null;
            }
            else {
                result = _rawData.GetMetricValue(metricType, helperData);
            }
            return result;
        }

        /// <summary>
        /// Uses the same guard as GetTimingMSec but returns false instead of null.
        /// </summary>
        public bool AggregateMeasurement(Measurement measurement, AvailableMonitorType monitorType, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            return (monitorType != _monitorType || _rawData is null) ? false : _rawData.AggregateMeasurement(measurement, metricType, helperData);
        }

        /// <summary>
        /// Highest priority gets the exact stored window; every other priority gets the cached
        /// hour-floored value.
        /// </summary>
        public DateTime GetReportWindowUtcByPriority(AvailableReportPriority reportPriority)
        {
            return (reportPriority == AvailableReportPriority.Highest) ? ReportWindowUtcInternal : ReportWindowUtcInternal1Hour;
        }

        /// <summary>
        /// Replaces the payload with a fresh one for the current monitor type, so any old payload
        /// data is dropped.
        /// </summary>
        public void CreateRawData()
        {
            RawData = SyntheticNodeUtility.CreateRawData(_monitorType);
        }

        /// <summary>
        /// Assigns through RawData so that the new payload is linked to this record; null is
        /// accepted and removes the payload.
        /// </summary>
        public void UpdateRawData(BaseSyntheticNodeRawData rawData)
        {
            RawData = rawData;
        }
        #endregion
    }
}
