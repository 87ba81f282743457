/*
 * Holds the extra diagnostics a synthetic-node test result can carry: ping, trace-route and
 * DNS-trace data, a content hash, and custom data elements pulled from response content. These
 * fields are serialized after the base class fields, in both binary and JSON form, and a version
 * byte decides whether the hash is stored as a string or as a nullable DJB2 number. Clear,
 * equality, randomization, version validation and monitor output each call the base class first
 * and then handle this layer's fields. CheckCustomData scans the response content, headers or
 * parsed JSON for the configured elements, stores each match through AddCustomDataDimension or
 * AddCustomDataMetric, and then repeats on the next step's result while the stopwatch still runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Extension;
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// The KnownType list lets DataContract deserialization resolve the listed concrete subclasses
    /// when a member is declared as this abstract type.
    /// </summary>
    [DataContract]
    [KnownType(typeof (SyntheticNodeBgpTestResultsData))]
    [KnownType(typeof (SyntheticNodeFtpTestResultsData))]
    [KnownType(typeof (SyntheticNodeIMapTestResultsData))]
    [KnownType(typeof (SyntheticNodeMqttTestResultsData))]
    [KnownType(typeof (SyntheticNodeNtpTestResultsData))]
    [KnownType(typeof (SyntheticNodePortTcpTestResultsData))]
    [KnownType(typeof (SyntheticNodeSmtpTestResultsData))]
    [KnownType(typeof (SyntheticNodeSshTestResultsData))]
    [KnownType(typeof (SyntheticNodeSslTestResultsData))]
    [KnownType(typeof (SyntheticNodeStreamingTestResultsData))]
    [KnownType(typeof (SyntheticNodeWebSocketTestResultsData))]
    [Serializable]
    public abstract class DebugOnErrorBaseSyntheticNodeTestResultsData : PrimaryBaseSyntheticNodeTestResultsData,
        ISyntheticNodeInsightData,
        ICustomDebugOnErrorTestResultsData,
        IEquatable<DebugOnErrorBaseSyntheticNodeTestResultsData>
    {
        #region Public Static Members

        /// <summary>
        /// Version of this layer's serialized fields; values above 1 select the numeric DJB2 hash
        /// in binary, JSON and Randomize, and 1 or lower selects the string hash.
        /// </summary>
        public const byte CurrentVersionValueDebugOnErrorBaseSN = 2;
        public const string ClassName = "DebugOnErrorBaseSyntheticNodeTestResultsData";
        /// <summary>
        /// Every randomize key is prefixed with ClassName, which keeps it distinct from base-class
        /// keys in the shared parameter dictionary.
        /// </summary>
        public const string RandomizeVersionDebugOnErrorBaseSNKey = ClassName + ".Version";
        public const string RandomizeContentHashCodeKey = ClassName + ".ContentHashCode";
        public const string RandomizeContentHashCodeDJB2Key = ClassName + ".ContentHashCodeDJB2";
        public const string RandomizeCustomDataElementsKey = ClassName + ".CustomDataElements";
        public const string RandomizeDnsTraceKey = ClassName + ".DnsTrace";
        public const string RandomizeHasContentHashCodeKey = ClassName + ".HasContentHashCode";
        public const string RandomizePingKey = ClassName + ".Ping";
        public const string RandomizeTraceRouteKey = ClassName + ".TraceRoute";

        /// <summary>
        /// These short keys share one dictionary with the base class's JSON entries, and Read looks
        /// them up by these exact strings, so renaming one stops existing JSON from loading that
        /// field.
        /// </summary>
        private const string JsonKeyVersionDebugOnErrorBaseSN = "VDOE";
        private const string JsonKeyCustomDataElements = "CDA";
        private const string JsonKeyContentHashCode = "CHC";
        private const string JsonKeyDnsTrace = "DT";
        private const string JsonKeyPing = "P";
        private const string JsonKeyTraceRoute = "TR";

        /// <summary>
        /// By default the randomized version is the current version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionDebugOnErrorBaseSN =
            new RandomizeParameter(RandomizeVersionDebugOnErrorBaseSNKey, CurrentVersionValueDebugOnErrorBaseSN.ToLong());

        /// <summary>
        /// Randomized string hashes are 32 upper-case characters, the same 32 that the
        /// ContentHashCode setter passes to SetMember.
        /// </summary>
        private static readonly RandomizeParameter RandomizeContentHashCode =
            new EnglishStringRandomizeParameter(RandomizeContentHashCodeKey, RandomizeStringCase.Upper, 32);

        private static readonly RandomizeParameter RandomizeContentHashCodeDJB2 =
            new RandomizeParameter(RandomizeContentHashCodeDJB2Key, int.MaxValue, long.MaxValue);

        private static readonly RandomizeParameter RandomizeCustomDataElements =
            new BooleanRandomizeParameter(RandomizeCustomDataElementsKey);

        private static readonly RandomizeParameter RandomizeDnsTrace = new BooleanRandomizeParameter(RandomizeDnsTraceKey, 25);
        private static readonly RandomizeParameter RandomizeHasContentHashCode = new BooleanRandomizeParameter(RandomizeHasContentHashCodeKey);
        private static readonly RandomizeParameter RandomizePing = new BooleanRandomizeParameter(RandomizePingKey, 25);
        private static readonly RandomizeParameter RandomizeTraceRoute = new BooleanRandomizeParameter(RandomizeTraceRouteKey, 25);
        #endregion

        #region Private Members

        /// <summary>
        /// New instances start at the current version; Read and Randomize overwrite it.
        /// </summary>
        private byte _versionDebugOnErrorBaseSN = CurrentVersionValueDebugOnErrorBaseSN;

        #region CustomDataElements Members

        private SyntheticNodeCustomTestDataElementContainer _customDataElements;

        #region CountCustomDataElements : READ PROPERTY

        /// <summary>
        /// Returns zero when no container exists yet, so callers need no null check.
        /// </summary>
        public int CountCustomDataElements
        {
            get { return (_customDataElements != null) ? _customDataElements.Count : 0; }
        }

        #endregion

        #region CustomDataElements : READ PROPERTY

        public SyntheticNodeCustomTestDataElementContainer CustomDataElements
        {
            get { return _customDataElements; }
            protected set { _customDataElements = value; }
        }

        #endregion

        #endregion

        #region VersionDebugOnErrorBaseSN : READ/WRITE PROPERTY

        /// <summary>
        /// The private setter runs the value through ValidateVersionForReading against the current
        /// version; Randomize assigns through it.
        /// </summary>
        public byte VersionDebugOnErrorBaseSN
        {
            get { return _versionDebugOnErrorBaseSN; }
            private set { _versionDebugOnErrorBaseSN = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueDebugOnErrorBaseSN); }
        }

        /// <summary>
        /// This setter writes the field directly without validation, so tests can force any
        /// version, including 1, which switches Write and Read to the string hash.
        /// </summary>
        public byte VersionDebugOnErrorBaseSNForUnitTest
        {
            get { return _versionDebugOnErrorBaseSN; }
            set { _versionDebugOnErrorBaseSN = value; }
        }

        #endregion

        #region Content Hash Code Members

        private string _contentHashCode;

        #region ContentHashCode : READ/WRITE PROPERTY

        [DataMember]
        public override string ContentHashCode
        {
            get { return _contentHashCode; }
            // Assignment goes through ConfigParameter.SetMember with a limit of 32 instead of
            // storing the value directly.
            set { ConfigParameter.SetMember(ref _contentHashCode, value, 32, "SyntheticNodePortTcpTestResultsData.SingleObjectHashCode", ConfigParameter.SetMemberOptions.None); }
        }

        #endregion

        #region ContentHashCodeDJB2 : READ/WRITE PROPERTY

        /// <summary>
        /// Used when the version is above 1; null means no hash and is written as a null nullable.
        /// </summary>
        private ulong? _contentHashCodeDJB2;

        [DataMember]
        public override ulong? ContentHashCodeDJB2
        {
            get { return _contentHashCodeDJB2; }
            set { _contentHashCodeDJB2 = value; }
        }

        #endregion

        #endregion

        #region CountCustomDataElementDimensions : READ PROPERTY

        public override int CountCustomDataElementDimensions
        {
            get { return (_customDataElements != null) ? _customDataElements.CountDimensions : 0; }
        }

        #endregion

        #region CountCustomDataElementMetrics : READ PROPERTY

        public override int CountCustomDataElementMetrics
        {
            get { return (_customDataElements != null) ? _customDataElements.CountMetrics : 0; }
        }

        #endregion

        #region DictionaryCapacity : READ PROPERTY

        public override int DictionaryCapacity
        {
            get { return 31; }
        }

        #endregion

        #region DnsTrace : READ/WRITE PROPERTY

        private DnsTraceData _dnsTraceData;

        [DataMember]
        public DnsTraceData DnsTrace
        {
            get { return _dnsTraceData; }
            set { _dnsTraceData = value; }
        }

        #endregion

        #region HasDebugOnError : READ PROPERTY

        /// <summary>
        /// True when any one of ping, trace-route or DNS-trace data is attached; the hash and
        /// custom data elements do not count.
        /// </summary>
        public override bool HasDebugOnError
        {
            get { return (_pingData != null) || (_traceRouteData != null) || (_dnsTraceData != null); }
        }

        #endregion

        #region InsightResponseHeaders : READ PROPERTY

        /// <summary>
        /// Returns null here; subclasses can supply raw header text, which CheckCustomData splits
        /// into lines when an element reads from headers.
        /// </summary>
        public virtual string InsightResponseHeaders
        {
            get { return null; }
        }

        #endregion

        #region Ping : READ/WRITE PROPERTY

        private PingData _pingData;

        [DataMember]
        public PingData Ping
        {
            get { return _pingData; }
            set { _pingData = value; }
        }

        #endregion

        #region TraceRoute : READ/WRITE PROPERTY

        private TraceRouteData _traceRouteData;

        [DataMember]
        public TraceRouteData TraceRoute
        {
            get { return _traceRouteData; }
            set { _traceRouteData = value; }
        }

        #endregion

        #endregion

        #region Protected Constructors + Methods

        protected DebugOnErrorBaseSyntheticNodeTestResultsData()
        {
        }

        protected DebugOnErrorBaseSyntheticNodeTestResultsData(bool applySyntheticNodeMachineName) : base(applySyntheticNodeMachineName)
        {
        }

        protected DebugOnErrorBaseSyntheticNodeTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom) : this(copyFrom, false)
        {
        }

        /// <summary>
        /// Each attached diagnostic is rebuilt through its own copy constructor, so the copy shares
        /// none of those objects with the source; skipInsight leaves custom data elements null. The
        /// base constructor always gets true as its third argument, whatever skipInsight is.
        /// </summary>
        protected DebugOnErrorBaseSyntheticNodeTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom,
            bool skipTriggeredAlertGroupItems, bool skipInsight = false) : base(copyFrom, skipTriggeredAlertGroupItems, true)
        {
            _versionDebugOnErrorBaseSN = copyFrom._versionDebugOnErrorBaseSN;
            _contentHashCode = copyFrom._contentHashCode;
            _contentHashCodeDJB2 = copyFrom._contentHashCodeDJB2;

            if (copyFrom._pingData != null) _pingData = new PingData(copyFrom._pingData);
            if (copyFrom._traceRouteData != null) _traceRouteData = new TraceRouteData(copyFrom._traceRouteData);
            if (copyFrom._dnsTraceData != null) _dnsTraceData = new DnsTraceData(copyFrom._dnsTraceData);

            if (!skipInsight && (copyFrom._customDataElements != null)) _customDataElements = new SyntheticNodeCustomTestDataElementContainer(copyFrom._customDataElements);
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Chains to the base class's parameters first, passing a fixed 17, and then applies this
        /// layer's version key to the result.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            parameters = PrimaryBaseSyntheticNodeTestResultsData.GetVersionParameters(17, parameters);
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValueDebugOnErrorBaseSN, RandomizeVersionDebugOnErrorBaseSNKey);
        }

        #endregion

        #region Binary Reader/Writer Methods

        /// <summary>
        /// The binary layout after the base fields is: version byte, then either the nullable DJB2
        /// hash (version above 1) or the var-string hash, then ping, trace route, DNS trace and
        /// custom data in that order. Read consumes exactly this order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // ValidateVersionForWriting takes the field by ref, so the branch below tests the
            // value left after validation.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionDebugOnErrorBaseSN, CurrentVersionValueDebugOnErrorBaseSN));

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

        /// <summary>
        /// The version byte is stored without validation and chooses the hash layout. For example,
        /// a stream written at version 1 reads the var-string hash and leaves the DJB2 field
        /// untouched.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            _versionDebugOnErrorBaseSN = reader.ReadByte();

            if (_versionDebugOnErrorBaseSN > 1)
            {
                BinaryFileUtility.ReadNullable(reader, out _contentHashCodeDJB2);
            }
            else
            {
                BinaryFileUtility.ReadVarString1(reader, ref _contentHashCode);
            }

            BinaryFileUtility.ReadObject(reader, ref _pingData);
            BinaryFileUtility.ReadObject(reader, ref _traceRouteData);
            BinaryFileUtility.ReadObject(reader, ref _dnsTraceData);
            BinaryFileUtility.ReadObject(reader, ref _customDataElements);
        }

        #endregion

        #region Json Reader/Writer Methods

        /// <summary>
        /// In JSON, the DJB2 hash is written as a decimal string under the same CHC key that the
        /// string hash uses, so how CHC is read depends on the VDOE value.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);

            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);

            builder.AddEntry(JsonKeyVersionDebugOnErrorBaseSN, _versionDebugOnErrorBaseSN, (byte) 1);
            if (_versionDebugOnErrorBaseSN > 1)
            {
                builder.AddEntry(JsonKeyContentHashCode, (_contentHashCodeDJB2.HasValue ? _contentHashCodeDJB2.Value.ToString() : null));
            }
            else
            {
                builder.AddEntry(JsonKeyContentHashCode, _contentHashCode);
            }

            builder.AddEntry(JsonKeyPing, _pingData)
                .AddEntry(JsonKeyTraceRoute, _traceRouteData)
                .AddEntry(JsonKeyDnsTrace, _dnsTraceData)
                .AddEntry(JsonKeyCustomDataElements, _customDataElements);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);

            JsonDeserializer deserializer = new JsonDeserializer(reader);

            // A document without VDOE yields 0, which takes the string-hash branch.
            _versionDebugOnErrorBaseSN = deserializer.GetByte(JsonKeyVersionDebugOnErrorBaseSN, (byte) 0);
            if (_versionDebugOnErrorBaseSN > 1)
            {
                string val = deserializer.GetString(JsonKeyContentHashCode, null);
                // For example, "12345" becomes 12345; an empty or unparseable value leaves the
                // field with whatever it held before.
                if (!string.IsNullOrEmpty(val) && ulong.TryParse(val, out ulong tempVal)) _contentHashCodeDJB2 = tempVal;
            }
            else
            {
                _contentHashCode = deserializer.GetString(JsonKeyContentHashCode, null);
            }

            _pingData = deserializer.Get(JsonKeyPing, (PingData) null);

            _traceRouteData = deserializer.Get(JsonKeyTraceRoute, (TraceRouteData) null);

            _dnsTraceData = deserializer.Get(JsonKeyDnsTrace, (DnsTraceData) null);

            _customDataElements = deserializer.Get(JsonKeyCustomDataElements, (SyntheticNodeCustomTestDataElementContainer) null);
        }
        #endregion

        #region Clear Method

        /// <summary>
        /// Resets the hash and all attachments; the version byte keeps its current value.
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

        #endregion

        #region Equality Evaluation Methods

        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            // Bridges the base-typed overload; a non-null argument of any other type is never
            // equal.
            return ((other is DebugOnErrorBaseSyntheticNodeTestResultsData equalsResultsData) ? Equals(equalsResultsData) : false);
        }

        public bool Equals(DebugOnErrorBaseSyntheticNodeTestResultsData other)
        {
            // Both hash fields are compared whatever the version. GetValueOrDefault makes a null
            // DJB2 equal to 0.
            return (base.Equals(other) && _versionDebugOnErrorBaseSN.Equals(other._versionDebugOnErrorBaseSN) &&
                string.Equals(_contentHashCode, other._contentHashCode) &&
                (_contentHashCodeDJB2.GetValueOrDefault().Equals(other._contentHashCodeDJB2.GetValueOrDefault())) &&
                ObjectUtility.Equals(_pingData, other._pingData) && ObjectUtility.Equals(_traceRouteData, other._traceRouteData) &&
                ObjectUtility.Equals(_dnsTraceData, other._dnsTraceData) && ObjectUtility.Equals(_customDataElements, other._customDataElements));
        }

        #endregion

        #region Randomize Methods

        /// <summary>
        /// Randomizes the base class first, then the version, which goes through the validating
        /// setter, then one hash form chosen by that version, and finally each attachment by its
        /// own random boolean.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            VersionDebugOnErrorBaseSN = RandomizeUtility.RandomByte(parameters, RandomizeVersionDebugOnErrorBaseSN);

            // Both hashes are cleared first so at most one of them is set afterwards; if the
            // boolean is false, neither is set.
            _contentHashCode = null;
            _contentHashCodeDJB2 = null;
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasContentHashCode))
            {
                if (_versionDebugOnErrorBaseSN > 1)
                    _contentHashCodeDJB2 = RandomizeUtility.RandomULong(parameters, RandomizeContentHashCodeDJB2);
                else
                    ContentHashCode = RandomizeUtility.RandomString(parameters, RandomizeContentHashCode);
            }

            // TryGetValue uses a caller-supplied parameter with this key if there is one,
            // otherwise the static default built with 25.
            if (RandomizeUtility.RandomBoolean(RandomizeUtility.TryGetValue(RandomizeDnsTraceKey, parameters, RandomizeDnsTrace)))
            {
                _dnsTraceData = new DnsTraceData();
                _dnsTraceData.Randomize(parameters);
            }
            else
            {
                _dnsTraceData = null;
            }

            if (RandomizeUtility.RandomBoolean(RandomizeUtility.TryGetValue(RandomizeTraceRouteKey, parameters, RandomizeTraceRoute)))
            {
                _traceRouteData = new TraceRouteData();
                _traceRouteData.Randomize(parameters);
            }
            else
            {
                _traceRouteData = null;
            }

            if (RandomizeUtility.RandomBoolean(RandomizeUtility.TryGetValue(RandomizePingKey, parameters, RandomizePing)))
            {
                _pingData = new PingData();
                _pingData.Randomize(parameters);
            }
            else
            {
                _pingData = null;
            }

            if (RandomizeUtility.RandomBoolean(RandomizeUtility.TryGetValue(RandomizeCustomDataElementsKey, parameters, RandomizeCustomDataElements)))
            {
                _customDataElements = new SyntheticNodeCustomTestDataElementContainer();
                _customDataElements.Randomize(parameters);
            }
            else
            {
                _customDataElements = null;
            }
        }
        #endregion

        #region Core Public Methods

        /// <summary>
        /// Makes two passes over the elements. The first only notes which sources the non-JSON-path
        /// elements need and parses the content as JSON once. The second extracts values. It
        /// returns the number found here plus the number found in later steps.
        /// </summary>
        public override int CheckCustomData(IList<FeederCustomTestDataElementFlyweight> listCustomElements, StopWatch watchTimeout)
        {
            // A null or empty list returns 0 at once, before the recursion into later steps.
            int countListCustomElements = (listCustomElements != null) ? listCustomElements.Count : 0;
            if (countListCustomElements == 0) return 0;

            int countCustomDataFound = 0;
            bool usesHeaders = false, usesContent = false;

            FeederCustomTestDataElementFlyweight customElement;
            double value;

            JsonObject contentJsonObject = null;
            JsonPath jsonPath;
            // Non-string content gives null, so anyJsonPath is false and JSON is never parsed.
            string content = ContentData as string;
            bool anyJsonPath = !string.IsNullOrEmpty(content);
            for (int indexHeader = 0; indexHeader < countListCustomElements; indexHeader++)
            {
                customElement = listCustomElements[indexHeader];
                // Only elements aimed at test data are handled in the first pass. The second pass
                // below applies the same filter.
                if (customElement.InsightModuleDataType != AvailableInsightModuleDataType.Test) continue;

                if (!customElement.IsFormatJsonPath)
                {
                    if (customElement.SourceType == AvailableCustomTestDataSourceType.Content)
                        usesContent = true;
                    else if (customElement.SourceType == AvailableCustomTestDataSourceType.Headers)
                        usesHeaders = true;
                    continue;
                }
                // The content is parsed lazily, on the first JSON-path element, and only once per
                // call.
                if (anyJsonPath && (contentJsonObject == null))
                {
                    contentJsonObject = new JsonObject();

                    Exception exception;
                    // ParseSafe returns -1 on failure; the object is then emptied and the first
                    // 1000 characters are logged. contentJsonObject stays non-null, so the second
                    // pass still runs against the emptied object.
                    if (contentJsonObject.ParseSafe(content, out exception) == -1)
                    {
                        contentJsonObject.Clear(); /// to avoid reference

                        LoggerSingleton.Log?.From()
                            .Info(exception, "Unable to parse the http response content as json (1st-1K): " + content.Substring(0, Math.Min(1000, content.Length)));
                    }
                }
            }
            // Content and header lines are split only when some non-JSON-path element needs that
            // source.
            string[] lines = usesContent ? content.GetTrimmedStringPartsWithLength('\n') : null;
            string[] lineHeaders = usesHeaders ? InsightResponseHeaders.GetTrimmedStringPartsWithLength('\n') : null;
            // The second pass is skipped when no lines were split and no JSON object exists.
            if ((lines != null) || (lineHeaders != null) || (contentJsonObject != null))
            {
                for (int indexHeader = 0; indexHeader < countListCustomElements; indexHeader++)
                {
                    customElement = listCustomElements[indexHeader];
                    if (customElement.InsightModuleDataType != AvailableInsightModuleDataType.Test) continue;
                    if (!customElement.IsFormatJsonPath)
                    {
                        // Elements whose source is Content search the content lines; any other
                        // source type searches the header lines.
                        if (CheckCustomData(customElement, (customElement.SourceType == AvailableCustomTestDataSourceType.Content) ? lines : lineHeaders, watchTimeout))
                        {
                            countCustomDataFound++;
                        }
                    }
                    else
                    {
                        // Dimensions store the JSON text at the path, with arrays and dictionaries
                        // written using the ToString(true) form. Metrics count only when
                        // IsMetricMatch yields a number.
                        jsonPath = new JsonPath(customElement.DataFormat);
                        JsonObject jsonObject = jsonPath.ReadSingle(contentJsonObject);
                        if (jsonObject == null) continue;
                        if (customElement.DataType == AvailableCustomTestDataType.Dimension)
                        {
                            AddCustomDataDimension(customElement.Id, jsonObject.ToString(jsonObject.IsArray || jsonObject.IsDictionary));
                            countCustomDataFound++;
                        }
                        else if (customElement.IsMetricMatch(jsonObject, out value))
                        {
                            AddCustomDataMetric(customElement.Id, value);
                            countCustomDataFound++;
                        }
                    }
                    // A null stopwatch means no time limit; a stopped stopwatch ends the pass
                    // after the current element.
                    if (watchTimeout?.IsRunning() ?? true) continue;

                    break;
                }
            }
            // The next step is only checked while time remains, and its matches are added to this
            // step's. For example, 2 matches here and 1 in the next step return 3.
            if (watchTimeout?.IsRunning() ?? true)
            {
                ITestResultsStepData stepData = this as ITestResultsStepData;
                if (stepData != null)
                {
                    DebugOnErrorBaseSyntheticNodeTestResultsData nextDebugData = stepData.NextStepData as DebugOnErrorBaseSyntheticNodeTestResultsData;
                    if (nextDebugData != null)
                        countCustomDataFound += nextDebugData.CheckCustomData(listCustomElements, watchTimeout);
                }
            }
            return countCustomDataFound;
        }

        /// <summary>
        /// Creates the container on first use and returns what the container's Add returns.
        /// </summary>
        public bool AddCustomDataDimension(int id, string value)
        {
            if (_customDataElements == null) _customDataElements = new SyntheticNodeCustomTestDataElementContainer();
            return _customDataElements.Add(new SyntheticNodeCustomTestDataElementDimension(id, value));
        }

        public bool AddCustomDataMetric(int id, double value)
        {
            if (_customDataElements == null) _customDataElements = new SyntheticNodeCustomTestDataElementContainer();
            return _customDataElements.Add(new SyntheticNodeCustomTestDataElementMetric(id, value));
        }

        #endregion

        #region ValidateVersion Method

        /// <summary>
        /// Checks this layer's version, then validates each attached object that is not null.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();

            BinaryFileUtility.ValidateVersion(this, "VersionDebugOnErrorBaseSN", VersionDebugOnErrorBaseSN, CurrentVersionValueDebugOnErrorBaseSN);

            _dnsTraceData?.ValidateVersion();
            _pingData?.ValidateVersion();
            _customDataElements?.ValidateVersion();
            _traceRouteData?.ValidateVersion();
        }
        #endregion

        #region GetMonitorContent Method

        /// <summary>
        /// Shows the DJB2 hash when present; the string hash is shown only when there is no DJB2
        /// value.
        /// </summary>
        protected override void GetMonitorContent(HtmlWriter writer)
        {
            const MonitorFormat format = MonitorFormat.None;

            base.GetMonitorContent(writer);

            if (_contentHashCodeDJB2.HasValue) writer.TableKeyValueRecord("Content-Hash-Code-DJB2", _contentHashCodeDJB2.Value);
            else if (!string.IsNullOrEmpty(_contentHashCode)) writer.TableKeyValueRecord("Content-Hash-Code", _contentHashCode);

            if (_pingData != null)
            {
                writer.TableKeyValueRecord("Ping", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _pingData));
            }

            if (_traceRouteData != null)
            {
                writer.TableKeyValueRecord("Trace-Route", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _traceRouteData));
            }

            if (_dnsTraceData != null)
            {
                writer.TableKeyValueRecord("Dns-Traversal", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dnsTraceData));
            }

            // Going through CountCustomDataElements skips a null container.
            if (0 < CountCustomDataElements)
            {
                writer.TableKeyValueRecord("Custom-Data-Elements", _customDataElements.GetMonitorContent(format));
            }
        }

        /// <summary>
        /// A result with an error never matches content alerts; the base check runs only when
        /// HasError is false.
        /// </summary>
        protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue)
        {
            bool result = false;
            if (!HasError) result = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Metric elements use the metric check; Dimension and any other data type use the
        /// dimension check.
        /// </summary>
        internal bool CheckCustomData(FeederCustomTestDataElementFlyweight customElement, string[] lines, StopWatch watchTimeout)
        {
            bool match = false;

            switch (customElement.DataType)
            {
                case AvailableCustomTestDataType.Metric:
                    match = CheckCustomDataMetric(customElement, lines, watchTimeout);
                    break;
                case AvailableCustomTestDataType.Dimension:
                default:
                    match = CheckCustomDataDimension(customElement, lines, watchTimeout);
                    break;
            }

            return match;
        }

        /// <summary>
        /// Each line is trimmed before matching, and the first matching line wins and ends the
        /// scan. The stopwatch is checked after each non-matching line. Returns false when no line
        /// matches.
        /// </summary>
        private bool CheckCustomDataDimension(FeederCustomTestDataElementFlyweight customElement, string[] lines, StopWatch watchTimeout)
        {
            bool match = false;

            int countParts = lines.SafeCount();
            string part;
            for (int indexLine = 0; indexLine < countParts; indexLine++)
            {
                part = lines[indexLine].Trim();
                match = customElement.IsDimensionMatch(part, out string value);
                if (match)
                {
                    AddCustomDataDimension(customElement.Id, value);
                    break;
                }
                if ((watchTimeout != null) && !watchTimeout.IsRunning()) break;
            }

            return match;
        }

        /// <summary>
        /// Same scan as CheckCustomDataDimension, but it parses a double and stores it as a metric.
        /// </summary>
        private bool CheckCustomDataMetric(FeederCustomTestDataElementFlyweight customElement, string[] lines, StopWatch watchTimeout)
        {
            bool match = false;

            int countParts = lines.SafeCount();
            string part;
            for (int indexLine = 0; indexLine < countParts; indexLine++)
            {
                part = lines[indexLine].Trim();
                match = customElement.IsMetricMatch(part, out double value);
                if (match)
                {
                    AddCustomDataMetric(customElement.Id, value);
                    break;
                }
                if ((watchTimeout != null) && !watchTimeout.IsRunning()) break;
            }

            return match;
        }
        #endregion
    }
}
