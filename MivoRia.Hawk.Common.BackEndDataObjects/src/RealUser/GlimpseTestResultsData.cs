/*
 * Holds one real-user measurement for a site as a record type plus one of four record kinds
 * (details, flex, mobile, match), with the setters and constructors keeping the type and the
 * stored record in step. The object moves through a versioned binary stream, a flat JSON
 * dictionary with short keys, a random generator, a copy path and an HTML monitor view. Each of
 * these branches on the record type and hands the body to the matching record's own method. JSON
 * reading sets a flag that relaxes equality and binary reading clears it, so the last read path
 * decides how Equals compares. Ordering uses only the site id, and a separate method orders by
 * type and record content.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// Serves both the binary and the JSON reader-writer contracts; data-contract serialization
    /// exposes the four records, SiteId and TotalTimeMSec, while IpOverride and ResultsObject are
    /// marked to be ignored.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GlimpseTestResultsData : BaseVersionedData, IComparable<GlimpseTestResultsData>, IDomTestResultsWaterfallData, ICloneable, IRandomize, IEquatable<GlimpseTestResultsData>, IJsonReaderWriter, IKey
    {
        /// <summary>
        /// Binary format version of this class; Read and Write gate the mobile body on versions
        /// above 1, the flex body on versions above 2, and the actual-runtime field on version 4
        /// exactly.
        /// </summary>
        public const byte CurrentVersionValue = 5;

        /// <summary>
        /// JSON key for the site id on every record type except flex, which uses
        /// ParameterSiteIdForFlex; JSON Read tries this key first unless it is told to keep an
        /// existing flex type.
        /// </summary>
        public const string ParameterSiteId = "di";

        public const string ParameterSiteIdForFlex = "s";

        /// <summary>
        /// JSON key holding the record type's byte value; JSON Read honours it only when
        /// checkRecordType is true.
        /// </summary>
        public const string ParameterRecordType = "rt";

        /// <summary>
        /// JSON key read into IpOverride; neither Write method emits it.
        /// </summary>
        public const string ParameterIpOverride = "ip";

        public const string ClassName = "GlimpseTestResultsData";

        /// <summary>
        /// Keys given to the RandomizeParameter instances below, which Randomize passes along with
        /// the caller's parameter dictionary.
        /// </summary>
        public const string RandomizeVersionKey = "GlimpseTestResultsData.Version";

        public const string RandomizeActualRuntimeKey = "GlimpseTestResultsData.ActualRuntime";

        public const string RandomizeRecordTypeKey = "GlimpseTestResultsData.RecordType";

        public const string RandomizeSiteIdKey = "GlimpseTestResultsData.SiteId";

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeActualRuntime = new RandomizeParameter(RandomizeActualRuntimeKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeRecordType = new RandomizeParameter(RandomizeRecordTypeKey, 0, 0, 0, 0, 0, 0, (byte)GlimpseRecordType.Mobile, (byte)GlimpseRecordType.Flex, (byte)GlimpseRecordType.Flex, (byte)GlimpseRecordType.Flex);

        private static readonly RandomizeParameter RandomizeSiteId = new RandomizeParameter(RandomizeSiteIdKey, 1, 10000);

        /// <summary>
        /// Initial capacity of the dictionary built by the JSON Write; it grows if a record adds
        /// more entries.
        /// </summary>
        private const int JsonDictionarySize = 7;

        /// <summary>
        /// Selects which of the four record fields is meaningful; every serializer, comparer and
        /// the monitor view switch on it.
        /// </summary>
        private GlimpseRecordType _recordType;
        private int _siteId;
        private GlimpseDetailsRecord _detailsRecord;
        private GlimpseMatchRecord _matchRecord;
        private GlimpseMobileRecord _mobileRecord;
        private GlimpseFlexRecord _flexRecord;
        /// <summary>
        /// Set by JSON Read and cleared by binary Read; while either side of Equals has it set,
        /// base fields, type and match records are not compared. Clear leaves it as it is.
        /// </summary>
        private bool _readFromJson;
        /// <summary>
        /// Stored in and read from version 4 binary streams only, and filled by Randomize only for
        /// version 4.
        /// </summary>
        private DateTime? _actualRuntime;
        /// <summary>
        /// Filled only from the JSON ip entry; it is not written by either Write and is not copied
        /// by the copy constructor.
        /// </summary>
        private string _ipOverride;

        [DataMember]
        public GlimpseDetailsRecord DetailsRecord
        {
            get { return _detailsRecord; }
            // A non-null details record switches the type to Details and drops the other three
            // records; assigning null clears only this field and leaves the type as it was, so the
            // type can then point at an empty field.
            set
            {
                _detailsRecord = value;
                if (_detailsRecord != null)
                {
                    _recordType = GlimpseRecordType.Details;
                    _flexRecord = null;
                    _matchRecord = null;
                    _mobileRecord = null;
                }
            }
        }

        [DataMember]
        public GlimpseFlexRecord FlexRecord
        {
            get { return _flexRecord; }
            // Same rule as DetailsRecord: a non-null value makes the type Flex and drops the rest,
            // while null changes nothing else.
            set
            {
                _flexRecord = value;
                if (_flexRecord != null)
                {
                    _recordType = GlimpseRecordType.Flex;
                    _detailsRecord = null;
                    _matchRecord = null;
                    _mobileRecord = null;
                }
            }
        }

        public string KeyString
        {
            // Joins the type's byte value and a comma with the key of whichever record is set,
            // checked in the order details, flex, mobile, match. With no record set, nothing
            // follows the comma.
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "{0},{1}", (byte)_recordType,
                    // ReSharper disable once PossibleNullReferenceException
                     _detailsRecord != null ? _detailsRecord.KeyRecordString : _flexRecord != null ? _flexRecord.KeyRecordString : _mobileRecord != null ? _mobileRecord.KeyRecordString : _matchRecord != null ? _matchRecord.KeyString : string.Empty);
            }
        }

        [DataMember]
        public GlimpseMatchRecord MatchRecord
        {
            get { return _matchRecord; }
            // Same rule as the other record setters: non-null makes the type Match and drops the
            // other records.
            set
            {
                _matchRecord = value;
                if (_matchRecord != null)
                {
                    _recordType = GlimpseRecordType.Match;
                    _detailsRecord = null;
                    _flexRecord = null;
                    _mobileRecord = null;
                }
            }
        }

        [DataMember]
        public GlimpseMobileRecord MobileRecord
        {
            get { return _mobileRecord; }
            // Same rule as the other record setters: non-null makes the type Mobile and drops the
            // other records.
            set
            {
                _mobileRecord = value;
                if (_mobileRecord != null)
                {
                    _recordType = GlimpseRecordType.Mobile;
                    _detailsRecord = null;
                    _flexRecord = null;
                    _matchRecord = null;
                }
            }
        }

        public IGlimpseRecord Record
        {
            get
            {
                IGlimpseRecord f = null;

                switch (_recordType)
                {
                    case GlimpseRecordType.Flex:
                        {
                            f = _flexRecord;
                            break;
                        }
                    case GlimpseRecordType.Mobile:
                        {
                            f = _mobileRecord;
                            break;
                        }
                    default:
                        {
                            f = _detailsRecord;
                            break;
                        }
                }

                return f;
            }
        }

        /// <summary>
        /// The setter is private, so outside code changes the type only through the record setters,
        /// the constructors, Read or Randomize.
        /// </summary>
        public GlimpseRecordType RecordTypeValue { get { return _recordType; } private set { _recordType = value; } }

        [DataMember]
        public int SiteId { get { return _siteId; } set { _siteId = value; } }

        [IgnoreDataMember]
        public string IpOverride
        {
            get { return _ipOverride; }
            set { _ipOverride = value; }
        }

        #region Implementation of IBinaryReaderWriter

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        #endregion

        #region Implementation of IDomTestResultsWaterfallData

        public int DomTimeMSec
        {
            // Taken from the details record's DOM-loaded time, so any other record type, or a
            // missing value, yields 0; the setter below discards its value.
            get
            {
                if (_detailsRecord == null)
                {
                    return 0;
                }

                return _detailsRecord.DomLoadedTimeMSec.GetValueOrDefault();
            }

            // ReSharper disable once UnusedParameter.Local
            set { }
        }

        #endregion

        #region Implementation of ITestResults
        /// <summary>
        /// Always 0, and Name is always empty; neither depends on the record.
        /// </summary>
        public int ErrorCode
        {
            get { return 0; }
        }

        /// <summary>
        /// The composite KeyString doubles as the key object.
        /// </summary>
        public object Key
        {
            get { return KeyString; }
        }

        public string Name
        {
            get { return string.Empty; }
        }

        [IgnoreDataMember]
        public Results ResultsObject { get; set; }

        #endregion

        #region Implementation of ITestResultsResponseTime

        [DataMember]
        public int TotalTimeMSec
        {
            // The response time comes only from the details record, and other types report 0. The
            // setter ignores assignments, so a data-contract read cannot change this value.
            get { return (_detailsRecord == null) ? 0 : _detailsRecord.ResponseTimeMSec; }

            // ReSharper disable once UnusedParameter.Local
            set { }
        }
        #endregion



        #region Constructors

        /// <summary>
        /// Leaves the type at the enum's default value and no record set.
        /// </summary>
        public GlimpseTestResultsData()
        {
        }

        /// <summary>
        /// Fixes the type without a record; a later JSON Read with doClear and checkRecordType both
        /// false parses the body for this type.
        /// </summary>
        public GlimpseTestResultsData(GlimpseRecordType recordType)
        {
            _recordType = recordType;
        }

        /// <summary>
        /// Each typed constructor sets the site, the matching type and the given record as is,
        /// which may be null.
        /// </summary>
        public GlimpseTestResultsData(int siteId, GlimpseDetailsRecord record)
        {
            _siteId = siteId;
            _recordType = GlimpseRecordType.Details;
            _detailsRecord = record;
        }

        public GlimpseTestResultsData(int siteId, GlimpseMatchRecord record)
        {
            _siteId = siteId;
            _recordType = GlimpseRecordType.Match;
            _matchRecord = record;
        }

        public GlimpseTestResultsData(int siteId, GlimpseMobileRecord record)
        {
            _siteId = siteId;
            _recordType = GlimpseRecordType.Mobile;
            _mobileRecord = record;
        }

        public GlimpseTestResultsData(int siteId, GlimpseFlexRecord record)
        {
            _siteId = siteId;
            _recordType = GlimpseRecordType.Flex;
            _flexRecord = record;
        }

        public GlimpseTestResultsData(GlimpseTestResultsData copyFrom)
            : base(copyFrom)
        {
            // Only the record that matches the type is copied, each through its own copy
            // constructor with the flags shown. The other record fields, IpOverride, the actual
            // runtime and ResultsObject keep their defaults in the copy.
            _recordType = copyFrom._recordType;
            _siteId = copyFrom._siteId;
            switch (_recordType)
            {
                case GlimpseRecordType.Details:
                    if (copyFrom._detailsRecord != null)
                    {
                        _detailsRecord = new GlimpseDetailsRecord(copyFrom._detailsRecord, false, true);
                    }
                    break;
                case GlimpseRecordType.Flex:
                    if (copyFrom._flexRecord != null)
                    {
                        _flexRecord = new GlimpseFlexRecord(copyFrom._flexRecord, false);
                    }
                    break;
                case GlimpseRecordType.Mobile:
                    if (copyFrom._mobileRecord != null)
                    {
                        _mobileRecord = new GlimpseMobileRecord(copyFrom._mobileRecord, false);
                    }
                    break;
                case GlimpseRecordType.Match:
                    if (copyFrom._matchRecord != null)
                    {
                        _matchRecord = new GlimpseMatchRecord(copyFrom._matchRecord);
                    }
                    break;
            }
        }

        #endregion

        #region Static Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Hands the requested version to RandomizeUtility together with this class's current
            // version and version key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region IComparable<GlimpseTestResultsData> Members

        public int CompareTo(GlimpseTestResultsData other)
        {
            // Orders by site id only, so two objects for the same site compare as 0 whatever their
            // records; CompareToBeyondSiteId orders by type and record content instead.
            return _siteId.CompareTo(other._siteId);
        }

        #region Implementation of IComparable<GlimpseTestResultsData>

        public int CompareToBeyondSiteId(GlimpseTestResultsData other)
        {
            // Types are compared first by their underlying enum values; only when both types match
            // are the two records of that type compared, through the records' own CompareTo.
            var result = _recordType.CompareTo(other._recordType);
            if (result == 0)
            {
                switch (_recordType)
                {
                    case GlimpseRecordType.Details:
                        {
                            result = _detailsRecord.CompareTo(other._detailsRecord);
                            break;
                        }
                    case GlimpseRecordType.Flex:
                        {
                            result = _flexRecord.CompareTo(other._flexRecord);
                            break;
                        }
                    case GlimpseRecordType.Mobile:
                        {
                            result = _mobileRecord.CompareTo(other._mobileRecord);
                            break;
                        }
                    case GlimpseRecordType.Match:
                        {
                            result = _matchRecord.CompareTo(other._matchRecord);
                            break;
                        }
                }
            }

            return result;
        }

        #endregion

        #endregion

        #region IBinaryReaderWriter Methods

        public override void Write(BinaryWriter writer)
        {
            // The base writes its part first, so Read must call base.Read before reading these
            // fields; the version taken here gates the optional parts below.
            base.Write(writer);
            var version = Version;

            // Layout after the base: type byte, site id as Int32, the type's record body, the
            // nullable runtime for version 4, then the end-of-record marker. For example, a
            // version 5 mobile object writes type, site, mobile body and the marker, with no
            // runtime.
            writer.Write((byte)_recordType);
            writer.Write(_siteId);
            switch (_recordType)
            {
                case GlimpseRecordType.Details:
                    {
                        // Read always expects a details body for this type, so a null record is
                        // written as an empty one to keep the stream readable.
                        (_detailsRecord ?? new GlimpseDetailsRecord()).Write(writer);
                        break;
                    }
                case GlimpseRecordType.Flex:
                    {
                        // Flex bodies exist from version 3 on and mobile bodies from version 2 on;
                        // Read applies the same checks, so changing the gate on one side means
                        // changing it on the other.
                        if (version > 2 && _flexRecord != null)
                        {
                            _flexRecord.Write(writer);
                        }
                        break;
                    }
                case GlimpseRecordType.Mobile:
                    {
                        if (version > 1 && _mobileRecord != null)
                        {
                            _mobileRecord.Write(writer);
                        }
                        break;
                    }
                case GlimpseRecordType.Match:
                    {
                        // Read always expects a match body for this type, so a null record is
                        // written as an empty one, as for details.
                        (_matchRecord ?? new GlimpseMatchRecord()).Write(writer);
                        break;
                    }
            }

            // The actual runtime belongs to version 4 streams only; earlier and later versions
            // leave it out.
            if (version == 4)
            {
                writer.WriteNullable(_actualRuntime);
            }

            // Closes the record; Read consumes this marker last with ReadEndOfRecord.
            writer.WriteEndOfRecord();
        }

        public override void Read(BinaryReader reader)
        {
            // Binary input resets the JSON flag so Equals compares every field again, and drops
            // all four records so that only the one for the stream's type is set afterwards.
            _readFromJson = false;
            _detailsRecord = null;
            _flexRecord = null;
            _matchRecord = null;
            _mobileRecord = null;
            base.Read(reader);

            // Taken only after base.Read, so the checks below see whatever version base.Read left.
            var version = Version;

            // A type byte that matches none of the four cases reads no body and goes straight to
            // the runtime check and the end marker.
            _recordType = (GlimpseRecordType)reader.ReadByte();
            _siteId = reader.ReadInt32();
            switch (_recordType)
            {
                case GlimpseRecordType.Details:
                    {
                        _detailsRecord = new GlimpseDetailsRecord();
                        _detailsRecord.Read(reader);
                        break;
                    }
                case GlimpseRecordType.Flex:
                    {
                        // A flex object from a stream of version 2 or older has no body and keeps
                        // FlexRecord null; the same holds for mobile objects below version 2.
                        if (version > 2)
                        {
                            _flexRecord = new GlimpseFlexRecord();
                            _flexRecord.Read(reader);
                        }

                        break;
                    }
                case GlimpseRecordType.Mobile:
                    {
                        if (version > 1)
                        {
                            _mobileRecord = new GlimpseMobileRecord();
                            _mobileRecord.Read(reader);
                        }

                        break;
                    }
                case GlimpseRecordType.Match:
                    {
                        _matchRecord = new GlimpseMatchRecord();
                        _matchRecord.Read(reader);
                        break;
                    }
            }

            // Mirrors Write: only version 4 carries the nullable runtime.
            if (version == 4)
            {
                reader.ReadNullable(out _actualRuntime);
            }
            reader.ReadEndOfRecord();
        }

        #region IJsonReaderWriter

        [SuppressMessage("Microsoft.Globalization", "CA1308")]
        public void Write(out JsonObject writer)
        {
            // Builds one flat dictionary: the site id under s for flex or di otherwise, the type
            // byte under rt, then the record's own entries added straight into the same
            // dictionary. Match records have no branch here, so a match object produces only the
            // site and type entries.
            IDictionary<string, JsonObject> parameters = new Dictionary<string, JsonObject>(JsonDictionarySize);
            parameters.Add(_recordType == GlimpseRecordType.Flex ? ParameterSiteIdForFlex : ParameterSiteId, new JsonObject(_siteId));
            parameters.Add(ParameterRecordType, new JsonObject((byte)_recordType));

            switch (_recordType)
            {
                case GlimpseRecordType.Details:
                    {
                        if (_detailsRecord != null)
                        {
                            _detailsRecord.Write(parameters);
                        }

                        break;
                    }
                case GlimpseRecordType.Flex:
                    {
                        if (_flexRecord != null)
                        {
                            _flexRecord.Write(parameters);
                        }

                        break;
                    }
                case GlimpseRecordType.Mobile:
                    {
                        if (_mobileRecord != null)
                        {
                            _mobileRecord.Write(parameters);
                        }

                        break;
                    }
            }

            writer = new JsonObject(parameters);
        }

        public void Read(JsonObject reader)
        {
            // The default JSON read clears this object first and takes the type from the rt entry.
            Read(reader, true, true);
        }

        public void Read(JsonObject reader, bool doClear, bool checkRecordType)
        {
            // The flag is set before Clear and before any parsing, so it stays set even if a later
            // step throws.
            _readFromJson = true;
            if (doClear)
            {
                Clear();
            }
            reader.ValidateDictionary();
            var dictionary = reader.DictionaryObject;

            JsonObject jsonItem;
            // Picks the site-id key: with checkRecordType false and an existing flex type only s
            // is tried; otherwise di is tried first and s second. For example, {"s": 7} read with
            // defaults gives SiteId 7 through the fallback.
            if (!checkRecordType && _recordType == GlimpseRecordType.Flex)
            {
                dictionary.TryGetValue(ParameterSiteIdForFlex, out jsonItem);
            }
            else if (!dictionary.TryGetValue(ParameterSiteId, out jsonItem))
            {
                dictionary.TryGetValue(ParameterSiteIdForFlex, out jsonItem);
            }
            _siteId = GlimpseDetailsRecord.ValidateIntId(jsonItem, "site");

            // More than one entry means the dictionary holds something beyond the site id; {"di":
            // 12} alone sets SiteId 12 and reads neither a type nor a record.
            if (dictionary.Count > 1)
            {
                if (checkRecordType && dictionary.TryGetValue(ParameterRecordType, out jsonItem))
                {
                    // Without an rt entry, or with checkRecordType false, the current type stays;
                    // after a clearing read that is the enum's default value.
                    _recordType = (GlimpseRecordType)jsonItem.IntegerObject;
                }

                // Each record reader gets the same flat dictionary and false; Match has no branch,
                // so match-typed input reads no record.
                switch (_recordType)
                {
                    case GlimpseRecordType.Details:
                        {
                            _detailsRecord = new GlimpseDetailsRecord();
                            _detailsRecord.Read(dictionary, false);
                            break;
                        }
                    case GlimpseRecordType.Flex:
                        {
                            // doEcho stays null when the feeder site job has no instance or does
                            // not know the site; otherwise it is true exactly when that site has a
                            // SonarGroupId. The flex reader receives the value as it is.
                            bool? doEcho = null;
                            var site = FeederGlimpseSiteJob.Instance?[_siteId];
                            if (site != null)
                            {
                                doEcho = site.SonarGroupId != null;
                            }

                            _flexRecord = new GlimpseFlexRecord();
                            _flexRecord.Read(dictionary, false, doEcho);
                            break;
                        }
                    case GlimpseRecordType.Mobile:
                        {
                            _mobileRecord = new GlimpseMobileRecord();
                            _mobileRecord.Read(dictionary, false);
                            break;
                        }
                }
            }

            // The ip entry is read whether or not a body was parsed, so {"di": 12, "ip": …} takes
            // the body branch as well because it has two entries.
            if (dictionary.TryGetValue(ParameterIpOverride, out jsonItem))
            {
                _ipOverride = jsonItem.StringObject;
            }
        }

        #endregion

        #endregion

        #region Abstract/Virtual overrides

        /// <summary>
        /// Resets everything Read and Randomize fill, but leaves _readFromJson, ResultsObject and
        /// the base-class fields untouched.
        /// </summary>
        public void Clear()
        {
            _actualRuntime = null;
            _detailsRecord = null;
            _flexRecord = null;
            _ipOverride = null;
            _matchRecord = null;
            _mobileRecord = null;
            _recordType = default;
            _siteId = default;
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            // Renders a key-value table of type and site id, then nests the monitor header,
            // content and footer of the record matching the type; a missing record adds no row.
            // The format only reaches the nested record content, while this table is always built
            // by HtmlWriter.
            var htmlWriter = new HtmlWriter();

            htmlWriter.TableKeyValueRecord("Data-Type", _recordType);
            htmlWriter.TableKeyValueRecord("Site-ID", _siteId);

            switch (_recordType)
            {
                case GlimpseRecordType.Details:
                    {
                        if (_detailsRecord != null)
                        {
                            htmlWriter.TableKeyValueRecord("Details", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _detailsRecord));
                        }
                        break;
                    }
                case GlimpseRecordType.Flex:
                    {
                        if (_flexRecord != null)
                        {
                            htmlWriter.TableKeyValueRecord("Flex", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _flexRecord));
                        }
                        break;
                    }
                case GlimpseRecordType.Mobile:
                    {
                        if (_mobileRecord != null)
                        {
                            htmlWriter.TableKeyValueRecord("Mobile", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _mobileRecord));
                        }
                        break;
                    }
                case GlimpseRecordType.Match:
                    {
                        if (_matchRecord != null)
                        {
                            htmlWriter.TableKeyValueRecord("Match", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _matchRecord));
                        }
                        break;
                    }
            }

            return htmlWriter.ToString();
        }

        #endregion

        #region Implementation of ICloneable

        public object Clone()
        {
            // Goes through the copy constructor, so only the record matching the type is copied.
            return new GlimpseTestResultsData(this);
        }

        #endregion

        #region Implementation of IEquatable<GlimpseTestResultsData>

        public bool Equals(GlimpseTestResultsData other)
        {
            // If either side came from JSON, base fields, record type and match records are
            // skipped and only the details, flex and mobile records are compared, because the JSON
            // Read never sets base fields or a match record. For example, two JSON-read flex
            // objects with equal flex records are equal even with different base fields.
            bool readFromJson = _readFromJson || other._readFromJson;
            bool result = (readFromJson || base.Equals(other)) &&
                                 (readFromJson || _recordType.Equals(other._recordType)) &&
                                     (ObjectUtility.Equals(_detailsRecord, other._detailsRecord) &&
                                      ObjectUtility.Equals(_flexRecord, other._flexRecord) &&
                                      ObjectUtility.Equals(_mobileRecord, other._mobileRecord) &&
                                      (readFromJson || ObjectUtility.Equals(_matchRecord, other._matchRecord)));
            return result;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Starts from a cleared object so no record from an earlier state survives.
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;
            _siteId = RandomizeUtility.RandomInt(parameters, RandomizeSiteId);
            _recordType = (GlimpseRecordType)RandomizeUtility.RandomByte(parameters, RandomizeRecordType);
            // Downgrades types the chosen version cannot carry, matching the binary gates so
            // randomized objects round-trip: a version 2 object that drew Flex becomes Details,
            // and a version 1 object that drew Mobile does too.
            if (((version < 2) && _recordType == GlimpseRecordType.Mobile) || ((version < 3) && _recordType == GlimpseRecordType.Flex))
            {
                _recordType = GlimpseRecordType.Details;
            }
            switch (_recordType)
            {
                case GlimpseRecordType.Details:
                    {
                        _detailsRecord = RandomizeUtility.RandomizeObject<GlimpseDetailsRecord>(parameters);
                        break;
                    }
                case GlimpseRecordType.Mobile:
                    {
                        _mobileRecord = RandomizeUtility.RandomizeObject<GlimpseMobileRecord>(parameters);
                        break;
                    }
                case GlimpseRecordType.Match:
                    {
                        _matchRecord = RandomizeUtility.RandomizeObject<GlimpseMatchRecord>(parameters);
                        break;
                    }
                case GlimpseRecordType.Flex:
                    {
                        _flexRecord = RandomizeUtility.RandomizeObject<GlimpseFlexRecord>(parameters);
                        break;
                    }
            }
            // The runtime is filled only for version 4, the only version whose binary layout holds
            // it, and then only on some runs.
            if (version == 4 && RandomizeUtility.RandomBoolean(50))
            {
                _actualRuntime = RandomizeUtility.RandomDateTime(parameters, RandomizeActualRuntime);
            }
        }

        #endregion

        #region Implementation of ITestResultsResponseTime

        public int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            // Returns no response time for alerting, and CheckAlertResponseAllowed below always
            // returns true.
            return null;
        }
        public bool CheckAlertResponseAllowed(FeederAlertGroupItem alertGroupItem)
        {
            return true;
        }

        #endregion
    }
}
