/*
 * Represents one real-user trace-route result, holding raw trace-route data, a derived summary, or
 * both, plus an attached GlimpseDetailsRecord that supplies the user, timestamp, monitor type and
 * network device type. Binary serialization writes both the raw data and the summary under a
 * version byte. JSON carries only the network device type and the raw data, so after a JSON read
 * AssignTraceRouteSummary must rebuild the summary before reporting calls return anything. Report
 * dimensions, metrics and aggregation mostly go to the summary; a few dimensions are answered
 * here, and the rest fall back to the summary and then to the details record.
 * AssignHopNetworkDeviceIds later fills network device ids on the raw ping replies.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.IO;
using System.Runtime.Serialization;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Alerts;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Common.Core.Latitude;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    [Serializable]
    [DataContract]
    public class GlimpseTraceRouteRecord : BaseVersionedData, ICloneable, IComparable, IComparable<GlimpseTraceRouteRecord>, IEquatable<IGlimpseEndpointRecord>,
        IEquatable<GlimpseTraceRouteRecord>, IGlimpseEndpointRecord, IReportAggregationData
    {
        /// <summary>
        /// Built from _traceRoute by AssignTraceRouteSummary or read from binary; Read and
        /// Randomize point its Parent back at this record.
        /// </summary>
        private GlimpseTraceRouteSummaryRecord _traceRouteSummary;

        private TraceRouteData _traceRoute;

        /// <summary>
        /// True after a JSON read and false after a binary read; while either compared record has
        /// it set, Equals compares only _traceRoute.
        /// </summary>
        private bool _readFromJson;


        #region "Constants Public"

        /// <summary>
        /// Version 2 records carry an extra placeholder int in the binary stream, which Write and
        /// Read both handle.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        /// <summary>
        /// JSON key for the raw trace-route dictionary, used by both the JSON Write and Read.
        /// </summary>
        public const string ParameterTraceRoute = "tr";

        public const string ParameterTraceRouteSummaryInternalCommunication = "tr/i";
        public const string ClassName = "GlimpseTraceRouteRecord";

        #endregion

        #region "Version Constants Private"

        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// Randomize draws Version from this parameter, keyed by RandomizeVersionKey, with the
        /// current version as its value.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        #endregion

        #region "Randomize Constants Private"

        public const string RandomizeHasTraceRouteSummaryKey = ClassName + ".HasTraceRouteSummary";
        /// <summary>
        /// Randomize uses this parameter to decide whether a record gets a summary or raw
        /// trace-route data, never both.
        /// </summary>
        static readonly RandomizeParameter RandomizeHasTraceRouteSummary = new BooleanRandomizeParameter(RandomizeHasTraceRouteSummaryKey, 50);

        #endregion

        #region "Report Constants Private"

        /// <summary>
        /// Filled once by the static constructor and copied into every RegisteredDimensions result.
        /// </summary>
        static readonly HashSet<AvailableLightCustomReportNonDateKey> SetDimensionKeys = new HashSet<AvailableLightCustomReportNonDateKey>();

        #endregion

        #region Properties

        [DataMember]
        public TraceRouteData TraceRoute
        {
            get { return _traceRoute; }
            set { _traceRoute = value; }
        }

        [DataMember]
        public GlimpseTraceRouteSummaryRecord TraceRouteSummary
        {
            get { return _traceRouteSummary; }
            set { _traceRouteSummary = value; }
        }

        public GlimpseDetailsRecord DetailsRecord { get; set; }

        /// <summary>
        /// Raw data wins, then the summary; a record with neither reports InternalResultError
        /// rather than a success code.
        /// </summary>
        public AvailableTraceRouteErrorCode ErrorCode => (_traceRoute?.ErrorCode) ?? _traceRouteSummary?.ErrorCode ?? AvailableTraceRouteErrorCode.InternalResultError;

        /// <summary>
        /// Follows the same raw-then-summary order, so a record with neither part counts as failed.
        /// </summary>
        public bool HasError => (_traceRoute?.HasError) ?? _traceRouteSummary?.HasError ?? true;

        public string GlimpseKey
        {
            get { return DetailsRecord?.GlimpseKeyNonWeb; }
        }

        public string KeyRecordString
        {
            get
            {
                // For example, user 42 gives "42-" followed by the ISO 8601 UTC timestamp with
                // milliseconds; without details the key uses 0 and DateTime.MinValue.
                return GetKeyRecordString(UserId, TimestampUtc);
            }
        }

        /// <summary>
        /// The getter falls back to None and the setter does nothing when no details record is
        /// attached, so the value is not stored on this record.
        /// </summary>
        public AvailableGlimpseSonarNetworkDeviceType NetworkDeviceType { get => DetailsRecord?.NetworkDeviceType ?? AvailableGlimpseSonarNetworkDeviceType.None;
            set
            {
                if (DetailsRecord != null)
                    DetailsRecord.NetworkDeviceType = value;
            }
        }

        public DateTime TimestampUtc
        {
            get { return DetailsRecord?.TimestampUtc ?? DateTime.MinValue; }
        }

        public long UserId
        {
            get { return DetailsRecord?.UserId ?? 0; }
        }

        public IPAddress UserIPAddress
        {
            get { return DetailsRecord?.UserIPAddress; }
        }

        #endregion


        #region "Properties Public"

        public bool IsAlreadyProcessed { get; set; }

        #endregion

        #region "Properties Public IGlimpseEndpoint"

        public IPAddressStruct? Address => _traceRouteSummary?.Address;

        #endregion

        #region "Properties Public BaseVersionedData"

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        #endregion

        #region "Properties Public IInvalidInput"

        public int ErrorCodeValue => (int)ErrorCode;

        /// <summary>
        /// None whenever HasError is false; otherwise raw data, then summary, then UnknownError.
        /// </summary>
        public AvailableSyntheticErrorType ErrorType => HasError ? (_traceRoute?.ErrorType) ?? _traceRouteSummary?.ErrorType ?? AvailableSyntheticErrorType.UnknownError : AvailableSyntheticErrorType.None;

        #endregion

        #region "Properties Public ISyntheticAdherenceErrorResponse"

        public IPAddressStruct? FinalAddress => Address;

        #endregion

        #region "Properties Public IMonitorContent"

        public bool HasInvalidInput { get; set; }

        #endregion

        #region "Properties Public IMonitorContentDisplay"

        public string Host => (_traceRoute?.Host) ?? _traceRouteSummary?.Host;

        #endregion

        #region "Properties Public IMonitorContentKey"

        /// <summary>
        /// Non-positive values are turned into a null dimension key by GetDimensionKey.
        /// </summary>
        public long InstantaneousId => DetailsRecord?.InstantaenousId ?? 0;

        #endregion

        #region "Properties Public IMonitorContentMessageCount"

        public string InvalidDataLabel { get; set; }

        #endregion

        #region "Properties Public IKey"

        public object Key
        {
            get
            {
                return KeyRecordString;
            }
        }

        #endregion

        #region "Properties Public ILabelPrefix"

        public string LabelPrefix
        {
            get
            {
                return "trace-route";
            }
        }

        #endregion

        #region "Properties Public IMonitorType"

        public AvailableMonitorType MonitorType => DetailsRecord?.MonitorType ?? AvailableMonitorType.TraceRoute;

        #endregion

        #region "Properties Public IReportDimensionData"

        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                // An empty summary stands in when none is set, so the summary's dimension keys are
                // listed even before AssignTraceRouteSummary runs.
                var trs = _traceRouteSummary ?? new GlimpseTraceRouteSummaryRecord();

                var list = new List<AvailableLightCustomReportNonDateKey>(SetDimensionKeys);

                list.AddRange(trs.RegisteredDimensions);
                list.AddRange(GlimpseDetailsRecord.RegisteredDimensionsStatic);

                return list;
            }
        }

        #endregion

        #region "Properties Public IReportDimensionRegistered"

        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                var trs = _traceRouteSummary ?? new GlimpseTraceRouteSummaryRecord();

                var list = new List<AvailablePartitionTestReportMetricType>();
                list.AddRange(trs.RegisteredMetrics);
                return list;
            }
        }

        #endregion

        #region "Properties Public IUrlReport"

        /// <summary>
        /// Always 0 because this record has no URL hash of its own.
        /// </summary>
        public ulong UrlHashDJB2 => 0;

        public string Url => Host;

        public string WebUrl
        {
            get
            {
                var host = this.Host;
                return !string.IsNullOrEmpty(host) ? "http://" + host : null;
            }

        }

        #endregion

        #region "Constructor Public"

        /// <summary>
        /// Runs once per process and seeds SetDimensionKeys with the fixed keys plus the keys of a
        /// default summary; the HashSet removes keys that appear in both.
        /// </summary>
        static GlimpseTraceRouteRecord()
        {
            SetDimensionKeys.Add(AvailableLightCustomReportNonDateKey.TracerouteHopCount);
            SetDimensionKeys.Add(AvailableLightCustomReportNonDateKey.MonitorType);
            SetDimensionKeys.Add(AvailableLightCustomReportNonDateKey.PrimaryAddressDimension);
            SetDimensionKeys.Add(AvailableLightCustomReportNonDateKey.ResolutionTimeGroup);
            SetDimensionKeys.Add(AvailableLightCustomReportNonDateKey.TestedHostTld);
            SetDimensionKeys.Add(AvailableLightCustomReportNonDateKey.UserCity);
            SetDimensionKeys.Add(AvailableLightCustomReportNonDateKey.TestCompleteErrorCode);
            SetDimensionKeys.Add(AvailableLightCustomReportNonDateKey.TestCompleteErrorType);

            var trs = new GlimpseTraceRouteSummaryRecord();

            var list = trs.RegisteredDimensions;

            list.ForEach(x => SetDimensionKeys.Add(x));
        }

        public GlimpseTraceRouteRecord() : base()
        {

        }


        /// <summary>
        /// Leaves both the raw data and the summary null; they are filled later by Read, Randomize
        /// or AssignTraceRouteSummary.
        /// </summary>
        public GlimpseTraceRouteRecord(GlimpseDetailsRecord detailsRecord) : base()
        {
            this.DetailsRecord = detailsRecord;
        }


        /// <summary>
        /// The given details record is used by reference, so Clone shares its details with the
        /// source record, while the raw data and summary get copies through their copy
        /// constructors.
        /// </summary>
        public GlimpseTraceRouteRecord(GlimpseDetailsRecord detailsRecord, GlimpseTraceRouteRecord copyFrom) : base(copyFrom)
        {
            this.DetailsRecord = detailsRecord;

            // Without details, a new one typed TraceRoute and linked back to this record is
            // created, so the details-backed properties such as UserId and MonitorType keep
            // working.
            if (DetailsRecord == null)
            {
                DetailsRecord = new GlimpseDetailsRecord();
                DetailsRecord.MonitorType = AvailableMonitorType.TraceRoute;
                DetailsRecord.EndpointRecord = this;
            }

            if (copyFrom._traceRoute != null)
                this._traceRoute = new TraceRouteData(copyFrom._traceRoute);

            if (copyFrom._traceRouteSummary != null)
                this._traceRouteSummary = new GlimpseTraceRouteSummaryRecord(copyFrom._traceRouteSummary, true);
        }
        #endregion

        #region "Methods Public Static Randomize"

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Filters the parameters for the requested version against the current version and the
            // version key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region "Methods Public Static IKey"

        public static string GetKeyRecordString(long userId, DateTime timestampUtc)
        {
            // Shared by KeyRecordString and Key, so cache keys stay the same for equal user and
            // timestamp pairs.
            return String.Format("{0}{1}{2}", userId, '-', DateTimeUtility.GetString(timestampUtc, DateTimeUtility.Format.Iso8601DateTimeMillisecondsUtc));
        }

        #endregion

        #region "Methods Public Object"

        public object Clone()
        {
            // The clone shares DetailsRecord with this record rather than copying it.
            return new GlimpseTraceRouteRecord(DetailsRecord, this);
        }

        #endregion

        #region "Methods Public IComparable"

        public int CompareTo(object other)
        {
            // Any object that is not a GlimpseTraceRouteRecord, including null, is ordered as
            // greater than this record.
            GlimpseTraceRouteRecord mr = other as GlimpseTraceRouteRecord;

            if (mr != null)
                return CompareTo(mr);
            else
                return -1;
        }

        #endregion

        #region "Methods Public IComparable<GlimpseTraceRouteData>"

        /// <summary>
        /// Ordering uses only the raw trace route: a record with raw data sorts before one without,
        /// two records without raw data compare as 0, and the summary is ignored.
        /// </summary>
        public int CompareTo(GlimpseTraceRouteRecord other)
        {
            int compare = 0;

            if (_traceRoute != null)
            {
                if (other._traceRoute != null)
                    compare = _traceRoute.CompareTo(other._traceRoute);
                else
                    compare = -1;
            }
            else if (other._traceRoute != null)
            {
                compare = 1;
            }

            return compare;
        }

        #endregion

        #region "Methods Public IBinaryWriter"

        /// <summary>
        /// Order is base fields, raw data, summary, a placeholder int only when Version is 2, then
        /// the end marker; Read consumes the same sequence, so a change to one side needs the same
        /// change to the other.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            BinaryFileUtility.WriteObject(writer, _traceRoute);
            BinaryFileUtility.WriteObject(writer, _traceRouteSummary);

            //Unused Data -- Keep to match up data with UI
            if (Version == 2)
                writer.Write((int)(0));

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        #endregion

        #region "Methods Public IBinaryReader"

        /// <summary>
        /// Mirrors Write field for field and clears the JSON flag, so Equals again compares the
        /// base fields and the summary.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            _readFromJson = false;

            base.Read(reader);

            BinaryFileUtility.ReadObject(reader, ref _traceRoute);
            BinaryFileUtility.ReadObject(reader, ref _traceRouteSummary);

            // Deserialization does not restore the back-reference, so the summary is relinked to
            // this record here.
            if(_traceRouteSummary != null)
                _traceRouteSummary.Parent = this;


            //Unused Data -- Keep to match up data with UI
            if (Version == 2)
                reader.ReadInt32();

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #region "Methods Public IJsonWriter"

        /// <summary>
        /// Creates a new dictionary-backed JsonObject and fills it through the dictionary overload.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var d = new Dictionary<string, JsonObject>();
            writer = new JsonObject(d);

            Write(d);
        }

        #endregion

        #region "Methods Public IJsonWriterDictionary"

        /// <summary>
        /// Writes only the network device type and the raw trace route; the summary, version and
        /// other base fields are left out, so a JSON round trip does not keep the summary.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var builder = new JsonSerializationBuilder(writer);

            // A value the caller already put under "nd" is not replaced.
            if (!writer.ContainsKey("nd"))
                builder.AddEntry("nd", (byte) NetworkDeviceType, (byte) AvailableGlimpseSonarNetworkDeviceType.None);


            //Use Key casing since we want to keep each TraceRoute result separated for the In-Memory-Cache
            if (_traceRoute != null)
            {
                var dict = new Dictionary<string, JsonObject>(_traceRoute.DictionaryCapacity);

                _traceRoute.WriteWithKeyCasing(dict, false);

                writer[ParameterTraceRoute] = new JsonObject(dict);
            }
        }

        #endregion

        #region "Methods Public IJsonReader"

        /// <summary>
        /// Validates that the object is a dictionary and always clears existing state before
        /// reading.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateDictionary();

            Read(reader.DictionaryObject, true);
        }

        #endregion

        #region "Methods Public IJsonReaderDictionary"

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            Read(reader, true);
        }

        /// <summary>
        /// With doClear false, an existing raw trace route is kept unless the input holds a "tr"
        /// dictionary, and the summary is also kept.
        /// </summary>
        public void Read(IDictionary<string, JsonObject> reader, bool doClear)
        {
            if (doClear)
                Clear();

            // Set before anything is read, so Equals relaxes its comparison even if the input
            // holds no trace route.
            _readFromJson = true;

            var deserializer = new JsonDeserializer(reader);

            // Get the Value if it wasn't set from the API Parameters
            if (DetailsRecord != null)
            {
                // Only a device type of None on the details record is replaced, so a value already
                // set on the details record takes precedence over the JSON.
                if(DetailsRecord.NetworkDeviceType == AvailableGlimpseSonarNetworkDeviceType.None)
                    DetailsRecord.NetworkDeviceType = (AvailableGlimpseSonarNetworkDeviceType)(byte)deserializer.GetInt("nd", (int)AvailableGlimpseSonarNetworkDeviceType.None);
            }

            JsonObject e;
            // A "tr" entry that is missing or not a dictionary leaves _traceRoute as it was, which
            // is null after a clear.
            if (reader.TryGetValue(ParameterTraceRoute, out e) && e.IsDictionary)
            {
                this._traceRoute = new TraceRouteData();
                this._traceRoute.ReadWithKeyCasing(e.DictionaryObject);
            }
        }
        #endregion

        #region "Methods Public IMonitorContent"

        /// <summary>
        /// Resets only the invalid-input flag and both trace-route parts; DetailsRecord,
        /// IsAlreadyProcessed, InvalidDataLabel and the JSON flag are left unchanged.
        /// </summary>
        public void Clear()
        {
            HasInvalidInput = false;

            _traceRoute = null;
            _traceRouteSummary = null;
        }

        /// <summary>
        /// Renders the summary section before the raw section and skips whichever part is null.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();

            if (_traceRouteSummary != null)
                html.TableKeyValueRecord("Trace-Route-Summary", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _traceRouteSummary));

            if (_traceRoute != null)
                html.TableKeyValueRecord("Trace-Route", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _traceRoute));

            return html.ToString();
        }
        #endregion

        #region "Methods Public IEquatable"

        public bool Equals(IGlimpseEndpointRecord other)
        {
            // Any other IGlimpseEndpointRecord implementation, or null, is never equal.
            return other is GlimpseTraceRouteRecord glimpse && Equals(glimpse);
        }

        #endregion

        #region "Methods Public IEquatable<GlimpseTraceRouteData>"

        public bool Equals(GlimpseTraceRouteRecord other)
        {
            // For example, a record read from JSON equals a binary-read record whenever their raw
            // trace routes match, even if versions or summaries differ.
            bool ignoreData = _readFromJson || other._readFromJson;

            bool equals = (ignoreData ||
                (
                    base.Equals(other)
                    &&
                    ObjectUtility.Equals(_traceRouteSummary, other._traceRouteSummary)
                ))
                &&
                ObjectUtility.Equals(_traceRoute, other._traceRoute);


            return equals;
        }

        #endregion

        #region "Methods Public IInvalidation"

        /// <summary>
        /// Clears first, so exactly one of the summary or the raw trace route is set afterwards;
        /// the summary branch also links the summary's Parent back here.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {

            Clear();

            //Version
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTraceRouteSummary))
            {
                _traceRouteSummary = RandomizeUtility.RandomizeObject<GlimpseTraceRouteSummaryRecord>(parameters);
                _traceRouteSummary.Parent = this;

            }
            else { 
                _traceRoute = RandomizeUtility.RandomizeObject<TraceRouteData>(parameters);

            }
        }
        #endregion

        #region "Methods Public IInvalidInput"

        public IInvalidInput GetFirstInvalidInputData()
        {
            // Returns this record itself as the invalid input when the flag is set.
            return HasInvalidInput ? this : null;
        }

        #endregion

        #region "Methods Public IReportAggregationData"

        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Without a summary nothing is aggregated and false is returned.
            return _traceRouteSummary?.AggregateMeasurement(measurement, metricType, helperData) ?? false;
        }

        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Without a summary the metric value is null.
            return _traceRouteSummary?.GetMetricValue(metricType, helperData);
        }

        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            // These keys are answered from this record or the caller's delegate; any other key
            // goes to the summary and then to the details record.
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.PrimaryAddressDimension:
                case AvailableLightCustomReportNonDateKey.ResolutionTimeGroup:
                case AvailableLightCustomReportNonDateKey.TestedHostTld:
                case AvailableLightCustomReportNonDateKey.UserCity:

                    return delGenerateObject(this, filter);

                case AvailableLightCustomReportNonDateKey.TracerouteHopCount:
                    return 12;  // HARD CODED 12 since that is what the UI currently has

                case AvailableLightCustomReportNonDateKey.TestCompleteErrorCode:
                    // The details record's error dimension takes precedence over this record's
                    // ErrorCode.
                    return DetailsRecord?.ErrorCodeDimension ?? (int)this.ErrorCode;

                case AvailableLightCustomReportNonDateKey.TestCompleteErrorType:
                    return (byte)this.ErrorType;

                case AvailableLightCustomReportNonDateKey.TestDNSHasError:
                    return true;

                case AvailableLightCustomReportNonDateKey.InstantaneousId:
                    var ii = this.InstantaneousId;
                    // Zero or negative ids become a null key so they do not form a group of their
                    // own.
                    return 0 < ii ? ii : (long?) null;

                case AvailableLightCustomReportNonDateKey.MonitorType:
                    return (byte)this.MonitorType;

                default:
                    break;
            }

            // The details record is asked only when there is no summary or the summary returns
            // null for this key.
            object dimensionKey = _traceRouteSummary?.GetDimensionKey(filter, delGenerateObject);

            if(dimensionKey == null)
                dimensionKey = DetailsRecord?.GetDimensionKey(filter, delGenerateObject);

            return dimensionKey;
        }


        #endregion

        #region "Methods Public"

        /// <summary>
        /// Does nothing without raw data, in which case any existing summary is kept; otherwise it
        /// replaces the summary with one built from the raw data and the details.
        /// </summary>
        public void AssignTraceRouteSummary(bool preventTruncatedUrls)
        {
            if (this._traceRoute != null)
                this._traceRouteSummary = new GlimpseTraceRouteSummaryRecord(this._traceRoute, this.DetailsRecord, preventTruncatedUrls: preventTruncatedUrls, endpoint:this);
        }

        public void AssignHopNetworkDeviceIds(int sonarGroupId, FeederGlimpseSonarNetworkDeviceJob sonarNetworkDeviceJob)
        {
            // With no raw trace route the count is 0 and the loop is skipped.
            int count = _traceRoute?.CountPingReplyData ?? 0;

            for (int index = 0; index < count; index++)
            {
                PingData pd = _traceRoute.ListPingReplyData[index];

                // An id of 0 means no device is assigned yet, so the device is looked up by
                // address and, when found, its id and type are stored and the name is cleared.
                if (pd.NetworkDeviceId == 0)
                {
                    var ipn = sonarNetworkDeviceJob.GetMatchingNetworkDevice(sonarGroupId, pd.AddressStruct);

                    if (ipn != null)
                    {
                        pd.NetworkDeviceId = ipn.Id;
                        pd.NetworkDeviceType = ipn.SonarNetworkDeviceType;
                        pd.NetworkDeviceName = null;
                    }
                }
                else
                {
                    // A reply with an id already set is looked up by id, and only its device type
                    // is refreshed.
                    var ipn = sonarNetworkDeviceJob[pd.NetworkDeviceId];

                    if (ipn != null)
                        pd.NetworkDeviceType = ipn.SonarNetworkDeviceType;
                }
            }
        }

        /// <summary>
        /// Only the summary takes part; without one this does nothing.
        /// </summary>
        public void PrepareForCache()
        {
            _traceRouteSummary?.PrepareForCache();
        }

        #endregion
    }
}
