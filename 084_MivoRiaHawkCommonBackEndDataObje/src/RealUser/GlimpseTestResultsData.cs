/*
 * Wraps one real-user result record, of the details, flex, mobile or match kind, together with the
 * site id it belongs to, and moves it between binary streams, JSON dictionaries, monitor HTML and
 * randomized test data. The _recordType field chooses which of the four record fields is live; the
 * record setters, the constructors, both Read methods and Randomize set the type and the matching
 * field together. Binary Write and Read must stay in step: each writes or reads base data, then
 * the type byte, the site id, the chosen record, and version-gated extras. Equality relaxes
 * several checks once either side was filled from JSON.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser {
    [Serializable]
    [DataContract]
    public class GlimpseTestResultsData : BaseVersionedData, IComparable<GlimpseTestResultsData>, IDomTestResultsWaterfallData, IJsonReaderWriterDictionary, ICloneable, IRandomize, IEquatable<GlimpseTestResultsData>, IJsonReaderWriter, IKey {
        /// <summary>
        /// Version stamped by the base on new data; binary Write gates mobile records on version
        /// above 1, flex records on version above 2, and the runtime value on exactly 4, so version
        /// 5 writes no runtime.
        /// </summary>
        public const byte CurrentVersionValue = 5;
        /// <summary>
        /// JSON keys: site id uses "s" instead of "di" for flex records on write, and read falls
        /// back from "di" to "s".
        /// </summary>
        public const string ParameterSiteId = "di";
        public const string ParameterSiteIdForFlex = "s";
        public const string ParameterRecordType = "rt";
        public const string ParameterIpOverride = "ip";
        public const string ClassName = "GlimpseTestResultsData";
        public const string RandomizeVersionKey = "GlimpseTestResultsData.Version";
        public const string RandomizeActualRuntimeKey = "GlimpseTestResultsData.ActualRuntime";
        public const string RandomizeRecordTypeKey = "GlimpseTestResultsData.RecordType";
        public const string RandomizeSiteIdKey = "GlimpseTestResultsData.SiteId";
        /// <summary>
        /// Initial capacity only: site id and record type, plus whatever the record adds.
        /// </summary>
        private const int JsonDictionarySize = 7;
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeActualRuntime = new RandomizeParameter(RandomizeActualRuntimeKey, 1L, 1000L);
        /// <summary>
        /// The list holds Details six times, Mobile once and Flex three times; Match is absent.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRecordType = new RandomizeParameter(RandomizeRecordTypeKey, (long)GlimpseRecordType.Details, (long)GlimpseRecordType.Details, (long)GlimpseRecordType.Details, (long)GlimpseRecordType.Details, (long)GlimpseRecordType.Details, (long)GlimpseRecordType.Details, (long)GlimpseRecordType.Mobile, (long)GlimpseRecordType.Flex, (long)GlimpseRecordType.Flex, (long)GlimpseRecordType.Flex);
        private static readonly RandomizeParameter RandomizeSiteId = new RandomizeParameter(RandomizeSiteIdKey, 1L, 10000L);
        private GlimpseRecordType _recordType;
        private int _siteId;
        private GlimpseDetailsRecord _detailsRecord;
        private GlimpseMatchRecord _matchRecord;
        private GlimpseMobileRecord _mobileRecord;
        private GlimpseFlexRecord _flexRecord;
        /// <summary>
        /// True after a JSON read and false after a binary read; Equals uses it to skip checks the
        /// JSON form cannot satisfy.
        /// </summary>
        private bool _readFromJson;
        /// <summary>
        /// Only stored in, read from and randomized for version 4.
        /// </summary>
        private DateTime? _actualRuntime;
        private string _ipOverride;

        [DataMember]
        public GlimpseDetailsRecord DetailsRecord {
            get { return _detailsRecord; }
            // Assigning null clears only this field and leaves the type and other records as they
            // are; a non-null value switches the type and drops the other three records, keeping
            // at most one live.
            set {
                _detailsRecord = value;
                if( _detailsRecord == null ) return;
                _recordType = GlimpseRecordType.Details;
                _flexRecord = null;
                _matchRecord = null;
                _mobileRecord = null;
            }
        }


        [DataMember]
        public GlimpseFlexRecord FlexRecord {
            get { return _flexRecord; }
            set {
                _flexRecord = value;
                if( _flexRecord == null ) return;
                _recordType = GlimpseRecordType.Flex;
                _detailsRecord = null;
                _matchRecord = null;
                _mobileRecord = null;
            }
        }
        

        /// <summary>
        /// Format "typeByte,recordKey", taking the first non-null record in the order details,
        /// flex, mobile, match; with no record the part after the comma is empty.
        /// </summary>
        public string KeyString { get { return string.Format(CultureInfo.InvariantCulture, "{0},{1}", (byte)_recordType, _detailsRecord != null ? _detailsRecord.KeyRecordString : _flexRecord != null ? _flexRecord.KeyRecordString : _mobileRecord != null ? _mobileRecord.KeyRecordString : _matchRecord != null ? _matchRecord.KeyString : string.Empty); } }


        [DataMember]
        public GlimpseMatchRecord MatchRecord {
            get { return _matchRecord; }
            set {
                _matchRecord = value;
                if( _matchRecord == null ) return;
                _recordType = GlimpseRecordType.Match;
                _detailsRecord = null;
                _flexRecord = null;
                _mobileRecord = null;
            }
        }


        [DataMember]
        public GlimpseMobileRecord MobileRecord {
            get { return _mobileRecord; }
            set {
                _mobileRecord = value;
                if( _mobileRecord == null ) return;
                _recordType = GlimpseRecordType.Mobile;
                _detailsRecord = null;
                _flexRecord = null;
                _matchRecord = null;
            }
        }


        public IGlimpseRecord Record {
            get {
                IGlimpseRecord ret = null;
                // Match has no case of its own, so it takes the default branch with Details and
                // returns the details field.
                switch( _recordType ) {
                    default:
                    case GlimpseRecordType.Details: {
                        ret = _detailsRecord;
                        break;
                    }
                    case GlimpseRecordType.Flex: {
                        ret = _flexRecord;
                        break;
                    }
                    case GlimpseRecordType.Mobile: {
                        ret = _mobileRecord;
                        break;
                    }
                }
                return ret;
            }
        }


        public GlimpseRecordType RecordTypeValue { get { return _recordType; } private set { _recordType = value; } }


        [DataMember]
        public int SiteId { get => _siteId; set => _siteId = value; }


        [IgnoreDataMember]
        public string IpOverride { get => _ipOverride; set => _ipOverride = value; }


        public override byte CurrentVersion { get { return CurrentVersionValue; } }


        /// <summary>
        /// The setter discards its value; the time comes from the details record, or 0 without one.
        /// </summary>
        public int DomTimeMSec { get => _detailsRecord?.DomLoadedTimeMSec ?? 0; set { } }


        public int ErrorCode { get { return 0; } }


        public object Key { get { return KeyString; } }


        public string Name { get { return string.Empty; } }


        [IgnoreDataMember]
        public Results ResultsObject { get; set; }


        /// <summary>
        /// Serialized, but like DomTimeMSec the setter ignores incoming values, so deserialization
        /// cannot change it.
        /// </summary>
        [DataMember]
        public int TotalTimeMSec { get => _detailsRecord?.ResponseTimeMSec ?? 0; set { } }


        public GlimpseTestResultsData() {
        }


        /// <summary>
        /// Sets only the type; no record is created, so Record and KeyString see nulls until one is
        /// assigned.
        /// </summary>
        public GlimpseTestResultsData(GlimpseRecordType recordType) {
            _recordType = recordType;
        }


        public GlimpseTestResultsData(int siteId, GlimpseDetailsRecord record) {
            _siteId = siteId;
            _recordType = GlimpseRecordType.Details;
            _detailsRecord = record;
        }


        public GlimpseTestResultsData(int siteId, GlimpseMatchRecord record) {
            _siteId = siteId;
            _recordType = GlimpseRecordType.Match;
            _matchRecord = record;
        }


        public GlimpseTestResultsData(int siteId, GlimpseMobileRecord record) {
            _siteId = siteId;
            _recordType = GlimpseRecordType.Mobile;
            _mobileRecord = record;
        }


        public GlimpseTestResultsData(int siteId, GlimpseFlexRecord record) {
            _siteId = siteId;
            _recordType = GlimpseRecordType.Flex;
            _flexRecord = record;
        }


        /// <summary>
        /// Deep-copies only the record that matches the copied type, through the record types' own
        /// copy constructors; other record fields stay null. The runtime, IP override, JSON flag
        /// and ResultsObject are not copied, so a clone compares as not read from JSON.
        /// </summary>
        public GlimpseTestResultsData(GlimpseTestResultsData copyFrom)
            : base(copyFrom) {
            _recordType = copyFrom._recordType;
            _siteId = copyFrom._siteId;
            switch( _recordType ) {
                case GlimpseRecordType.Details: {
                    if( copyFrom._detailsRecord != null ) _detailsRecord = new GlimpseDetailsRecord(copyFrom._detailsRecord, false, true);
                    break;
                }
                case GlimpseRecordType.Flex: {
                    if( copyFrom._flexRecord != null ) _flexRecord = new GlimpseFlexRecord(copyFrom._flexRecord, false);
                    break;
                }
                case GlimpseRecordType.Mobile: {
                    if( copyFrom._mobileRecord != null ) _mobileRecord = new GlimpseMobileRecord(copyFrom._mobileRecord, false);
                    break;
                }
                case GlimpseRecordType.Match: {
                    if( copyFrom._matchRecord != null ) _matchRecord = new GlimpseMatchRecord(copyFrom._matchRecord);
                    break;
                }
            }
        }


        public static System.Collections.Generic.IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters) {
            // Delegates with this class's current version and version key so callers can fetch the
            // parameter set for an older version.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }


        /// <summary>
        /// Orders by site id alone; a null other throws NullReferenceException on the field access.
        /// </summary>
        public int CompareTo(GlimpseTestResultsData other) {
            return _siteId.CompareTo(other._siteId);
        }


        /// <summary>
        /// Orders by record type first; for equal types both sides must hold the record of that
        /// type, or the record CompareTo call throws on a null receiver.
        /// </summary>
        public int CompareToBeyondSiteId(GlimpseTestResultsData other) {
            int ret = _recordType.CompareTo(other._recordType);
            if( ret == 0 ) {
                switch( _recordType ) {
                    case GlimpseRecordType.Details: {
                        ret = _detailsRecord.CompareTo(other._detailsRecord);
                        break;
                    }
                    case GlimpseRecordType.Flex: {
                        ret = _flexRecord.CompareTo(other._flexRecord);
                        break;
                    }
                    case GlimpseRecordType.Mobile: {
                        ret = _mobileRecord.CompareTo(other._mobileRecord);
                        break;
                    }
                    case GlimpseRecordType.Match: {
                        ret = _matchRecord.CompareTo(other._matchRecord);
                        break;
                    }
                }
            }
            return ret;
        }


        public override void Write(BinaryWriter writer) {
            // Base data goes first because Read calls base.Read before it reads the type byte; the
            // field order here must mirror Read exactly.
            base.Write(writer);
            // Version is read once and drives every gate below; Read gates on the same values.
            var version = Version;
            writer.Write((byte)_recordType);
            writer.Write(_siteId);
            switch( _recordType ) {
                case GlimpseRecordType.Details: {
                    // Read always creates and reads a details record for this type, so a null
                    // record is written as an empty one to keep the stream readable. Match does
                    // the same below.
                    (_detailsRecord ?? new GlimpseDetailsRecord()).Write(writer);
                    break;
                }
                case GlimpseRecordType.Flex: {
                    // Versions 1 and 2 carry no flex payload, so a flex record is written only
                    // from version 3.
                    if( version > 2 ) _flexRecord?.Write(writer);
                    break;
                }
                case GlimpseRecordType.Mobile: {
                    // Version 1 carries no mobile payload.
                    if( version > 1 ) _mobileRecord?.Write(writer);
                    break;
                }
                case GlimpseRecordType.Match: {
                    (_matchRecord ?? new GlimpseMatchRecord()).Write(writer);
                    break;
                }
            }
            // The runtime field exists only in version 4 streams; the same test in Read keeps both
            // sides aligned.
            if( version == 4 ) BinaryFileUtility.WriteNullable(writer, _actualRuntime);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }


        public override void Read(BinaryReader reader) {
            // Every record field is reset first so a record from an earlier read cannot survive
            // when the stream holds another type.
            _readFromJson = false;
            _detailsRecord = null;
            _flexRecord = null;
            _matchRecord = null;
            _mobileRecord = null;
            base.Read(reader);
            // Captured after base.Read has consumed its part of the stream, so the gates below use
            // the version that Read restores.
            var version = Version;
            _recordType = (GlimpseRecordType)reader.ReadByte();
            _siteId = reader.ReadInt32();
            switch( _recordType ) {
                case GlimpseRecordType.Details: {
                    _detailsRecord = new GlimpseDetailsRecord();
                    _detailsRecord.Read(reader);
                    break;
                }
                case GlimpseRecordType.Flex: {
                    if( version > 2 ) {
                        _flexRecord = new GlimpseFlexRecord();
                        _flexRecord.Read(reader);
                    }
                    break;
                }
                case GlimpseRecordType.Mobile: {
                    if( version > 1 ) {
                        _mobileRecord = new GlimpseMobileRecord();
                        _mobileRecord.Read(reader);
                    }
                    break;
                }
                case GlimpseRecordType.Match: {
                    _matchRecord = new GlimpseMatchRecord();
                    _matchRecord.Read(reader);
                    break;
                }
            }
            // _actualRuntime is set only for version 4; in other versions it keeps its previous
            // value.
            if( version == 4 ) BinaryFileUtility.ReadNullable(reader, out _actualRuntime);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }


        /// <summary>
        /// Builds a flat dictionary in which the record's own keys sit beside the site id and type
        /// keys. Match records have no case and add nothing, and the IP override and base data are
        /// never written here.
        /// </summary>
        public void Write(out JsonObject writer) {
            var values = new System.Collections.Generic.Dictionary<string, JsonObject>(JsonDictionarySize);
            // Example: a flex record for site 12 yields "s":12, and any other type yields "di":12.
            values.Add(_recordType != GlimpseRecordType.Flex ? ParameterSiteId : ParameterSiteIdForFlex, new JsonObject((long)_siteId));
            values.Add(ParameterRecordType, new JsonObject((long)(int)_recordType));
            switch( _recordType ) {
                case GlimpseRecordType.Details: {
                    _detailsRecord?.Write(values);
                    break;
                }
                case GlimpseRecordType.Flex: {
                    _flexRecord?.Write(values);
                    break;
                }
                case GlimpseRecordType.Mobile: {
                    _mobileRecord?.Write(values);
                    break;
                }
            }
            writer = new JsonObject(values);
        }


        public void Read(JsonObject reader) {
            // Standard entry: clear state first and take the type from the "rt" key.
            Read(reader, true, true);
        }


        /// <summary>
        /// doClear false lets a caller keep a type set in advance. checkRecordType false skips the
        /// "rt" key, so that type decides which record is parsed.
        /// </summary>
        public void Read(JsonObject reader, bool doClear, bool checkRecordType) {
            _readFromJson = true;
            if( doClear ) Clear();
            reader.ValidateDictionary();
            var values = reader.DictionaryObject;
            JsonObject val;
            // Because Clear resets the type to Details, this flex-only lookup is reached only when
            // doClear is false and the caller set Flex beforehand.
            if( false == checkRecordType && _recordType == GlimpseRecordType.Flex ) {
                values.TryGetValue(ParameterSiteIdForFlex, out val);
            } else if( !values.TryGetValue(ParameterSiteId, out val) ) values.TryGetValue(ParameterSiteIdForFlex, out val);
            // A missing key leaves val null, and ValidateIntId receives it as is.
            _siteId = GlimpseDetailsRecord.ValidateIntId(val, "site");
            // A dictionary holding only the site id, e.g. {"di":12}, yields site 12 with no record
            // parsed.
            if( values.Count > 1 ) {
                // The integer is cast without a range check; a type with no case below, Match
                // included, leaves every record null.
                if( checkRecordType ) if( values.TryGetValue(ParameterRecordType, out val) ) _recordType = (GlimpseRecordType)(int)val.IntegerObject;
                switch( _recordType ) {
                    case GlimpseRecordType.Details: {
                        _detailsRecord = new GlimpseDetailsRecord();
                        _detailsRecord.Read(values, false);
                        break;
                    }
                    case GlimpseRecordType.Flex: {
                        bool? isRealBrowser = default;
                        // isRealBrowser stays null when there is no feeder instance or no entry
                        // for this site, and otherwise is true exactly when that site has a
                        // SonarGroupId.
                        var feederGlimpseSite = FeederGlimpseSiteJob.Instance?[_siteId];
                        if( feederGlimpseSite != null ) isRealBrowser = feederGlimpseSite.SonarGroupId != null;
                        _flexRecord = new GlimpseFlexRecord();
                        _flexRecord.Read(values, false, isRealBrowser);
                        break;
                    }
                    case GlimpseRecordType.Mobile: {
                        _mobileRecord = new GlimpseMobileRecord();
                        _mobileRecord.Read(values, false);
                        break;
                    }
                }
            }
            // Read even when only the site id was present; nothing in this class writes it back
            // out.
            if( values.TryGetValue(ParameterIpOverride, out val) ) _ipOverride = val.StringObject;
        }


        /// <summary>
        /// Restores constructor defaults for the fields this class owns; base data, Version,
        /// ResultsObject and _readFromJson are left unchanged.
        /// </summary>
        public void Clear() {
            _actualRuntime = null;
            _detailsRecord = null;
            _flexRecord = null;
            _ipOverride = null;
            _matchRecord = null;
            _mobileRecord = null;
            _recordType = GlimpseRecordType.Details;
            _siteId = 0;
        }


        public override string GetMonitorContent(MonitorFormat format) {
            var ret = new HtmlWriter();
            // Type and site rows always appear; a record row appears only when the field for the
            // current type is non-null.
            ret.TableKeyValueRecord("Data-Type", _recordType);
            ret.TableKeyValueRecord("Site-ID", _siteId);
            switch( _recordType ) {
                case GlimpseRecordType.Details: {
                    if( _detailsRecord != null ) ret.TableKeyValueRecord("Details", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _detailsRecord));
                    break;
                }
                case GlimpseRecordType.Flex: {
                    if( _flexRecord != null ) ret.TableKeyValueRecord("Flex", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _flexRecord));
                    break;
                }
                case GlimpseRecordType.Mobile: {
                    if( _mobileRecord != null ) ret.TableKeyValueRecord("Mobile", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _mobileRecord));
                    break;
                }
                case GlimpseRecordType.Match: {
                    if( _matchRecord != null ) ret.TableKeyValueRecord("Match", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _matchRecord));
                    break;
                }
            }
            return ret.ToString();
        }


        public object Clone() {
            return new GlimpseTestResultsData(this);
        }


        /// <summary>
        /// A null other throws. When either side came from JSON, base data, record type and match
        /// record are skipped, since the JSON form written here carries no base data or match
        /// record. The other three records are always compared.
        /// </summary>
        public bool Equals(GlimpseTestResultsData other) {
            bool readLocal = _readFromJson || other._readFromJson;
            return ( readLocal || base.Equals(other) ) && ( readLocal || _recordType.Equals(other._recordType) ) && ObjectUtility.Equals(_detailsRecord, other._detailsRecord) && ObjectUtility.Equals(_flexRecord, other._flexRecord) && ObjectUtility.Equals(_mobileRecord, other._mobileRecord) &&
                   ( readLocal || ObjectUtility.Equals(_matchRecord, other._matchRecord) );
        }


        public void Randomize(System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters) {
            // Starts from a cleared state so fields left over from earlier data do not leak into
            // the result.
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;
            _siteId = RandomizeUtility.RandomInt(parameters, RandomizeSiteId);
            _recordType = (GlimpseRecordType)RandomizeUtility.RandomByte(parameters, RandomizeRecordType);
            // Keeps the type within what the drawn version can store: Mobile before version 2 and
            // Flex before version 3 become Details. Example: version 2 drawing Flex yields a
            // details record, which Write then stores and Read restores.
            if( ( version < 2 && _recordType == GlimpseRecordType.Mobile ) || ( version < 3 && _recordType == GlimpseRecordType.Flex ) ) _recordType = GlimpseRecordType.Details;
            switch( _recordType ) {
                case GlimpseRecordType.Details: {
                    _detailsRecord = RandomizeUtility.RandomizeObject<GlimpseDetailsRecord>(parameters);
                    break;
                }
                case GlimpseRecordType.Mobile: {
                    _mobileRecord = RandomizeUtility.RandomizeObject<GlimpseMobileRecord>(parameters);
                    break;
                }
                case GlimpseRecordType.Match: {
                    _matchRecord = RandomizeUtility.RandomizeObject<GlimpseMatchRecord>(parameters);
                    break;
                }
                case GlimpseRecordType.Flex: {
                    _flexRecord = RandomizeUtility.RandomizeObject<GlimpseFlexRecord>(parameters);
                    break;
                }
            }
            // Only version 4 persists the runtime, so it is drawn, and then only at random, for
            // that version alone.
            if( version == 4 && RandomizeUtility.RandomBoolean(50) )
                _actualRuntime = RandomizeUtility.RandomDateTime(parameters, RandomizeActualRuntime);
        }


        public int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue) {
            // For every alert group item this returns null; no response time is reported.
            return null;
        }


        /// <summary>
        /// Allows alert responses for every alert group item.
        /// </summary>
        public bool CheckAlertResponseAllowed(FeederAlertGroupItem alertGroupItem) {
            return true;
        }
    }
}
