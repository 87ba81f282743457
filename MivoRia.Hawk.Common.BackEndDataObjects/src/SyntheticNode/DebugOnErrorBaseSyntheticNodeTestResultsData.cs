/*
 * Holds the diagnostic extras a synthetic-node test result carries on top of its primary base
 * data: optional ping, trace-route and DNS-trace captures, a content hash in one of two forms, and
 * a container of custom data elements extracted from the result. Each persistence path (binary,
 * JSON, copy, equality, randomization, monitor output) calls the base class first and then handles
 * these fields in a fixed order, so a writer and its matching reader must stay in step. A
 * per-class version byte chooses the hash form: above 1 the numeric DJB2 hash is used, otherwise
 * the string hash. Custom data extraction scans HTTP response content and headers line by line or
 * through JSON paths, adds matches to the container, and then continues into the next step's
 * result when the instance is a step result.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Bgp;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Abstract layer between the primary synthetic-node result and the concrete protocol results;
    /// the KnownType list lets the data contract serializer resolve each listed derived type when a
    /// value is declared as this base type.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(SyntheticNodeBgpTestResultsData))]
    [KnownType(typeof(SyntheticNodeFtpTestResultsData))]
    [KnownType(typeof(SyntheticNodeIMapTestResultsData))]
    [KnownType(typeof(SyntheticNodeMqttTestResultsData))]
    [KnownType(typeof(SyntheticNodeNtpTestResultsData))]
    [KnownType(typeof(SyntheticNodePortTcpTestResultsData))]
    [KnownType(typeof(SyntheticNodeSmtpTestResultsData))]
    [KnownType(typeof(SyntheticNodeSshTestResultsData))]
    [KnownType(typeof(SyntheticNodeSslTestResultsData))]
    [KnownType(typeof(SyntheticNodeStreamingTestResultsData))]
    [KnownType(typeof(SyntheticNodeWebSocketTestResultsData))]
    public abstract class DebugOnErrorBaseSyntheticNodeTestResultsData : PrimaryBaseSyntheticNodeTestResultsData, ICustomDebugOnErrorTestResultsData, IEquatable<DebugOnErrorBaseSyntheticNodeTestResultsData>, ISyntheticNodeInsightData
    {
        #region Fields

        /// <summary>
        /// Version this layer writes; any value above 1 switches every serializer below from the
        /// string hash to the nullable DJB2 number.
        /// </summary>
        public const byte CurrentVersionValueDebugOnErrorBaseSN = 2;
        public const string ClassName = "DebugOnErrorBaseSyntheticNodeTestResultsData";

        /// <summary>
        /// Short keys naming this layer's entries in the JSON dictionary; the content hash uses the
        /// same key whichever form the version selects.
        /// </summary>
        private const string JsonKeyVersionDebugOnErrorBaseSN = "VDOE";
        private const string JsonKeyCustomDataElements = "CDA";
        private const string JsonKeyContentHashCode = "CHC";
        private const string JsonKeyDnsTrace = "DT";
        private const string JsonKeyPing = "P";
        private const string JsonKeyTraceRoute = "TR";

        /// <summary>
        /// Default randomization settings. For DNS trace, trace route, ping and custom data,
        /// Randomize first looks for an override under the matching key constant and falls back to
        /// these static instances; the version and hash parameters are used directly.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionDebugOnErrorBaseSN = new RandomizeParameter("DebugOnErrorBaseSyntheticNodeTestResultsData.Version", CurrentVersionValueDebugOnErrorBaseSN);
        private static readonly RandomizeParameter RandomizeContentHashCode = new EnglishStringRandomizeParameter("DebugOnErrorBaseSyntheticNodeTestResultsData.ContentHashCode", RandomizeStringCase.STUPPER, 32);
        private static readonly RandomizeParameter RandomizeContentHashCodeDJB2 = new RandomizeParameter("DebugOnErrorBaseSyntheticNodeTestResultsData.ContentHashCodeDJB2", int.MaxValue, long.MaxValue);
        private static readonly RandomizeParameter RandomizeCustomDataElements = new BooleanRandomizeParameter("DebugOnErrorBaseSyntheticNodeTestResultsData.CustomDataElements");
        private static readonly RandomizeParameter RandomizeDnsTrace = new BooleanRandomizeParameter("DebugOnErrorBaseSyntheticNodeTestResultsData.DnsTrace", 25);
        private static readonly RandomizeParameter RandomizeHasContentHashCode = new BooleanRandomizeParameter("DebugOnErrorBaseSyntheticNodeTestResultsData.HasContentHashCode");
        private static readonly RandomizeParameter RandomizePing = new BooleanRandomizeParameter("DebugOnErrorBaseSyntheticNodeTestResultsData.Ping", 25);
        private static readonly RandomizeParameter RandomizeTraceRoute = new BooleanRandomizeParameter("DebugOnErrorBaseSyntheticNodeTestResultsData.TraceRoute", 25);

        /// <summary>
        /// Public names equal to those given to the parameters above, so callers can place
        /// overrides in the parameter dictionary; the version key is also passed to
        /// GetVersionParameters.
        /// </summary>
        public const string RandomizeVersionDebugOnErrorBaseSNKey = "DebugOnErrorBaseSyntheticNodeTestResultsData.Version";
        public const string RandomizeContentHashCodeKey = "DebugOnErrorBaseSyntheticNodeTestResultsData.ContentHashCode";
        public const string RandomizeContentHashCodeDJB2Key = "DebugOnErrorBaseSyntheticNodeTestResultsData.ContentHashCodeDJB2";
        public const string RandomizeCustomDataElementsKey = "DebugOnErrorBaseSyntheticNodeTestResultsData.CustomDataElements";
        public const string RandomizeDnsTraceKey = "DebugOnErrorBaseSyntheticNodeTestResultsData.DnsTrace";
        public const string RandomizeHasContentHashCodeKey = "DebugOnErrorBaseSyntheticNodeTestResultsData.HasContentHashCode";
        public const string RandomizePingKey = "DebugOnErrorBaseSyntheticNodeTestResultsData.Ping";
        public const string RandomizeTraceRouteKey = "DebugOnErrorBaseSyntheticNodeTestResultsData.TraceRoute";


        /// <summary>
        /// Starts at the current version, so a new instance serializes in the current format unless
        /// Read or Randomize changes it.
        /// </summary>
        private byte _versionDebugOnErrorBaseSN = CurrentVersionValueDebugOnErrorBaseSN;

        private DnsTraceData _dnsTraceData;

        private PingData _pingData;


        /// <summary>
        /// String form of the content hash, serialized only when the version is 1 or lower.
        /// </summary>
        private string _contentHashCode;

        private SyntheticNodeCustomTestDataElementContainer _customDataElements;

        private TraceRouteData _traceRouteData;

        /// <summary>
        /// Numeric DJB2 form of the content hash, serialized only for versions above 1; null means
        /// no hash is present.
        /// </summary>
        private ulong? _contentHashCodeDJB2;

        #endregion Fields

        #region PrimaryBase Properties

        /// <summary>
        /// Returns zero while the container has not been created, so callers need no null check.
        /// </summary>
        public int CountCustomDataElements => (_customDataElements is not null) ? _customDataElements.Count : 0;

        public SyntheticNodeCustomTestDataElementContainer CustomDataElements
        {
            get =>
                _customDataElements;

            protected set =>
                _customDataElements = value;
        }

        public byte VersionDebugOnErrorBaseSN
        {
            get =>
                _versionDebugOnErrorBaseSN;

            // Incoming values go through ValidateVersionForReading against the current version;
            // Randomize sets the version through this setter.
            private set =>
                _versionDebugOnErrorBaseSN = value.ValidateVersionForReading(CurrentVersionValueDebugOnErrorBaseSN);
        }

        /// <summary>
        /// Reads and writes the field directly, with none of the validation the private setter
        /// applies.
        /// </summary>
        public byte VersionDebugOnErrorBaseSNForUnitTest
        {
            get =>
                _versionDebugOnErrorBaseSN;

            set =>
                _versionDebugOnErrorBaseSN = value;
        }

        #endregion PrimaryBase Properties

        #region Protected Methods

        protected DebugOnErrorBaseSyntheticNodeTestResultsData() { }

        protected DebugOnErrorBaseSyntheticNodeTestResultsData(bool applySyntheticNodeMachineName) : base(applySyntheticNodeMachineName) { }

        /// <summary>
        /// Copies everything, passing false so triggered alert group items are kept, and leaves
        /// skipInsight at false so custom data is copied too.
        /// </summary>
        protected DebugOnErrorBaseSyntheticNodeTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom) : this(copyFrom, false) { }

        /// <summary>
        /// Nested ping, trace-route, DNS-trace and custom data objects get new instances through
        /// their copy constructors, so the copy does not hold the source's references;
        /// skipTriggeredAlertGroupItems is only handed to the base.
        /// </summary>
        protected DebugOnErrorBaseSyntheticNodeTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, bool skipTriggeredAlertGroupItems, bool skipInsight = false) : base(copyFrom, skipTriggeredAlertGroupItems)
        {
            _versionDebugOnErrorBaseSN = copyFrom._versionDebugOnErrorBaseSN;

            _contentHashCode = copyFrom._contentHashCode;

            _contentHashCodeDJB2 = copyFrom._contentHashCodeDJB2;

            if (copyFrom._pingData is not null)
            {
                _pingData = new(copyFrom._pingData);
            }

            if (copyFrom._traceRouteData is not null)
            {
                _traceRouteData = new(copyFrom._traceRouteData);
            }

            if (copyFrom._dnsTraceData is not null)
            {
                _dnsTraceData = new(copyFrom._dnsTraceData);
            }

            // With skipInsight set, _customDataElements stays null in the copy.
            if (skipInsight is false)
            {
                if (copyFrom._customDataElements is not null)
                {
                    _customDataElements = new(copyFrom._customDataElements);
                }
            }
        }

        #endregion Protected Methods

        #region PrimaryBaseTestResultsData Properties

        [DataMember]
        public override string ContentHashCode
        {
            get =>
                _contentHashCode;

            set =>
                ConfigParameter.SetMember(ref _contentHashCode, value, 32, "SyntheticNodePortTcpTestResultsData.SingleObjectHashCode");
        }

        [DataMember]
        public override ulong? ContentHashCodeDJB2
        {
            get =>
                _contentHashCodeDJB2;
            set =>
                _contentHashCodeDJB2 = value;
        }

        /// <summary>
        /// Zero when the custom data container is absent.
        /// </summary>
        public override int CountCustomDataElementDimensions =>
            (_customDataElements is not null) ? _customDataElements.CountDimensions : 0;

        /// <summary>
        /// Zero when the custom data container is absent.
        /// </summary>
        public override int CountCustomDataElementMetrics =>
            (_customDataElements is not null) ? _customDataElements.CountMetrics : 0;

        public override int DictionaryCapacity =>
            31;

        #endregion PrimaryBaseTestResultsData Properties

        #region IDebugOnErrorTestResultsData Properties

        [DataMember]
        public DnsTraceData DnsTrace
        {
            get =>
                _dnsTraceData;
            set =>
                _dnsTraceData = value;
        }

        /// <summary>
        /// True when any of the three captures is present; the hash and custom data do not count.
        /// </summary>
        public override bool HasDebugOnError =>
            ((_pingData is not null) || (_traceRouteData is not null) || (_dnsTraceData is not null));

        /// <summary>
        /// Null at this level; CheckCustomData splits this text into lines for header-sourced
        /// elements, and derived types can override it to supply headers.
        /// </summary>
        public virtual string InsightResponseHeaders =>
            null;

        [DataMember]
        public PingData Ping
        {
            get =>
                _pingData;
            set =>
                _pingData = value;
        }

        [DataMember]
        public TraceRouteData TraceRoute
        {
            get =>
                _traceRouteData;
            set =>
                _traceRouteData = value;
        }

        #endregion IDebugOnErrorTestResultsData Properties

        #region PrimaryBase Public Methods

        /// <summary>
        /// Builds the base-class parameters first, then lets RandomizeUtility apply this layer's
        /// version under its own key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> retVal = PrimaryBaseSyntheticNodeTestResultsData.GetVersionParameters(
                17, parameters);
            return RandomizeUtility.GetVersionParameters(version, retVal, CurrentVersionValueDebugOnErrorBaseSN, RandomizeVersionDebugOnErrorBaseSNKey);
        }

        /// <summary>
        /// Field order must match Read exactly: base data, version byte, one hash form, ping, trace
        /// route, DNS trace, custom data.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);
            // ValidateVersionForWriting receives the field by ref, and the branch below tests the
            // field after that call.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionDebugOnErrorBaseSN, CurrentVersionValueDebugOnErrorBaseSN));
            // Only one hash form is written; the other form is not stored at all, so it does not
            // survive a binary round trip.
            if (_versionDebugOnErrorBaseSN > 1)
            {
                writer.WriteNullable(_contentHashCodeDJB2);
            }
            else
            {
                writer.WriteVarString1(_contentHashCode);
            }


            writer.WriteObject(_pingData);
            writer.WriteObject(_traceRouteData);
            writer.WriteObject(_dnsTraceData);
            writer.WriteObject(_customDataElements);
        }

        public override void Read(System.IO.BinaryReader reader)
        {
            // Mirrors Write field for field; reading in any other order would misalign every later
            // value.
            base.Read(reader);
            // The byte is taken as read; the version check lives in ValidateVersion.
            _versionDebugOnErrorBaseSN = reader.ReadByte();
            if (_versionDebugOnErrorBaseSN > 1)
            {
                // For versions above 1 only the DJB2 hash is read, and the string hash field keeps
                // whatever value it already had.
                reader.ReadNullable(out _contentHashCodeDJB2);
            }
            else
            {
                reader.ReadVarString1(ref _contentHashCode);
            }
            reader.ReadObject(ref _pingData);
            reader.ReadObject(ref _traceRouteData);
            reader.ReadObject(ref _dnsTraceData);
            reader.ReadObject(ref _customDataElements);
        }

        /// <summary>
        /// JSON form: the version entry is added with (byte)1 as its extra argument, then the hash
        /// under one shared key in whichever form the version selects.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            new JsonSerializationBuilder(writer).
                AddEntry(JsonKeyVersionDebugOnErrorBaseSN, _versionDebugOnErrorBaseSN, (byte)1);

            if (_versionDebugOnErrorBaseSN > 1)
            {
                // The DJB2 value is stored as decimal text, and a null hash passes a null value.
                new JsonSerializationBuilder(writer).
                    AddEntry(JsonKeyContentHashCode, _contentHashCodeDJB2?.ToString());
            }
            else
            {
                new JsonSerializationBuilder(writer).
                    AddEntry(JsonKeyContentHashCode, _contentHashCode);
            }

            new JsonSerializationBuilder(writer).
                AddEntry(JsonKeyPing, _pingData).
                AddEntry(JsonKeyTraceRoute, _traceRouteData).
                AddEntry(JsonKeyDnsTrace, _dnsTraceData).
                AddEntry(JsonKeyCustomDataElements, _customDataElements);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);
            JsonDeserializer jsonDeserializer = new(reader);

            // The version is read before the hash because it decides how the hash entry is
            // interpreted.
            _versionDebugOnErrorBaseSN = jsonDeserializer.GetByte(JsonKeyVersionDebugOnErrorBaseSN);
            string strTemp;
            if (_versionDebugOnErrorBaseSN > 1)
            {
                strTemp = jsonDeserializer.GetString(JsonKeyContentHashCode);
                // Null, empty or non-numeric text leaves _contentHashCodeDJB2 unchanged instead of
                // resetting it; for example "18446744073709551615" parses to ulong.MaxValue, while
                // "-1" fails to parse and is ignored.
                if ((strTemp is not null) && strTemp.Length != 0 && ulong.TryParse(strTemp, out ulong ulTemp))
                {
                    _contentHashCodeDJB2 = ulTemp;
                }
            }
            else
            {
                _contentHashCode = jsonDeserializer.GetString(JsonKeyContentHashCode);
            }

            // Each nested part is read by its own key, independent of the version.
            _pingData = jsonDeserializer.Get<PingData>(JsonKeyPing);
            _traceRouteData = jsonDeserializer.Get<TraceRouteData>(JsonKeyTraceRoute);
            _dnsTraceData = jsonDeserializer.Get<DnsTraceData>(JsonKeyDnsTrace);
            _customDataElements = jsonDeserializer.Get<SyntheticNodeCustomTestDataElementContainer>(JsonKeyCustomDataElements);
        }

        /// <summary>
        /// Resets every field of this layer except the version byte.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            _contentHashCode = null;
            _contentHashCodeDJB2 = null;
            _pingData = null;
            _traceRouteData = null;
            _dnsTraceData = null;
            _customDataElements = null;
        }

        /// <summary>
        /// Routes comparisons made through the base type; an argument that is not this type gives
        /// false.
        /// </summary>
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other) =>
            (other is DebugOnErrorBaseSyntheticNodeTestResultsData otherTyped) && Equals(otherTyped);

        /// <summary>
        /// The DJB2 hashes are compared with GetValueOrDefault, so null and 0 count as equal;
        /// nested objects go through ObjectUtility.Equals after the base comparison succeeds.
        /// </summary>
        public bool Equals(DebugOnErrorBaseSyntheticNodeTestResultsData other) =>
            base.Equals(other) &&
                _versionDebugOnErrorBaseSN.Equals(other._versionDebugOnErrorBaseSN) &&
                string.Equals(_contentHashCode, other._contentHashCode) &&
                (_contentHashCodeDJB2.GetValueOrDefault().Equals(other._contentHashCodeDJB2.GetValueOrDefault())) &&
                ObjectUtility.Equals(_pingData, other._pingData) &&
                ObjectUtility.Equals(_traceRouteData, other._traceRouteData) &&
                ObjectUtility.Equals(_dnsTraceData, other._dnsTraceData) &&
                ObjectUtility.Equals(_customDataElements, other._customDataElements);

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // The version is drawn first because it decides which hash form gets filled.
            VersionDebugOnErrorBaseSN = parameters.RandomByte(RandomizeVersionDebugOnErrorBaseSN);

            // Both hash fields are cleared, so at most one of them ends up set.
            _contentHashCode = null;
            _contentHashCodeDJB2 = null;
            if (parameters.RandomBoolean(RandomizeHasContentHashCode))
            {
                if (_versionDebugOnErrorBaseSN > 1)
                {
                    _contentHashCodeDJB2 = parameters.RandomULong(RandomizeContentHashCodeDJB2);
                }
                else
                {
                    // Goes through the property setter so its SetMember rules apply to the random
                    // string.
                    ContentHashCode = parameters.RandomString(RandomizeContentHashCode);
                }
            }

            // Each optional part is decided by one random boolean: when true, a new instance is
            // created and randomized from the same dictionary, otherwise the field is set to null.
            // The draws happen in the order DNS trace, trace route, ping, custom data.
            if (parameters.RandomBoolean(RandomizeUtility.TryGetValue(RandomizeDnsTraceKey, parameters, RandomizeDnsTrace)))
            {
                _dnsTraceData = new();
                _dnsTraceData.Randomize(parameters);
            }
            else
            {
                _dnsTraceData = null;
            }


            if (parameters.RandomBoolean(RandomizeUtility.TryGetValue(RandomizeTraceRouteKey, parameters, RandomizeTraceRoute)))
            {
                _traceRouteData = new();
                _traceRouteData.Randomize(parameters);
            }
            else
            {
                _traceRouteData = null;
            }

            if (parameters.RandomBoolean(RandomizeUtility.TryGetValue(RandomizePingKey, parameters, RandomizePing)))
            {
                _pingData = new();
                _pingData.Randomize(parameters);
            }
            else
            {
                _pingData = null;
            }

            if (parameters.RandomBoolean(RandomizeUtility.TryGetValue(RandomizeCustomDataElementsKey, parameters, RandomizeCustomDataElements)))
            {
                _customDataElements = new();
                _customDataElements.Randomize(parameters);
            }
            else
            {
                _customDataElements = null;
            }
        }

        /// <summary>
        /// Extracts custom data in two passes: the first decides which sources to prepare, the
        /// second matches each HTTP element against them. Returns the number of matched elements,
        /// summed with the counts from following step results.
        /// </summary>
        public override int CheckCustomData(IList<FeederCustomTestDataElementFlyweight> listCustomElements, StopWatch watchTimeout)
        {
            // A null or empty list returns 0 at once, without visiting any following step.
            int countElements = (listCustomElements?.Count).SafeValue();
            if (countElements is 0)
            {
                return 0;
            }

            int countMatched = 0;

            bool isCheckHeaders = false;
            bool isCheckContent = false;

            // Content that is not a string becomes null here and counts as no content.
            string strContent = ContentData as string;
            bool hasContentData = !string.IsNullOrEmpty(strContent);

            JsonObject joContent = null;
            // The first pass prepares nothing per element: non-JSON-path HTTP elements only raise
            // the header or response flag, and the first JSON-path element triggers a single parse
            // of the content that every JSON-path element then shares.
            for (int ii = 0; ii < countElements; ii++)
            {
                FeederCustomTestDataElementFlyweight customElement = listCustomElements[ii];
                // Only HTTP elements decide what gets prepared. Elements of other module types are
                // skipped in the second pass too.
                if (customElement.InsightModuleDataType is AvailableInsightModuleDataType.HTTP)
                {
                    if (customElement.IsFormatJsonPath is false)
                    {
                        if (customElement.SourceType is AvailableCustomTestDataSourceType.Headers)
                        {
                            isCheckHeaders = true;
                        }
                        else if (customElement.SourceType is AvailableCustomTestDataSourceType.Response)
                        {
                            isCheckContent = true;
                        }
                    }
                    else if ((joContent is null) && hasContentData)
                    {
                        joContent = new();
                        // On a failed parse (-1) the object is emptied but stays non-null, so the
                        // second pass still runs and JSON paths are read against an empty object.
                        // The log keeps at most the first 1000 characters: a 5000-character body
                        // logs 1000, a 200-character body logs all 200.
                        if (joContent.ParseSafe(strContent, out Exception exParse) is -1)
                        {
                            joContent.Clear();
                            LoggerSingleton.Log?.From().Info(exParse, "Unable to parse the http response content as json (1st-1K): {0}", strContent.Substring(0, Math.Min(1000, strContent.Length)));
                        }
                    }
                }
            }

            // Content and headers are split into newline-separated parts only when some element
            // needs that source.
            string[] partsContent = isCheckContent ? StringUtility.GetTrimmedStringPartsWithLength(strContent, '\n') : null;
            string[] partsHeaders = isCheckHeaders ? StringUtility.GetTrimmedStringPartsWithLength(InsightResponseHeaders, '\n') : null;
            // Skips the second pass entirely when nothing was prepared.
            if ((partsContent is not null) || (partsHeaders is not null) || (joContent is not null))
            {
                for (int ii = 0; ii < countElements; ii++)
                {
                    FeederCustomTestDataElementFlyweight customElement = listCustomElements[ii];
                    if (customElement.InsightModuleDataType is not AvailableInsightModuleDataType.HTTP) continue;
                    if (customElement.IsFormatJsonPath is false)
                    {
                        bool isSourceTypeResponse = customElement.SourceType is AvailableCustomTestDataSourceType.Response;
                        // Elements whose source is Response use the content lines; any other
                        // source type uses the header lines.
                        if (CheckCustomData(customElement, isSourceTypeResponse ? partsContent : partsHeaders, watchTimeout))
                        {
                            countMatched++;
                        }
                    }
                    else
                    {
                        JsonPath jsonPath = new(customElement.DataFormat);
                        // A path that selects nothing yields null, and the element is skipped
                        // without being counted.
                        JsonObject joValue = jsonPath.ReadSingle(joContent, null);

                        /* https://jsonpath.com/ */
                        if (joValue is null)
                        {
                            continue;
                        }

                        /* https://www.rfc-editor.org/rfc/rfc4627#section-3
                         * A JSON value MUST be an object, array, number, or string, or one of the following three literal names:
                         * 
                         * false
                         * null
                         * true
                         */
                        if (customElement.DataType is AvailableCustomTestDataType.Dimension)
                        {
                            // Array and dictionary values pass true to ToString, other values
                            // false, and the resulting text is stored as the dimension.
                            AddCustomDataDimension(customElement.Id, joValue.ToString(joValue.IsArray || joValue.IsDictionary));
                            countMatched++;
                        }
                        else
                        {
                            // A metric is added and counted only when IsMetricMatch produces a
                            // number from the value.
                            if (customElement.IsMetricMatch(joValue, out double dValue))
                            {
                                AddCustomDataMetric(customElement.Id, dValue);
                                countMatched++;
                            }
                        }
                    }

                    // Checked after each element: a null watch never stops the loop, while a
                    // stopped watch ends the pass early.
                    if (watchTimeout?.IsRunning() is false)
                    {
                        break;
                    }
                }
            }

            // The next step is visited when the watch is still running or absent, with the same
            // element list and watch, so every step shares one time budget; counts add up, so 2
            // matches here and 3 in later steps return 5.
            if (watchTimeout?.IsRunning() ?? true)
            {
                if (this is ITestResultsStepData currentTestResultsStepData)
                {
                    if (currentTestResultsStepData.NextStepData is DebugOnErrorBaseSyntheticNodeTestResultsData nextStepTestResultsData)
                    {
                        countMatched += nextStepTestResultsData.CheckCustomData(listCustomElements, watchTimeout);
                    }
                }
            }
            return countMatched;
        }

        /// <summary>
        /// Add the custom data dimension and update the Attributes explictly.
        /// </summary>
        /// <param name="id">Custom data element id</param>
        /// <param name="value">Custom data dimension value</param>
        /// <returns>True when dimension is added; False if the dimension is already exists.</returns>
        public bool AddCustomDataDimension(int id, string value)
        {
            // Creates the container on first use, so results without custom data keep it null.
            _customDataElements ??= new();
            return _customDataElements.Add(new SyntheticNodeCustomTestDataElementDimension(id, value));
        }

        /// <summary>
        /// Add the custom data metric and update the Attributes explictly.
        /// </summary>
        /// <param name="id">Custom data element id</param>
        /// <param name="value">Custom data metric value</param>
        /// <returns>True when metric is added; False if the metric is already exists.</returns>
        public bool AddCustomDataMetric(int id, double value)
        {
            // Creates the container on first use, as AddCustomDataDimension does.
            _customDataElements ??= new();
            return _customDataElements.Add(new SyntheticNodeCustomTestDataElementMetric(id, value));
        }

        public override void ValidateVersion()
        {
            // Checks the base first, then this layer's version, then each nested part that is
            // present.
            base.ValidateVersion();

            BinaryFileUtility.ValidateVersion(this, nameof(VersionDebugOnErrorBaseSN), VersionDebugOnErrorBaseSN, CurrentVersionValueDebugOnErrorBaseSN);

            _dnsTraceData?.ValidateVersion();
            _pingData?.ValidateVersion();
            _customDataElements?.ValidateVersion();
            _traceRouteData?.ValidateVersion();
        }

        protected override void GetMonitorContent(HtmlWriter writer)
        {
            MonitorFormat format = MonitorFormat.Normal;
            base.GetMonitorContent(writer);

            // The DJB2 hash takes precedence; the string hash is shown only when no DJB2 value
            // exists.
            if (_contentHashCodeDJB2.HasValue)
            {
                writer.TableKeyValueRecord("Content-Hash-Code-DJB2", _contentHashCodeDJB2.Value);
            }
            else if (string.IsNullOrEmpty(_contentHashCode) is false)
            {
                writer.TableKeyValueRecord("Content-Hash-Code", _contentHashCode);
            }

            if (_pingData is not null)
            {
                writer.TableKeyValueRecord("Ping", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _pingData));
            }

            if (_traceRouteData is not null)
            {
                writer.TableKeyValueRecord("Trace-Route", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _traceRouteData));
            }

            if (_dnsTraceData is not null)
            {
                writer.TableKeyValueRecord("Dns-Traversal", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dnsTraceData));
            }

            // The custom data row appears only when at least one element exists.
            if (0 < CountCustomDataElements)
            {
                writer.TableKeyValueRecord("Custom-Data-Elements", _customDataElements.GetMonitorContent(format));
            }
        }

        /// <summary>
        /// Alert check for DebugOnErrorBaseSNTestResultsData
        /// </summary>
        /// <param name="alertGroupItem">Alert rule</param>
        /// <param name="docSource">Document source</param>
        /// <param name="isCritical">Is critical</param>
        /// <param name="errorValue">Error value {out}</param>
        /// <returns>True if matched; False if unmatched</returns>
        /// 
        protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue)
        {
            // When HasError is true the method returns false without calling the base, and
            // isCritical and errorValue keep the values passed in.
            bool isMatched = false;

            if (HasError is false)
            {
                isMatched = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
            }
            return isMatched;
        }

        internal bool CheckCustomData(FeederCustomTestDataElementFlyweight customElement, string[] lines, StopWatch watchTimeout)
        {
            bool isFound = false;
            // Any DataType other than Metric, including Dimension and unrecognized values, falls
            // through to the dimension check.
            switch (customElement.DataType)
            {
                case AvailableCustomTestDataType.Dimension:
                default:
                    {
                        isFound = CheckCustomDataDimension(customElement, lines, watchTimeout);
                        break;
                    }
                case AvailableCustomTestDataType.Metric:
                    {
                        isFound = CheckCustomDataMetric(customElement, lines, watchTimeout);
                        break;
                    }
            }
            return isFound;
        }

        /// <summary>
        /// Scans the lines in order, trimming each; the first line IsDimensionMatch accepts adds
        /// its dimension and ends the scan. The watch is checked only after a line that did not
        /// match.
        /// </summary>
        private bool CheckCustomDataDimension(FeederCustomTestDataElementFlyweight customElement, string[] lines, StopWatch watchTimeout)
        {
            bool isFound = false;
            {
                for (int index = 0, count = (lines).SafeCount(); index < count; index++)
                {
                    string strTemp = lines[index].Trim();
                    {
                        isFound = customElement.IsDimensionMatch(strTemp, out string strValue);
                        if (isFound)
                        {
                            AddCustomDataDimension(customElement.Id, strValue);
                            break;
                        }
                    }
                    if (watchTimeout is not null && !watchTimeout.IsRunning())
                    {
                        break;
                    }
                }
            }
            return isFound;
        }

        /// <summary>
        /// Same scan as CheckCustomDataDimension but for metrics: the first line that IsMetricMatch
        /// turns into a number adds that metric and ends the scan.
        /// </summary>
        private bool CheckCustomDataMetric(FeederCustomTestDataElementFlyweight customElement, string[] lines, StopWatch watchTimeout)
        {
            bool isFound = false;
            {
                for (int index = 0, count = (lines).SafeCount(); index < count; index++)
                {
                    string strTemp = lines[index].Trim();
                    {
                        isFound = customElement.IsMetricMatch(strTemp, out double dValue);
                        if (isFound)
                        {
                            AddCustomDataMetric(customElement.Id, dValue);
                            break;
                        }
                    }
                    if (watchTimeout is not null && !watchTimeout.IsRunning())
                    {
                        break;
                    }
                }
            }
            return isFound;
        }

        #endregion PrimaryBaseTestResultsData Public Methods
    }
}
