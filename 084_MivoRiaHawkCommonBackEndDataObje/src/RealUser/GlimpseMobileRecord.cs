/*
 * Holds one mobile real-user record: a user id and upload id pair that forms its key, optional
 * application data, up to five session entries with request and screen items, optional geography
 * range data, a user IP address, a timestamp, a sample rate and one byte of flags. The record is
 * stored in a versioned binary layout, where the sample rate appears from version 2 and the
 * application id from version 3. It also has a smaller JSON form that carries only the ids,
 * application data and sessions. A private flag remembers which of the two forms last filled the
 * record, and Equals relaxes its checks on fields the JSON form does not carry. Macro lookup,
 * report dimension keys, monitor HTML and randomized data all read the same fields, and the static
 * constructor builds the macro table once, folding in the geography macros.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.Configuration;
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
    [Serializable]
    [DataContract]
    public class GlimpseMobileRecord : BaseVersionedData, ICloneable, IComparable<GlimpseMobileRecord>, IEquatable<GlimpseMobileRecord>,
                                       IGlimpseRecord, IInvalidInput, IJsonReaderWriter, IKey, IRandomize, IReportDimensionData, IReportDimensionRegistered
    {
        /// <summary>
        /// Bits kept in the single _bitFlags byte; only bit 0 is defined, and GetFlag and SetFlag
        /// cast each value to byte, so new flags must fit in eight bits.
        /// </summary>
        [Flags]
        public enum Flags : int
        {
            None = 0,
            IsDirty = 1 << 0, // 1
        }

        /// <summary>
        /// Version given to new records; binary Read, binary Write and Randomize all branch on the
        /// record's Version, so a new value needs a matching branch in each.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        public const string ParameterUserId = "ui";
        public const string ParameterApplicationData = "app";
        public const string ParameterApplicationId = "ai";
        public const string ParameterSessionData = "ses";
        public const string ParameterUploadId = "pi";
        public const string ClassName = "GlimpseMobileRecord";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeApplicationIdKey = ClassName + ".ApplicationId";
        public const string RandomizeBitFlagsKey = ClassName + ".BitFlags";
        public const string RandomizeCountSessionsKey = ClassName + ".CountSessions";
        public const string RandomizeHasApplicationDataKey = ClassName + ".HasApplicationData";
        public const string RandomizeHasGeoIPDataKey = ClassName + ".HasGeoIPData";
        public const string RandomizeHasSessionDataKey = ClassName + ".HasSessionData";
        public const string RandomizeHasTimestampKey = ClassName + ".HasTimestamp";
        public const string RandomizeHasUserIPAddressKey = ClassName + ".HasUserIPAddress";
        public const string RandomizeSampleRateKey = ClassName + ".SampleRate";
        public const string RandomizeTimestampKey = ClassName + ".Timestamp";
        public const string RandomizeUploadIdKey = "GlimpseMobileSessionData.UploadId";
        public const string RandomizeUserIdKey = ClassName + ".UserId";
        public const string RandomizeUserIPAddressKey = ClassName + ".UserIPAddress";
        /// <summary>
        /// JSON Read trims the session list to this many entries; binary Read does not trim.
        /// </summary>
        public const int MaxSessionsPerRecord = 5;
        /// <summary>
        /// Returned by FirstSessionId when the record has no sessions, which also feeds CompareTo.
        /// </summary>
        public const int NotFoundId = 0;
        private const int JsonDictionaryInitialSize = 11;

        /// <summary>
        /// Default randomization settings, passed to RandomizeUtility together with the caller's
        /// dictionary in Randomize; the key constants are public so callers can name them in that
        /// dictionary.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeApplicationId = new EnglishStringRandomizeParameter(RandomizeApplicationIdKey, 8, 24);
        private static readonly RandomizeParameter RandomizeBitFlags = new RandomizeParameter(RandomizeBitFlagsKey, 0, 0, 0, 0, 0, 0, 0, 0, 0, (long) Flags.IsDirty);
        private static readonly RandomizeParameter RandomizeCountSessions = new RandomizeParameter(RandomizeCountSessionsKey, 1,
                                                                                                   1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2, 2, 3, 4, 5);
        private static readonly RandomizeParameter RandomizeHasApplicationData = new RandomizeParameter(RandomizeHasApplicationDataKey, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0);
        private static readonly RandomizeParameter RandomizeHasGeoIPData = new BooleanRandomizeParameter(RandomizeHasGeoIPDataKey);
        private static readonly RandomizeParameter RandomizeHasSessionData = new RandomizeParameter(RandomizeHasSessionDataKey, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0);
        private static readonly RandomizeParameter RandomizeHasTimestamp = new BooleanRandomizeParameter(RandomizeHasTimestampKey);
        private static readonly RandomizeParameter RandomizeHasUserIPAddress = new BooleanRandomizeParameter(RandomizeHasUserIPAddressKey);
        /// <summary>
        /// Randomize divides the drawn integer by 10000, giving sample rates from 0.0001 to 1.0,
        /// the same range the SampleRate setter clamps to.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSampleRate = new RandomizeParameter(RandomizeSampleRateKey, 1, 10000);
        private static readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter(RandomizeTimestampKey, 1, 1000);
        private static readonly RandomizeParameter RandomizeUploadId = new RandomizeParameter(RandomizeUploadIdKey, 10000, 65535);
        private static readonly RandomizeParameter RandomizeUserId = new RandomizeParameter(RandomizeUserIdKey, 1000000, 9999999);
        /// <summary>
        /// Drawn once for each of the four bytes of a randomized IPv4 address, so each byte runs
        /// from 1 to 255.
        /// </summary>
        private static readonly RandomizeParameter RandomizeUserIPAddress = new RandomizeParameter(RandomizeUserIPAddressKey, 1, 255);

        private byte _bitFlags;
        private DateTime _timestampUtc;
        private float _sampleRate;
        private long _userId;
        /// <summary>
        /// Null means the record has no application data; HasApplicationData, the JSON writer and
        /// the monitor output test for it.
        /// </summary>
        private GlimpseMobileApplicationData _applicationData;
        /// <summary>
        /// Created by every constructor and only emptied by Clear, so CountSessions and
        /// HasSessionData can read it without a null check unless ListSessionData is set to null.
        /// </summary>
        private List<GlimpseMobileSessionData> _listSessionData;
        private ushort _uploadId;
        private string _applicationId;
        /// <summary>
        /// Optional; macros, dimension keys and RegisteredDimensions each handle the null case.
        /// </summary>
        private GlimpseGeographyIpRangeFlyweight _geographyIpRangeData;
        private IPAddress _userIPAddress;

        /// <summary>
        /// True after a JSON Read and false after a binary Read; Clear leaves it alone and the copy
        /// constructor does not copy it, so a copy starts as false. Equals uses it to skip fields
        /// that JSON does not carry.
        /// </summary>
        private bool _readFromJson;
        /// <summary>
        /// Cached 1 / _sampleRate; 0 means not computed yet, and every write of the sample rate
        /// resets it to 0.
        /// </summary>
        private float _sampleRateFactor;

        /// <summary>
        /// Maps macro keywords to getters; HandleMacros lowercases the keyword before looking it up
        /// here.
        /// </summary>
        internal static Dictionary<string, Func<GlimpseMobileRecord, string>> DictionaryGetMacroValues { get; private set; }

        static GlimpseMobileRecord()
        {
            // Runs once for the type before first use, so the macro table exists before any
            // HandleMacros call.
            InitializeMacros();
        }

        public GlimpseMobileRecord()
        {
            // Starts with an empty list so session members never see null.
            _listSessionData = new List<GlimpseMobileSessionData>();
        }

        /// <summary>
        /// Copies another record. By default each session is copied through its own constructor;
        /// with cloneLight the new list holds the same session objects, so changes inside a session
        /// show in both records. Non-null application data, geography data and IP address are
        /// copied into new objects; the JSON flag and the cached sample-rate factor start at false
        /// and 0.
        /// </summary>
        public GlimpseMobileRecord(GlimpseMobileRecord copyFrom, bool cloneLight = false)
            : base(copyFrom)
        {
            _bitFlags = copyFrom._bitFlags;
            _userId = copyFrom._userId;
            _timestampUtc = copyFrom._timestampUtc;
            _uploadId = copyFrom._uploadId;
            _sampleRate = copyFrom._sampleRate;
            _applicationId = copyFrom._applicationId;

            if (copyFrom._applicationData != null) _applicationData = new GlimpseMobileApplicationData(copyFrom._applicationData);
            int countSessionData = copyFrom.CountSessions;
            if (!cloneLight)
            {
                // Capacity is at least 1 even when the source has no sessions.
                _listSessionData = new List<GlimpseMobileSessionData>(Math.Max(1, countSessionData));
                for (int index = 0; index < countSessionData; index++)
                {
                    _listSessionData.Add(new GlimpseMobileSessionData(copyFrom._listSessionData[index]));
                }
            }
            else
            {
                _listSessionData = new List<GlimpseMobileSessionData>(copyFrom._listSessionData);
            }

            if (copyFrom._geographyIpRangeData != null) _geographyIpRangeData = new GlimpseGeographyIpRangeFlyweight(copyFrom._geographyIpRangeData);
            // Rebuilt from the bytes so the copy does not hold the source's IPAddress instance.
            if (copyFrom._userIPAddress != null) _userIPAddress = new IPAddress(copyFrom._userIPAddress.GetAddressBytes());
        }

        /// <summary>
        /// Forwards to RandomizeUtility, adding this class's current version and its version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Uses invariant culture so the key does not vary by locale: user id 1234567 and upload id
        /// 40000 give "1234567|40000". Key and KeyRecordString use this, while KeyRecordTuple holds
        /// the same pair unformatted.
        /// </summary>
        public static string GetKeyRecordString(long userId, ushort uploadId)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}|{1}", userId, uploadId);
        }

        /// <summary>
        /// A second call does nothing because of the guard. Each geography macro is added under its
        /// lowercased key and wrapped to return null when the record has no geography data;
        /// HandleMacros turns that null into an empty string. A geography key equal to a record key
        /// replaces the record's getter.
        /// </summary>
        private static void InitializeMacros()
        {
            if (DictionaryGetMacroValues != null) return;
            DictionaryGetMacroValues = DataMacroAttribute.InitializeMacros<GlimpseMobileRecord>();
            var dictionaryGeographyIpRange = GlimpseGeographyIpRangeFlyweight.DictionaryGetMacroValues;
            foreach (var kvp in dictionaryGeographyIpRange)
            {
                DictionaryGetMacroValues[kvp.Key.ToLower()] = mobile => (mobile._geographyIpRangeData != null ? kvp.Value.Invoke(mobile._geographyIpRangeData) : null);
            }
        }

        /// <summary>
        /// Deep copy: cloneLight is left false, so sessions are copied too.
        /// </summary>
        public object Clone()
        {
            return new GlimpseMobileRecord(this);
        }

        /// <summary>
        /// Orders by user id, then first session id (NotFoundId when no sessions), then timestamp;
        /// e.g. equal user ids with first sessions 3 and 7 give a negative result without looking
        /// at timestamps.
        /// </summary>
        public int CompareTo(GlimpseMobileRecord other)
        {
            int ret = _userId.CompareTo(other._userId);
            if (ret == 0)
            {
                ret = FirstSessionId.CompareTo(other.FirstSessionId);
                if (ret == 0) ret = _timestampUtc.CompareTo(other._timestampUtc);
            }

            return ret;
        }

        /// <summary>
        /// Field order must match binary Read exactly: base data, user id, upload id, flags,
        /// timestamp, application data, sessions, IP bytes (null when no address), geography data,
        /// version-gated fields, then the end-of-record marker.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);
            byte version = Version;

            writer.Write(_userId);
            writer.Write(_uploadId);
            writer.Write(_bitFlags);
            BinaryFileUtility.WriteDateTimeDynamic(writer, _timestampUtc);

            BinaryFileUtility.WriteObject(writer, _applicationData);
            BinaryFileUtility.WriteCollection1(writer, _listSessionData);
            BinaryFileUtility.WriteVarBinary1(writer, _userIPAddress != null ? _userIPAddress.GetAddressBytes() : null);
            BinaryFileUtility.WriteObject(writer, _geographyIpRangeData);

            // Version comes from the base data, so a record whose Version is set lower writes the
            // older, shorter layout.
            if (version > 1)
            {
                writer.Write(_sampleRate);
                if (version > 2)
                {
                    BinaryFileUtility.WriteVarString1(writer, _applicationId);
                }
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads the layout that binary Write produces, using the version just read by base.Read to
        /// decide which trailing fields are present.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader)
        {
            _readFromJson = false;

            base.Read(reader);
            byte version = Version;

            _userId = reader.ReadInt64();
            _uploadId = reader.ReadUInt16();
            _bitFlags = reader.ReadByte();
            BinaryFileUtility.ReadDateTimeDynamic(reader, out _timestampUtc);

            BinaryFileUtility.ReadObject(reader, ref _applicationData);
            BinaryFileUtility.ReadList1(reader, ref _listSessionData);

            // The address may be absent; when present, the byte count (4 or 16) decides IPv4 or
            // IPv6 in the IPAddress constructor.
            byte[] userIPAddressBytes = null;
            BinaryFileUtility.ReadVarBinary1(reader, ref userIPAddressBytes, true);
            _userIPAddress = userIPAddressBytes != null ? new IPAddress(userIPAddressBytes) : null;

            BinaryFileUtility.ReadObject(reader, ref _geographyIpRangeData);

            // Defaults for older layouts: a version 1 record reads as sample rate 1.0 with no
            // application id. The field is assigned directly, skipping the setter's clamp, and the
            // factor is reset so SampleRateFactor recomputes.
            _sampleRate = 1.0f;
            _sampleRateFactor = 0.0f;
            _applicationId = null;
            if (version > 1)
            {
                _sampleRate = reader.ReadSingle();
                if (version > 2)
                {
                    BinaryFileUtility.ReadVarString1(reader, ref _applicationId);
                }
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Wraps the dictionary form into one JsonObject.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> dict = new Dictionary<string, JsonObject>(JsonDictionaryInitialSize);
            Write(dict);
            writer = new JsonObject(dict);
        }

        /// <summary>
        /// Writes only user id, upload id, application id when non-empty, application data and
        /// sessions; timestamp, IP, flags, sample rate and geography are left out, matching the
        /// fields Equals skips for JSON-read records. Add fails on a key already present, so the
        /// dictionary passed in must not already hold these keys.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            writer.Add(ParameterUserId, new JsonObject(_userId));
            writer.Add(ParameterUploadId, new JsonObject((long) _uploadId));
            if (!string.IsNullOrEmpty(_applicationId)) writer.Add(ParameterApplicationId, new JsonObject(_applicationId));

            if (HasApplicationData) writer.Add(ParameterApplicationData, JsonObject.ConvertObjectToJsonObject(_applicationData));
            if (HasSessionData) writer.Add(ParameterSessionData, JsonObject.ConvertListToJsonObject(_listSessionData));
        }

        /// <summary>
        /// Validates that the value is a JSON dictionary, then reads it with a clear first.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateDictionary();
            IDictionary<string, JsonObject> dict = reader.DictionaryObject;
            Read(dict, true);
        }

        /// <summary>
        /// Missing keys leave fields unchanged, so with doClear false this merges onto current
        /// values. Application data and sessions are read only when their values have the expected
        /// shape, a dictionary and an array.
        /// </summary>
        public void Read(IDictionary<string, JsonObject> reader, bool doClear)
        {
            _readFromJson = true;

            if (doClear) Clear();
            JsonObject value;
            if (reader.TryGetValue(ParameterUserId, out value)) _userId = (long) value.IntegerObject;
            if (reader.TryGetValue(ParameterUploadId, out value)) _uploadId = (ushort) value.IntegerObject;
            // Goes through the ApplicationId setter rather than the field, unlike binary Read.
            if (reader.TryGetValue(ParameterApplicationId, out value)) ApplicationId = value.StringObject;
            if (reader.TryGetValue(ParameterApplicationData, out value) && value.IsDictionary) JsonObject.ConvertJsonObjectToObject(value, ref _applicationData);
            if (reader.TryGetValue(ParameterSessionData, out value) && value.IsArray) JsonObject.ConvertJsonObjectToList(value, ref _listSessionData);

            int countSessions = CountSessions;
            // Trims excess sessions from the end: 7 sessions give RemoveRange(5, 2), leaving the
            // first 5.
            if (countSessions > MaxSessionsPerRecord) _listSessionData.RemoveRange(MaxSessionsPerRecord, countSessions - MaxSessionsPerRecord);
        }

        /// <summary>
        /// Resets data fields to their empty values; the session list is emptied in place, and
        /// InvalidDataLabel, the JSON flag and the base version are left as they are.
        /// </summary>
        public void Clear()
        {
            HasInvalidInput = false;
            _applicationId = null;
            _applicationData = null;
            _bitFlags = 0;
            _listSessionData.Clear();
            _geographyIpRangeData = null;
            _sampleRate = 1.0f;
            _sampleRateFactor = 0.0f;
            _timestampUtc = DateTime.MinValue;
            _uploadId = 0;
            _userId = 0;
            _userIPAddress = null;
        }

        /// <summary>
        /// Builds an HTML key/value table of the fields present; optional parts appear only when
        /// set.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.TableKeyValueRecord("Session-ID", _userId);
            writer.TableKeyValueRecord("Upload-ID", _uploadId);
            if (!string.IsNullOrEmpty(_applicationId)) writer.TableKeyValueRecord("Application-ID", _applicationId);
            if (_userIPAddress != null) writer.TableKeyValueRecord("User-IP-Address", _userIPAddress);
            // Flags are listed only when at least one bit is set.
            if (0 < _bitFlags) writer.TableKeyValueRecord("Bit-Flags", EnumerationUtility.GetBitFlagsString<Flags>(_bitFlags, false));
            if (_geographyIpRangeData != null)
            {
                writer.TableKeyValueRecord("Geo-IP-Data", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _geographyIpRangeData));
            }

            if (HasApplicationData) writer.TableKeyValueRecord("Requests", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _applicationData));
            if (HasSessionData) writer.TableKeyValueRecord("Screens", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listSessionData));
            return writer.ToString();
        }

        /// <summary>
        /// When either record was last read from JSON, base data, IP address, timestamp, geography,
        /// flags and sample rate are skipped. Ids, application id, application data and session
        /// count are always compared, then each session pair in order until the first mismatch.
        /// </summary>
        public bool Equals(GlimpseMobileRecord other)
        {
            bool hackNeedsToFix = _readFromJson || other._readFromJson; // data read from json does not match exactly

            bool ret = ((hackNeedsToFix || base.Equals(other)) && _userId.Equals(other._userId) && _uploadId.Equals(other._uploadId) && string.Equals(_applicationId, other._applicationId) &&
                    (hackNeedsToFix || ((_userIPAddress == null && other._userIPAddress == null) || (_userIPAddress != null && other._userIPAddress != null && _userIPAddress.Equals(other._userIPAddress)))) &&
                    (hackNeedsToFix || _timestampUtc.Equals(other._timestampUtc)) && (hackNeedsToFix || ObjectUtility.Equals(_geographyIpRangeData, other._geographyIpRangeData)) &&
                    (hackNeedsToFix || _bitFlags.Equals(other._bitFlags)) && (hackNeedsToFix || _sampleRate.Equals(other._sampleRate)) && ObjectUtility.Equals(_applicationData, other._applicationData) &&
                    CountSessions.Equals(other.CountSessions));
            int countSessions = CountSessions;
            for (int index = 0; ret && index < countSessions; index++) ret = _listSessionData[index].Equals(other._listSessionData[index]);
            return ret;
        }

        /// <summary>
        /// Clears first, then picks the version before anything else, so the version-gated fields
        /// at the end are filled only when that version stores them: a version 1 result keeps
        /// sample rate 1.0 and no application id.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;

            _userId = RandomizeUtility.RandomInt(parameters, RandomizeUserId);
            _uploadId = RandomizeUtility.RandomUShort(parameters, RandomizeUploadId);
            _bitFlags = RandomizeUtility.RandomByte(parameters, RandomizeBitFlags);
            _sampleRate = 1.0f;

            // Builds a four-byte IPv4 address one randomized byte at a time.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasUserIPAddress))
            {
                byte[] b = new byte[4];
                for (int index = 0; index < 4; index++) b[index] = RandomizeUtility.RandomByte(parameters, RandomizeUserIPAddress);
                _userIPAddress = new IPAddress(b);
            }

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTimestamp)) _timestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasApplicationData)) _applicationData = RandomizeUtility.RandomizeObject<GlimpseMobileApplicationData>(parameters);
            // The session count is drawn from RandomizeCountSessions, whose listed values run from
            // 1 to 5, within MaxSessionsPerRecord.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSessionData))
                RandomizeUtility.RandomizeList(ref _listSessionData, parameters, RandomizeUtility.RandomByte(parameters, RandomizeCountSessions), true);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasGeoIPData)) _geographyIpRangeData = RandomizeUtility.RandomizeObject<GlimpseGeographyIpRangeFlyweight>(parameters);
            else _geographyIpRangeData = null;

            if (version > 1)
            {
                // A drawn 2500 becomes 0.25; going through the setter also clamps the value and
                // resets the cached factor.
                SampleRate = (float) (RandomizeUtility.RandomInt(parameters, RandomizeSampleRate)/10000.0f);
                if (version > 2)
                {
                    ApplicationId = RandomizeUtility.RandomString(parameters, RandomizeApplicationId);
                }
            }
        }

        public void Validate()
        {
            // A record with no sessions is rejected with ArgumentException.
            if (CountSessions == 0) throw new ArgumentException("No 'session' data");
        }

        /// <summary>
        /// Returns the first item flagged invalid, checking application data, then each session's
        /// request items, then its screen items. With no sessions it returns null even when the
        /// application data is invalid, because that check sits inside the session loop.
        /// </summary>
        public IInvalidInput GetFirstInvalidInputData()
        {
            if (CountSessions == 0) return null;
            foreach (GlimpseMobileSessionData sessionData in _listSessionData)
            {
                if (_applicationData != null && _applicationData.HasInvalidInput) return _applicationData;
                if (0 < sessionData.CountRequestData)
                {
                    foreach (GlimpseMobileRequestData requestData in sessionData.ListRequestData)
                    {
                        if (requestData.HasInvalidInput) return requestData;
                    }
                }

                if (0 < sessionData.CountScreenData)
                {
                    foreach (GlimpseMobileScreenData screenData in sessionData.ListScreenData)
                    {
                        if (screenData.HasInvalidInput) return screenData;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Tests one bit: with _bitFlags 1, IsDirty gives 1 &amp; 1 = 1, so true.
        /// </summary>
        public bool GetFlag(Flags flag)
        {
            return 0 < (_bitFlags & (byte) flag);
        }

        /// <summary>
        /// Picks the report key for a filter. Some keys come straight from fields, some from the
        /// caller's delegate, and all others go to the geography data.
        /// </summary>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object ret = null;
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.GeographyCity:
                case AvailableLightCustomReportNonDateKey.GeographyLatitudeLongitudeAll:
                case AvailableLightCustomReportNonDateKey.GeographyLatitudeLongitudeBandwidth:
                case AvailableLightCustomReportNonDateKey.ScreenName:
                    ret = delGenerateObject(this, filter);
                    break;

                case AvailableLightCustomReportNonDateKey.IPAddress:
                    ret = _userIPAddress;
                    break;

                case AvailableLightCustomReportNonDateKey.LatitudeLongitude:
                    ret = _geographyIpRangeData != null ? _geographyIpRangeData.GetLatitudeLongitudeString() : string.Empty;
                    break;

                case AvailableLightCustomReportNonDateKey.MobileBrand:
                    // Brand, device and OS share one rule: a non-text filter gets the numeric type
                    // id, or 0 without application data; a text filter gets the delegate's text,
                    // or an empty string when there is no application data or the delegate returns
                    // null.
                    ret = !filter.IsFilterTextBasedOrDisplayAsFullText ? _applicationData != null ? _applicationData.MobileBrandTypeId : 0 : _applicationData != null ? delGenerateObject(this, filter) ?? string.Empty : string.Empty;
                    break;

                case AvailableLightCustomReportNonDateKey.MobileDevice:
                    ret = !filter.IsFilterTextBasedOrDisplayAsFullText ? _applicationData != null ? _applicationData.MobileDeviceTypeId : 0 : _applicationData != null ? delGenerateObject(this, filter) ?? string.Empty : string.Empty;
                    break;

                case AvailableLightCustomReportNonDateKey.MobileProvider:
                case AvailableLightCustomReportNonDateKey.SessionStatus:
                    ret = delGenerateObject(this, filter) ?? string.Empty;
                    break;

                case AvailableLightCustomReportNonDateKey.OperatingSystemFamily:
                    ret = !filter.IsFilterTextBasedOrDisplayAsFullText ? _applicationData != null ? _applicationData.OperatingSystemTypeId : 0 : _applicationData != null ? delGenerateObject(this, filter) ?? string.Empty : string.Empty;
                    break;

                case AvailableLightCustomReportNonDateKey.ScreenResolution:
                    ret = _applicationData != null ? _applicationData.ScreenDimensions : string.Empty;
                    break;

                case AvailableLightCustomReportNonDateKey.UserId:
                    ret = _userId;
                    break;

                default:
                    // The geography helper receives null here when the record has no geography
                    // data.
                    ret = GlimpseGeographyIpRangeFlyweight.GetDimensionKey(_geographyIpRangeData, filter, delGenerateObject);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// The "requestdata" keyword runs a template over every request item of every session; any
        /// other keyword is looked up in DictionaryGetMacroValues. The return value says whether
        /// the keyword was handled.
        /// </summary>
        public bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            keyword = keyword.ToLower();
            result = null;

            Func<GlimpseMobileRecord, string> del;
            if (keyword == "requestdata")
            {
                // Handled but empty: with no sessions or no template, result stays null and true
                // is returned. parameters[0] is the template and the optional parameters[1] is the
                // separator.
                if (CountSessions == 0 || (parameters != null ? parameters.Length : 0) == 0) return true;
                string composeItem = parameters[0];
                string separator = parameters.Length > 1 ? parameters[1] : string.Empty;
                StringBuilder ret = null;
                foreach (GlimpseMobileSessionData sessionData in _listSessionData)
                {
                    if (sessionData.CountRequestData == 0) continue;
                    foreach (GlimpseMobileRequestData requestData in sessionData.ListRequestData)
                    {
                        // Sets the back-reference before composing so that request-level macros
                        // can read record fields.
                        requestData.MobileRecord = this;
                        string next = StringUtility.ComposeMacroData(composeItem, requestData.HandleMacros);
                        // The first piece is kept as a plain string, and a builder is made only
                        // when a second piece arrives: pieces "a", "b", "c" with separator "," end
                        // as "a,b,c".
                        if (result == null)
                        {
                            result = next;
                            continue;
                        }

                        if (ret == null) ret = new StringBuilder(result);
                        ret.Append(separator).Append(next);
                    }
                }

                if (ret != null) result = ret.ToString();
                return true;
            }

            if (DictionaryGetMacroValues.TryGetValue(keyword, out del))
            {
                // A getter that returns null, such as a geography macro without geography data,
                // yields an empty string.
                result = del(this) ?? string.Empty;
                return true;
            }

            // Unknown keyword: not handled, result null.
            result = null;
            return false;
        }

        public void ResetStoreUrlScreenNameFlags()
        {
            // Forwards to each session; the record keeps no such flags of its own.
            foreach (GlimpseMobileSessionData sessionData in _listSessionData)
            {
                sessionData.ResetStoreUrlScreenNameFlags();
            }
        }

        /// <summary>
        /// Sets or clears one bit; for clearing, ~IsDirty cast to byte keeps every bit except bit
        /// 0, so the AND clears only that bit.
        /// </summary>
        public void SetFlag(Flags flag, bool add)
        {
            if (add) _bitFlags |= (byte) flag;
            else _bitFlags &= (byte) ~flag;
        }

        /// <summary>
        /// Does nothing without a package. Otherwise each request item gets URL adjustments and
        /// each screen item gets the insight, session by session.
        /// </summary>
        public void ApplyInsight(FeederGlimpseSite glimpseSite, FeederGlimpseSitePackage package)
        {
            if (package == null) return;
            foreach (GlimpseMobileSessionData sessionData in _listSessionData)
            {
                int countRequestData = sessionData.CountRequestData;
                if (0 < countRequestData)
                {
                    List<GlimpseMobileRequestData> listRequestData = sessionData.ListRequestData;
                    for (int jndex = 0; jndex < countRequestData; jndex++)
                    {
                        listRequestData[jndex].ApplyInsightSetUrlAdjustments(glimpseSite, package);
                    }
                }

                int countScreenData = sessionData.CountScreenData;
                if (0 < countScreenData)
                {
                    List<GlimpseMobileScreenData> listScreenData = sessionData.ListScreenData;
                    for (int jndex = 0; jndex < countScreenData; jndex++)
                    {
                        listScreenData[jndex].ApplyInsight(glimpseSite, package);
                    }
                }
            }
        }

        public void PrepareForCache()
        {
            // Null-tolerant on the list, since ListSessionData can be set to null.
            for (int countSessions = _listSessionData?.Count ?? 0, index = 0; index < countSessions; index++) _listSessionData[index].PrepareForCache();
        }

        #region Dynamics

        [DataMember]
        public GlimpseMobileApplicationData ApplicationData
        {
            get { return _applicationData; }
            set { _applicationData = value; }
        }

        [DataMacro]
        [DataMember]
        public string ApplicationId
        {
            get { return _applicationId; }
            // Stored through ConfigParameter.SetMember with a limit of 32 and the randomize key,
            // not by plain assignment; JSON Read and Randomize use this setter, while binary Read
            // and Clear assign the field directly.
            set { ConfigParameter.SetMember(ref _applicationId, value, 32, RandomizeApplicationIdKey); }
        }

        [DataMember]
        public byte BitFlags
        {
            get { return _bitFlags; }
            set { _bitFlags = value; }
        }

        public int CountSessions
        {
            get { return _listSessionData.Count; }
        }

        public int FirstSessionId
        {
            // Id of the first session in list order, or NotFoundId when the list is empty.
            get { return HasSessionData ? _listSessionData[0].SessionId : NotFoundId; }
        }

        [DataMember]
        public GlimpseGeographyIpRangeFlyweight GeographyIpRangeData
        {
            get { return _geographyIpRangeData; }
            set { _geographyIpRangeData = value; }
        }

        public bool HasApplicationData
        {
            get { return (_applicationData != null); }
        }

        public bool HasSessionData
        {
            get { return 0 < _listSessionData.Count; }
        }

        /// <summary>
        /// Not part of the data contract on its own, but its bit travels inside BitFlags, which is.
        /// </summary>
        [IgnoreDataMember]
        public bool IsDirty
        {
            get { return GetFlag(Flags.IsDirty); }
            set { SetFlag(Flags.IsDirty, value); }
        }

        [DataMember]
        public List<GlimpseMobileSessionData> ListSessionData
        {
            get { return _listSessionData; }
            set { _listSessionData = value; }
        }

        [DataMember]
        public float SampleRate
        {
            get { return _sampleRate; }
            // Clamps to 0.0001 to 1.0: 0 becomes 0.0001 and 2.5 becomes 1.0. It also drops the
            // cached factor.
            set { _sampleRate = Math.Min(1.0f, Math.Max(0.0001f, value)); _sampleRateFactor = 0.0f; }
        }

        /// <summary>
        /// Weight that scales one sampled record up: a rate of 0.25 gives 4. It is computed on
        /// first use and cached. A rate of 0, which only a direct field write such as binary Read
        /// can leave, gives 1.
        /// </summary>
        public float SampleRateFactor
        {
            get
            {
                if (0.0f == _sampleRateFactor)
                    _sampleRateFactor = 0.0f < _sampleRate ? 1.0f / _sampleRate : 1.0f;
                return _sampleRateFactor;
            }
        }

        [DataMacro("Timestamp")]
        [DataMember]
        public DateTime TimestampUtc
        {
            get { return _timestampUtc; }
            set { _timestampUtc = value; }
        }

        [DataMacro]
        [DataMember]
        public ushort UploadId
        {
            get { return _uploadId; }
            set { _uploadId = value; }
        }

        [DataMacro]
        [DataMember]
        public long UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        /// <summary>
        /// Exposes the address to the data contract under the name "UserIPAddress", converted
        /// through FrameworkIPAddress; UserIPAddress itself is not a data member.
        /// </summary>
        [DataMember(Name = "UserIPAddress")]
        public FrameworkIPAddress UserIPAddressForSerliazation
        {
            get { return FrameworkIPAddress.FromIPAddress(_userIPAddress); }
            set { _userIPAddress = FrameworkIPAddress.ToIPAddress(value); }
        }

        [DataMacro]
        public IPAddress UserIPAddress
        {
            get { return _userIPAddress; }
            set { _userIPAddress = value; }
        }

        /// <summary>
        /// Used by the base versioned data as the version for new records.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        #endregion

        #region IInvalidInput

        /// <summary>
        /// Cleared by Clear; set by code outside this class.
        /// </summary>
        public bool HasInvalidInput { get; set; }
        public string InvalidDataLabel { get; set; }

        #endregion

        #region IGlimpseRecord

        /// <summary>
        /// Every mobile record counts as a new page view.
        /// </summary>
        public bool IsNewPageView
        {
            get { return true; }
        }

        public object Key
        {
            get { return KeyRecordString; }
        }

        public string KeyRecordString
        {
            get { return GetKeyRecordString(_userId, _uploadId); }
        }

        public ValueTuple<long, ushort> KeyRecordTuple
        {
            get { return new ValueTuple<long, ushort>(_userId, _uploadId); }
        }

        public string LabelPrefix
        {
            get { return "mobile"; }
        }

        public DateTime TimestampUtcToUse
        {
            get { return _timestampUtc; }
        }

        /// <summary>
        /// Always null; the setter discards its value.
        /// </summary>
        public DateTime? TimestampOverrideUtc
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Computed from the current address; the setter discards its value, so the address is
        /// restored only through UserIPAddressForSerliazation.
        /// </summary>
        [DataMember]
        public byte[] UserIPAddressBytes
        {
            get
            {
                if (null == UserIPAddress) return null;
                return UserIPAddress.GetAddressBytes();
            }
            set { }
        }

        #endregion

        #region IReportDimensionRegistered

        /// <summary>
        /// Builds a new list on each call: geography dimensions first, taken from an empty
        /// flyweight when the record has none so they are always listed, then the dimensions
        /// GetDimensionKey handles itself.
        /// </summary>
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                List<AvailableLightCustomReportNonDateKey> ret = new List<AvailableLightCustomReportNonDateKey>();
                ret.AddRange((_geographyIpRangeData ?? new GlimpseGeographyIpRangeFlyweight()).RegisteredDimensions);

                ret.Add(AvailableLightCustomReportNonDateKey.IPAddress);

                ret.Add(AvailableLightCustomReportNonDateKey.GeographyCity);
                ret.Add(AvailableLightCustomReportNonDateKey.GeographyLatitudeLongitudeAll);
                ret.Add(AvailableLightCustomReportNonDateKey.GeographyLatitudeLongitudeBandwidth);

                ret.Add(AvailableLightCustomReportNonDateKey.LatitudeLongitude);

                ret.Add(AvailableLightCustomReportNonDateKey.MobileBrand);
                ret.Add(AvailableLightCustomReportNonDateKey.MobileDevice);
                ret.Add(AvailableLightCustomReportNonDateKey.MobileProvider);
                ret.Add(AvailableLightCustomReportNonDateKey.SessionStatus);
                ret.Add(AvailableLightCustomReportNonDateKey.OperatingSystemFamily);
                ret.Add(AvailableLightCustomReportNonDateKey.ScreenResolution);
                ret.Add(AvailableLightCustomReportNonDateKey.ScreenName);
                ret.Add(AvailableLightCustomReportNonDateKey.UserId);

                return ret;
            }
        }

        #endregion
    }
}
