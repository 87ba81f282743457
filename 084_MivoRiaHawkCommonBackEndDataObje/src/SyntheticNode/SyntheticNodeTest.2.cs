/*
 * Declares part of a synthetic node test's serializable settings, keyed by CPMember ordinals,
 * along with read-only views derived from other state. Several setters reshape their input as it
 * is assigned: they clamp a value to a range, replace it with a default, or map it to a sentinel.
 * String and byte-array members are routed through ConfigParameter.SetMember with a length limit
 * and a randomize key. The response-content flags combine capture flags, custom test data elements
 * and alert group items to decide whether response bodies must be kept. Monitor-type properties
 * pick a ping or traceroute variant from protocol flags, and JsonSize is chosen from Version.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest
        : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>, IInstantTestDefinition,
          IJsonReaderWriter, IJsonReader, IJsonWriter, IJsonRequestReader, IJsonReaderWriterByteDictionary, IJsonReaderByteDictionary, IJsonWriterByteDictionary, IKey, IRandomize
    {
        [CPMember(36, IsNullable = true)]
        [DataMember]
        public List<FeederAssociatedRequestHeaderFlyweight> ListApiRealTimeSummaryRequestHeaders
        {
            get { return _listApiRealTimeSummaryRequestHeaders; }
            set { _listApiRealTimeSummaryRequestHeaders = value; }
        }

        [CPMember(38, IsNullable = true)]
        [DataMember]
        public List<FeederCustomTestDataElementFlyweight> ListCustomTestDataElements
        {
            get { return _listCustomTestDataElements; }
            set { _listCustomTestDataElements = value; }
        }

        /// <summary>
        /// read only - do not use for setting lists
        /// </summary>
        public List<FeederCustomTestDataElementFlyweight> ListCustomTestDataElementsInsightModule
        {
            // Returns only the custom test data elements whose InsightModuleDataType is set. It
            // returns null, not an empty list, when the backing list is null or nothing matches.
            // Each call builds a new list, so adding to or removing from the result leaves the
            // test's own elements unchanged.
            get
            {
                List<FeederCustomTestDataElementFlyweight> list = null;
                if (_listCustomTestDataElements != null)
                {
                    foreach (FeederCustomTestDataElementFlyweight flyweight in _listCustomTestDataElements)
                    {
                        if (flyweight.InsightModuleDataType != AvailableCustomTestDataType.NotSpecified)
                        {
                            // The list is created lazily on the first match, which is what keeps
                            // the result null when no element qualifies.
                            _ = list ??= new List<FeederCustomTestDataElementFlyweight>();
                            list.Add(flyweight);
                        }
                    }
                }
                return list;
            }
        }

        [DataMember]
        public List<InsightPair> ListDivisionInsightIndicators
        {
            // Builds the cached list from the indicator dictionary the first time it is read with
            // a positive count. After that, the cached list is returned as it is. While the count
            // is zero the cache stays null, so each later read tries again and the getter returns
            // null.
            get
            {
                if (_listDivisionInsightIndicators == null)
                {
                    int length = CountDivisionInsightIndicators;
                    if (0 < length)
                    {
                        // The capacity is the count, so filling the list from the dictionary needs
                        // no regrowth. Each key and value pair becomes one InsightPair.
                        _listDivisionInsightIndicators = new List<InsightPair>(length);
                        foreach (KeyValuePair<string, int> keyValuePair in _dictionaryDivisionInsightIndicators)
                        {
                            _listDivisionInsightIndicators.Add(new InsightPair(keyValuePair.Key, keyValuePair.Value));
                        }
                    }
                }
                return _listDivisionInsightIndicators;
            }
            // Assigned values are discarded; the list can only come from the dictionary through
            // the getter.
            set { }
        }

        [DataMember]
        public List<InsightPair> ListDivisionInsightTracepoints
        {
            // Works like ListDivisionInsightIndicators, but over the tracepoint dictionary: it
            // fills a lazy cache on the first read with a positive count and returns null while
            // that count is zero.
            get
            {
                if (_listDivisionInsightTracepoints == null)
                {
                    int length = CountDivisionInsightTracepoints;
                    if (0 < length)
                    {
                        _listDivisionInsightTracepoints = new List<InsightPair>(length);
                        foreach (KeyValuePair<string, int> keyValuePair in _dictionaryDivisionInsightTracepoints)
                        {
                            _listDivisionInsightTracepoints.Add(new InsightPair(keyValuePair.Key, keyValuePair.Value));
                        } 
                    }
                }
                return _listDivisionInsightTracepoints;
            }
            set { }
        }

        [DataMember]
        public List<FeederFileReference> ListFileReferences
        {
            // Each read builds a new list from the file reference dictionary's values, without
            // caching. A null or empty dictionary yields null. Because the values are the same
            // objects held in the dictionary, changing a returned element affects the test.
            get
            {
                List<FeederFileReference> list = null;
                int length = _dictionaryFileReferences != null ? _dictionaryFileReferences.Count : 0;
                if (0 < length)
                {
                    list = new List<FeederFileReference>(length);
                    foreach (KeyValuePair<string, FeederFileReference> keyValuePair in _dictionaryFileReferences)
                    {
                        list.Add(keyValuePair.Value);
                    }
                }
                return list;
            }
            // Assigned values are ignored; the dictionary is the only source of file references.
            set { }
        }

        [CPMember(80, IsNullable = true)]
        [IgnoreDataMember]
        public List<NodeToNodeInfo> ListNodeToNodeInfo
        {
            get { return _listNodeToNodeInfo; }
            set { _listNodeToNodeInfo = value; }
        }

        [CPMember(39)]
        [DataMember]
        public List<FeederAssociatedRequestHeaderFlyweight> ListRequestHeaders
        {
            get { return _listRequestHeaders; }
            set { _listRequestHeaders = value; }
        }

        public List<FeederAssociatedRequestHeaderFlyweight> ListRequestHeadersOriginal { get; set; }

        [CPMember(40)]
        [DataMember]
        public int MaxDownloadBytes
        {
            // A stored value of zero or less reads back as
            // FeederClientJob.DefaultTestSizePriceThresholdBytes, so an unset field still reports
            // the default.
            get
            {
                return (0 < _maxDownloadBytes) ? _maxDownloadBytes : FeederClientJob.DefaultTestSizePriceThresholdBytes;
            }
            set
            {
                // Only 1,000,000 to 30,000,000 inclusive is kept. For example, 5,000,000 is stored
                // as given, while 500,000 or 40,000,000 is replaced by the default threshold.
                _maxDownloadBytes = (1000000 <= value && value <= 30000000)
                    ? value
                    : FeederClientJob.DefaultTestSizePriceThresholdBytes;
            }
        }

        [CPMember(41, Min = 0, Max = 300)]
        [DataMember]
        public short MaxStepRuntimeSecOverride
        {
            get
            {
                return _maxStepRuntimeSecOverride;
            }
            set
            {
                // The value passes through FeederTest.MaxStepRuntimeSecOverrideLimits.Validate
                // before it is stored, so the field holds whatever that validator returns rather
                // than the raw input.
                _maxStepRuntimeSecOverride = FeederTest.MaxStepRuntimeSecOverrideLimits.Validate(value);
            }
        }

        [CPMember(42, IsNullable = true)]
        [DataMember]
        public MiniHarLog MiniHarLogObject
        {
            get
            {
                return _miniHarLog;
            }
            set
            {
                // Stores a new MiniHarLog constructed from the assigned value instead of the
                // caller's instance; null clears the field.
                _miniHarLog = (value != null) ? new MiniHarLog(value) : null;
            }
        }

        [DataMember]
        public byte MonitorTypeId
        {
            get
            {
                // Derived from _monitorTypeBitFlags, so reading it reflects whatever the bit flags
                // currently hold.
                return (byte)SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(_monitorTypeBitFlags, false);
            }
            set
            {
                // Applies only while the bit flags are zero, so bit flags assigned earlier take
                // precedence. If MonitorTypeId is assigned before MonitorTypeBitFlags, a later
                // MonitorTypeBitFlags assignment still overwrites it.
                if (_monitorTypeBitFlags == 0)
                    _monitorTypeBitFlags = SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(value);
            }
        }

        [CPMember(28)]
        public byte GroupNumber
        {
            get { return _groupNumber; }
            set { _groupNumber = value; }
        }


        public AvailableMonitorType PingMonitorType
        {
            get
            {
                // TCP wins over UDP: with both DoPingTcp and DoPingUdp set, the result is
                // TCPPingMonitor. With neither set, it is the plain PingMonitor.
                return DoPingTcp ? AvailableMonitorType.TCPPingMonitor : DoPingUdp ? AvailableMonitorType.UDPPingMonitor : AvailableMonitorType.PingMonitor;
            }
        }

        [CPMember(43, TypeOverride = typeof(AvailableMonitorTypeFlags))]
        [DataMember]
        public long MonitorTypeBitFlags
        {
            get
            {
                return _monitorTypeBitFlags;
            }
            set
            {
                // Unconditional, unlike the MonitorTypeId setter, so it always replaces whatever
                // monitor type is currently held.
                _monitorTypeBitFlags = value;
            }
        }

        public AvailableMonitorType MonitorTypePingAlways
        {
            get
            {
                // Uses the same precedence as PingMonitorType: TCP, then UDP, otherwise the plain
                // ping monitor.
                return DoPingTcp ? AvailableMonitorType.TCPPingMonitor : DoPingUdp ? AvailableMonitorType.UDPPingMonitor : AvailableMonitorType.PingMonitor;
            }
        }

        public AvailableMonitorType MonitorTypeTraceRouteAlways
        {
            get
            {
                // The first set flag wins, in the order TCP, UDP, SACK, QUIC. For example, with
                // both DoTraceRouteUdp and DoTraceRouteQuic set, the result is
                // UDPTracerouteMonitor. With none set, it is the plain TracerouteMonitor.
                return DoTraceRouteTcp ? AvailableMonitorType.TCPTracerouteMonitor
                     : DoTraceRouteUdp ? AvailableMonitorType.UDPTracerouteMonitor
                     : DoTraceRouteSack ? AvailableMonitorType.SACKTracerouteMonitor
                     : DoTraceRouteQuic ? AvailableMonitorType.QUICTracerouteMonitor
                     : AvailableMonitorType.TracerouteMonitor;
            }
        }

        [CPMember(66, Max = 255)]
        [DataMember]
        public string MonitorVersion
        {
            get { return _monitorVersion; }
            set {
                ConfigParameter.SetMember(ref _monitorVersion, value, 255, RandomizeMonitorVersionKey);
            }
        }

        [CPMember(68, DefaultValue = null)]
        [DataMember]
        public int? MonitorVersionId
        {
            get { return _monitorVersionId; }
            set { _monitorVersionId = value; }
        }

        [CPMember(67)]
        [DataMember]
        public AvailableApplicationVersionType? MonitorVersionType
        {
            get { return _monitorVersionType; }
            set { _monitorVersionType = value; }
        }


        [CPMember(71, IsNullable = true)]
        [DataMember]
        public AvailableApiTransactionScriptType? ApiTransactionScriptType
        {
            get { return _apiTransactionScriptType; }
            set { _apiTransactionScriptType = value; }
        }

        [DataMember]
        public bool NeedsResponseContentForAnalysisError
        {
            get
            {
                // True when either error-capture flag is set; assigned values are ignored.
                return DoCaptureResponseContentOnError || DoCaptureResponseContentOnErrorPage;
            }
            set { }
        }

        public bool NeedsResponseContentForAnalysisNonError
        {
            get
            {
                // Combines the root and non-root checks, so any single reason to keep response
                // content makes this true.
                return NeedsResponseContentForAnalysisRoot || NeedsResponseContentForAnalysisNonRoot;
            }
        }


        public bool NeedsResponseContentForAnalysisNonRoot
        {
            get
            {
                // The non-root check covers explicit content capture, PageSpeed, and web-page
                // custom data that checks child resources.
                bool needsResponseContent =
                       DoCaptureResponseContent || DoRunPageSpeed
                    || NeedsResponseContentForNonRootInsight;
                return needsResponseContent;
            }
        }

        [DataMember]
        public bool NeedsResponseContentForAnalysisNonRootChrome
        {
            get
            {
                // Matches NeedsResponseContentForAnalysisNonRoot without the custom data insight
                // check.
                bool needsResponseContent =
                       DoCaptureResponseContent || DoRunPageSpeed;
                return needsResponseContent;
            }
            set { }
        }

        public bool NeedsResponseContentForNonRootInsight
        {
            get
            {
                bool hasCustomData = false;
                // Indexes _listCustomTestDataElements up to CountCustomTestDataElements, so the
                // loop relies on that count matching the list's size.
                int length = CountCustomTestDataElements;
                if (0 < length) {
                    FeederCustomTestDataElementFlyweight flyweight;
                    for (int i = 0; i < length; i += 1) {
                        flyweight = _listCustomTestDataElements[i];
                        // A web-page element counts here only when AreChildrenChecked is set. The
                        // root check below accepts any web-page element.
                        if (flyweight.SourceType == AvailableCustomTestDataSourceType.WebPage && flyweight.AreChildrenChecked) {
                            hasCustomData = true;
                            break;
                        }
                    }
                }
                return hasCustomData;
            }
        }
        public bool NeedsResponseContentForAnalysisRoot
        {
            get
            {
                // True when a content CRC alert or any web-page custom data element needs the root
                // response body.
                return NeedsResponseContentForRootContentMatchAlerts || NeedsResponseContentForRootInsight;
            }
            set { }
        }

        [DataMember]
        public bool NeedsResponseContentForAnalysisRootChrome
        {
            get
            {
                // Covers only the content-match alerts and leaves out the root insight check used
                // by NeedsResponseContentForAnalysisRoot.
                return (NeedsResponseContentForRootContentMatchAlerts);
            }
            set { }
        }

        public bool NeedsResponseContentForRootInsight
        {
            get
            {
                bool hasCustomData = false;
                int length = CountCustomTestDataElements;
                FeederCustomTestDataElementFlyweight flyweight;
                // Stops at the first element whose SourceType is WebPage; with no elements it
                // returns false.
                for (int i = 0; i < length; i += 1) {
                    flyweight = _listCustomTestDataElements[i];
                    if (flyweight.SourceType == AvailableCustomTestDataSourceType.WebPage) {
                        hasCustomData = true;
                        break;
                    }
                }
                return hasCustomData;
            }
        }

        public bool NeedsResponseContentForRootContentMatchAlerts
        {
            get
            {
                bool has = false;
                int length = CountAlertGroupItems;
                if (0 < length) {
                    for (int i = 0; i < length; i += 1) {
                        // Any alert group item of type ContentCrc32 means the root response body
                        // must be kept so its content can be compared.
                        if (_listAlertGroupItems[i].AlertTypeId == (byte)AvailableAlertType.ContentCrc32) {
                            has = true;
                            break;
                        }
                    }
                }
                return has;
            }
        }

        [CPMember(44, Min = 0)]
        [DataMember]
        public short PingAttempts
        {
            get
            {
                return _pingAttempts;
            }
            set
            {
                _pingAttempts = value;
            }
        }

        [CPMember(45, Min = 0)]
        [DataMember]
        public short PingBufferSize
        {
            get
            {
                return _pingBufferSize;
            }
            set
            {
                _pingBufferSize = value;
            }
        }

        [CPMember(46, Max = 255, IsNullable = true)]
        [DataMember]
        public string PingOverride
        {
            get { return _pingOverride; }
            set {
                ConfigParameter.SetMember(ref _pingOverride, value, 255, RandomizePingOverrideKey, ConfigParameter.SetMemberOptions.ToLower_SetEmptyStringToNull);
            }
        }

        [CPMember(70, IsNullable = true)]
        [DataMember]
        public byte[] PublicKeyThumbprint
        {
            get { return _publicKeyThumbprint; }
            set
            {
                ConfigParameter.SetMember(ref _publicKeyThumbprint, value, 255, RandomizePublicKeyThumbprintKey);
            }
        }

        [CPMember(47, Max = 2048, IsNullable = true)]
        [DataMember]
        public string PublishMessage
        {
            get { return _publishMessage; }
            set {
                ConfigParameter.SetMember(ref _publishMessage, value, 2048, RandomizePublishMessageKey);
            }
        }

        [CPMember(48, Max = 2048, IsNullable = true)]
        [DataMember]
        public string PublishTopic
        {
            get { return _publishTopic; }
            set {
                ConfigParameter.SetMember(ref _publishTopic, value, 255, RandomizePublishTopicKey);
            }
        }

        [CPMember(49)]
        [IgnoreDataMember]
        public DateTime ReportWindowTime
        {
            get { return _reportWindowTime; }
            set { _reportWindowTime = value; }
        }

        [CPMember(50, Max = 65535, IsNullable = true)]
        [DataMember]
        public string RequestPostData
        {
            get { return _requestPostData; }
            set {
                ConfigParameter.SetMember(ref _requestPostData, value, 65535, RandomizeRequestPostDataKey, ConfigParameter.SetMemberOptions.OnlyIfNotEmpty);
            }
        }

        [CPMember(51)]
        [IgnoreDataMember]
        public AvailableTextFormatType RequestPostDataFormatType
        {
            get { return _requestPostDataFormatType; }
            set { _requestPostDataFormatType = value; }
        }

        [DataMember]
        public byte RequestPostDataFormatTypeValue
        {
            // Exposes the same field as RequestPostDataFormatType as a byte. That property is
            // excluded from data contract serialization, so the format travels through this one.
            get { return (byte)_requestPostDataFormatType; }
            // Casts the byte straight to the enum; the value is not checked against the defined
            // members.
            set { _requestPostDataFormatType = (AvailableTextFormatType)value; }
        }

        public string RequestPostDataUrlEncoded
        {
            get {
                // Encodes the post data only for a single-URL test; any other test gets null.
                return IsSingleUrlTest ? UrlUtility.UrlEncodeData(_requestPostData) : null;
            }
        }

        [IgnoreDataMember]
        public Results ResultsForVerifyOnError
        {
            get { return _resultsForVerifyOnError; }
            set { _resultsForVerifyOnError = value; }
        }

        [CPMember(52)]
        [IgnoreDataMember]
        public int RunMinutesFrequency
        {
            get { return _runMinutesFrequency; }
            set { _runMinutesFrequency = value; }
        }

        [CPMember(53, Max = 1024, IsNullable = true)]
        [DataMember]
        public string SelfZonePattern
        {
            get { return _selfZonePattern; }
            set {
                ConfigParameter.SetMember(ref _selfZonePattern, value, 1024, RandomizeSelfZonePatternKey);
            }
        }

        [CPMember(54, TypeOverride = typeof(RegularExpressionUtility.RegexFlags))]
        [DataMember]
        public int SelfZoneRegexFlag
        {
            get { return _selfZoneRegexFlags; }
            set { _selfZoneRegexFlags = value; }
        }


        [CPMember(55, Max = 255, IsNullable = true)]
        [DataMember]
        public string SubscribeTopic
        {
            get { return _subscribeTopic; }
            set {
                ConfigParameter.SetMember(ref _subscribeTopic, value, 255, RandomizeSubscribeTopicKey);
            }
        }


        [CPMember(56, IsRequired = true)]
        [DataMember]
        public short SyntheticLocationId
        {
            get { return _syntheticLocationId; }
            set {
                _syntheticLocationId = value;
            }
        }

        [IgnoreDataMember]
        public string SyntheticLocationIpAddress
        {
            get { return _syntheticLocationIpAddress; }
            set {
                ConfigParameter.SetMember(ref _syntheticLocationIpAddress, value, 64, RandomizeSyntheticLocationIdKey, ConfigParameter.SetMemberOptions.InitializeForToLower | ConfigParameter.SetMemberOptions.ToAscii);
            }
        }

        [CPMember(57, TypeOverride = typeof(AvailableTestFlag), IsTypeOverrideFlags = true)]
        [DataMember]
        public long TestBitFlags
        {
            get { return _testBitFlags; }
            set { _testBitFlags = value; }
        }

        [CPMember(58)]
        [IgnoreDataMember]
        public long TestIdDeprecated
        {
            // Shares _testId with TestId, so CPMember 58 and CPMember 79 read and write the same
            // value. Only TestId takes part in data contract serialization.
            get { return _testId; }
            set { _testId = value; }
        }

        [CPMember(79)]
        [DataMember]
        public long TestId
        {
            get { return _testId; }
            set { _testId = value; }
        }

        public string TestKey
        {
            get {
                // Instantaneous tests are keyed by _instantaneousId and scheduled tests by
                // _testId. Switching the test kind therefore changes the key even when both ids
                // stay the same.
                return IsInstantaneousTest ? SyntheticUtility.GetTestKeyInstantaneous(_instantaneousId) : SyntheticUtility.GetTestKeyScheduled(_testId);
            }
        }

        [CPMember(59, Max = 128)]
        [IgnoreDataMember]
        public string TestName
        {
            get { return _testName; }
            set {
                ConfigParameter.SetMember(ref _testName, value, 128, RandomizeTestNameKey);
            }
        }

        [CPMember(60, TypeOverride = typeof(AvailableTestType))]
        [DataMember]
        public byte TestTypeId
        {
            get { return _testTypeId; }
            set {
                // Any bulk test type is stored as 0 rather than its own id.
                if (FeederTest.IsTestTypeBulkAny((AvailableTestType)value))
                    _testTypeId = 0; // 0 means it is of multiple test types
                else
                    _testTypeId = value;
            }
        }

        [CPMember(62, Max = 2048, IsNullable = true)]
        [DataMember]
        public string Url
        {
            get { return _url; }
            set {
                ConfigParameter.SetMember(ref _url, value, 2048, RandomizeUrlKey);
            }
        }

        [CPMember(61, DefaultValue = (byte)1)]
        public byte TestVersion
        {
            get { return _testVersion; }
            set { _testVersion = value; }
        }

        [CPMember(63)]
        [DataMember]
        public short WaitForNoRequestOverride
        {
            get { return _waitForNoRequestOverride; }
            set { _waitForNoRequestOverride = value; }
        }

        [CPMember(64, Min = 300, Max = 2000)]
        [DataMember]
        public short Width
        {
            get { return _width; }
            // The width passes through the viewport width limits before it is stored; the CPMember
            // attribute gives its range as 300 to 2000.
            set { _width = SyntheticNodeUtility.ParameterViewPortWidthLimits.Validate(value); }
        }

        [CPMember(74)]
        [DataMember]
        public List<FeederLabel> ListLabels
        {
            get { return _listLabels; }
            set { _listLabels = value; }
        }

        [CPMember(85)]
        [DataMember]
        public byte? DnsQueryAttempts { get; set; }

        [CPMember(86)]
        [DataMember]
        public short? DnsQueryTimeout { get; set; }

        [CPMember(75, Max = 255)]
        [DataMember]
        public byte DscpValue
        {
            get { return _dscpValue; }
            set { _dscpValue = value; }
        }

        [CPMember(84, Max = 3, Version = 51)]
        [DataMember]
        public byte? EcnValue
        {
            get { return _ecnValue; }
            set { _ecnValue = value; }
        }

        public AvailableIpEcn? IpEcnValue
        {
            get {
                byte? ecnValue = _ecnValue;
                // Converts the stored byte to the ECN enum and keeps null as null. The CPMember
                // attribute caps the value at 3.
                return (ecnValue == null) ? null : ((AvailableIpEcn?)ecnValue);
            }
        }

        [CPMember(76, Max = 20)]
        [DataMember]
        public byte LastHopProbeCount
        {
            get { return _lastHopProbeCount; }
            set { _lastHopProbeCount = value; }
        }

        [CPMember(77, Max = 10)]
        [DataMember]
        public byte PingsPerHop
        {
            get { return _pingsPerHop; }
            set { _pingsPerHop = value; }
        }

        [CPMember(87)]
        [DataMember]
        public byte PlaybackTime { get; set; }

        [CPMember(78, Max = 20)]
        [DataMember]
        public byte ThresholdForContinuousFailingHops
        {
            get { return _thresholdForContinuousFailingHops; }
            set { _thresholdForContinuousFailingHops = value; }
        }

        [CPMember(88)]
        [DataMember]
        public List<FeederProxyConfig> ListProxyConfig
        {
            get { return _listProxyConfig; }
            set { _listProxyConfig = value; }
        }

        #region default overrides

        public override byte CurrentVersion { get { return 62; } }

        public override int DictionaryCapacity { get { return 127; } }

        [DataMember]
        public bool IgnoreFileSizeLimits
        {
            get { return _ignoreFileSizeLimits; }
            set { _ignoreFileSizeLimits = value; }
        }

        public virtual int JsonSize
        {
            get
            {
                byte v = Version;
                // Conditions are tested from the highest version down, and the first one that
                // holds picks the size. Some thresholds are named constants compared against
                // Version, so the order of this chain decides which size a version gets. For
                // example, a Version of 9 falls through to 36 at the 8 < v step, provided none of
                // the named thresholds earlier in the chain is below 9.
                return (JsonSizeV10 < v) ? JsonSizeV31
                     : (29 < v) ? JsonSizeV30
                     : (JsonSizeV6 < v) ? JsonSizeV29
                     : (JsonSizeV5 < v) ? JsonSizeV28
                     : (21 < v) ? JsonSizeV22
                     : (20 < v) ? JsonSizeV21
                     : (17 < v) ? JsonSizeV18
                     : (16 < v) ? JsonSizeV17
                     : (14 < v) ? JsonSizeV15
                     : (13 < v) ? JsonSizeV14
                     : (12 < v) ? JsonSizeV13
                     : (11 < v) ? 40
                     : (10 < v) ? 40
                     : (9 < v) ? JsonSizeV10
                     : (8 < v) ? 36
                     : (7 < v) ? 36
                     : (6 < v) ? JsonSizeV7
                     : (5 < v) ? JsonSizeV6
                     : (4 < v) ? JsonSizeV5
                     : (3 < v) ? JsonSizeV4
                     : (2 < v) ? JsonSizeV3
                     : (1 < v) ? JsonSizeV2
                     : JsonSizeV1;
            }
        }

        public object Key
        {
            // Identity through IKey is the test's URL, so two tests with the same URL share a key.
            get { return _url; }
        }

        public int CountChildHostPatterns
        {
            // Zero when the child host pattern list is null.
            get { return (_listChildHostPatternRequestHeaders != null) ? _listChildHostPatternRequestHeaders.Count : 0; }
        }

        [DataMember]
        public AvailableDisplayTestType? DisplayTestType { get; set; }



        #endregion
    }
}
