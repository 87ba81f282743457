/*
 * Holds the settings and derived flags of a synthetic node test. Most properties pair a backing
 * field with a CPMember ordinal and a DataMember mark, so they feed both the configuration layer
 * and data contract serialization. String and byte-array setters go through
 * ConfigParameter.SetMember with a length cap, a per-field key and options. Several list
 * properties are projections of dictionaries or lists, with empty setters so that serialization
 * can write them without effect. The Needs… properties combine capture flags with scans of the
 * custom data elements and alert items to decide whether response content must be kept for root
 * requests, non-root requests, errors and Chrome runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest : BaseVersionedData, IInstantTestDefinition
    {
        /// <summary>
        /// Filters the custom data elements down to those whose InsightModuleDataType is not None,
        /// in list order. It returns null rather than an empty list when the backing list is null
        /// or nothing matches. The result is a new list on each call, so adding to or removing from
        /// it leaves the backing list unchanged.
        /// </summary>
        public List<FeederCustomTestDataElementFlyweight> ListCustomTestDataElementsInsightModule
        {
            get
            {
                List<FeederCustomTestDataElementFlyweight> list = null;
                if (_listCustomTestDataElements != null)
                {
                    foreach (FeederCustomTestDataElementFlyweight data in _listCustomTestDataElements)
                    {
                        // insight type data?
                        if (data.InsightModuleDataType != AvailableInsightModuleDataType.None)
                        {
                            // The list is created only at the first match, so callers must handle
                            // a null result.
                            if (list == null)
                            {
                                list = new List<FeederCustomTestDataElementFlyweight>();
                            }
                            list.Add(data);
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// TestId and TestIdDeprecated read and write the same _testId field under ordinals 79 and
        /// 58, so setting either one changes both.
        /// </summary>
        [CPMember(79)]
        [DataMember]
        public long TestId
        {
            get { return _testId; }
            set { _testId = value; }
        }

        /// <summary>
        /// Built once from the indicator dictionary and cached. After the cache is non-null this
        /// getter never rebuilds it, so later dictionary changes are not reflected through it. When
        /// the count is zero, the field stays null and null is returned, and the next get tries
        /// again.
        /// </summary>
        [DataMember]
        public List<InsightPair> ListDivisionInsightIndicators
        {
            get
            {
                if (_listDivisionInsightIndicators == null)
                {
                    int count = CountDivisionInsightIndicators;
                    if (count > 0)
                    {
                        // Sized to the count up front. Entries follow the dictionary's enumeration
                        // order, with each key and value copied into an InsightPair.
                        _listDivisionInsightIndicators = new List<InsightPair>(count);
                        foreach (KeyValuePair<string, int> pair in _dictionaryDivisionInsightIndicators)
                        {
                            _listDivisionInsightIndicators.Add(new InsightPair(pair.Key, pair.Value));
                        }
                    }
                }
                return _listDivisionInsightIndicators;
            }
            // Incoming values are discarded, so a deserialized payload never replaces the list. It
            // is always derived from the dictionary.
            set { }
        }

        /// <summary>
        /// Same lazy, cached projection as ListDivisionInsightIndicators, but over the tracepoint
        /// dictionary and its count.
        /// </summary>
        [DataMember]
        public List<InsightPair> ListDivisionInsightTracepoints
        {
            get
            {
                if (_listDivisionInsightTracepoints == null)
                {
                    int count = CountDivisionInsightTracepoints;
                    if (count > 0)
                    {
                        _listDivisionInsightTracepoints = new List<InsightPair>(count);
                        foreach (KeyValuePair<string, int> pair in _dictionaryDivisionInsightTracepoints)
                        {
                            _listDivisionInsightTracepoints.Add(new InsightPair(pair.Key, pair.Value));
                        }
                    }
                }
                return _listDivisionInsightTracepoints;
            }
            // Discarded on write, like the indicator list setter.
            set { }
        }

        [DataMember]
        public List<FeederFileReference> ListFileReferences
        {
            // Unlike the insight lists, this is rebuilt on every get and is not cached. It keeps
            // only the dictionary values and drops the string keys. It returns null when the
            // dictionary is null or empty.
            get
            {
                List<FeederFileReference> list = null;
                int count = _dictionaryFileReferences != null ? _dictionaryFileReferences.Count : 0;
                if (count > 0)
                {
                    list = new List<FeederFileReference>(count);
                    foreach (KeyValuePair<string, FeederFileReference> pair in _dictionaryFileReferences)
                    {
                        list.Add(pair.Value);
                    }
                }
                return list;
            }
            set { }
        }

        /// <summary>
        /// Carries configuration ordinal 80 but is excluded from data contract serialization by
        /// IgnoreDataMember.
        /// </summary>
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
            get
            {
                return _listRequestHeaders;
            }
            set
            {
                _listRequestHeaders = value;
            }
        }
        /// <summary>
        /// Has neither CPMember nor DataMember, so it sits outside both the configuration ordinals
        /// and the data contract. It is independent of ListRequestHeaders and is not kept in sync
        /// with it here.
        /// </summary>
        public List<FeederAssociatedRequestHeaderFlyweight> ListRequestHeadersOriginal
        {
            get; set;
        }

        [CPMember(40)]
        [DataMember]
        public int MaxDownloadBytes
        {
            get
            {
                // A stored value of zero or less reads back as the default threshold. This covers
                // the field before any set, when it still holds its default of zero.
                return (0 >= _maxDownloadBytes) ? FeederClientJob.DefaultTestSizePriceThresholdBytes : _maxDownloadBytes;
            }
            set
            {
                // Only values from 1,000,000 to 30,000,000 inclusive are kept, and anything else
                // is replaced by the default threshold. For example, 500,000 becomes the default,
                // 5,000,000 is stored as is, and 30,000,001 becomes the default.
                _maxDownloadBytes = (1000000 <= value) && (30000000 >= value) ? value : FeederClientJob.DefaultTestSizePriceThresholdBytes;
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
                // The value passes through the shared limits object, and the attribute declares a
                // range of 0 to 300.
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
                // A non-null value is not stored directly. A new MiniHarLog is built from it, so
                // the caller's instance and the stored one are distinct objects. The getter,
                // however, hands out the stored instance itself.
                if (null != value)
                {
                    _miniHarLog = new MiniHarLog(value);
                }
                else
                {
                    _miniHarLog = null;
                }
            }
        }

        [DataMember]
        public byte MonitorTypeId
        {
            // Derived from the bit flags on each read rather than stored, with false passed as the
            // second argument of the conversion.
            get
            {
                return (byte)SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(_monitorTypeBitFlags, false);
            }
            set
            {
                // The id is applied only while the flags are still zero. Once MonitorTypeBitFlags
                // holds any value, for example because it was deserialized first, setting
                // MonitorTypeId has no effect. That makes the order of assignment significant.
                if (0 == _monitorTypeBitFlags)
                {
                    _monitorTypeBitFlags = SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(value);
                }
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
            // TCP takes precedence over UDP, and ICMP is the fallback when neither flag is set.
            // For example, if both DoPingTcp and DoPingUdp are true, NetworkTcp is returned.
            get
            {
                if (DoPingTcp)
                    return AvailableMonitorType.NetworkTcp;
                if (DoPingUdp)
                    return AvailableMonitorType.NetworkUdp;

                return AvailableMonitorType.NetworkIcmp;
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
            // Overwrites the flags unconditionally, unlike the MonitorTypeId setter, which only
            // fills them when they are empty.
            set
            {
                _monitorTypeBitFlags = value;
            }
        }

        public AvailableMonitorType MonitorTypePingAlways
        {
            // Same precedence as PingMonitorType (TCP, then UDP, then ICMP), mapped to the
            // PingAlways variants.
            get
            {
                if (DoPingTcp)
                    return AvailableMonitorType.NetworkTcpPingAlways;
                if (DoPingUdp)
                    return AvailableMonitorType.NetworkUdpPingAlways;

                return AvailableMonitorType.NetworkIcmpPingAlways;
            }
        }

        public AvailableMonitorType MonitorTypeTraceRouteAlways
        {
            // Checked in a fixed order: TCP, UDP, Sack, Quic, then ICMP as the fallback. If both
            // DoTraceRouteTcp and DoTraceRouteQuic are set, the TCP variant wins.
            get
            {
                if (DoTraceRouteTcp)
                    return AvailableMonitorType.NetworkTcpTracePingAlways;
                if (DoTraceRouteUdp)
                    return AvailableMonitorType.NetworkUdpTracePingAlways;
                if (DoTraceRouteSack)
                    return AvailableMonitorType.NetworkSackTracePingAlways;
                if (DoTraceRouteQuic)
                    return AvailableMonitorType.NetworkQuicTracePingAlways;

                return AvailableMonitorType.NetworkIcmpTracePingAlways;
            }
        }

        [CPMember(66, Max = 255)]
        [DataMember]
        public string MonitorVersion
        {
            get
            {
                return _monitorVersion;
            }
            set
            {
                // Capped at 255 characters with its own key, matching the attribute's Max.
                ConfigParameter.SetMember(ref _monitorVersion, value, 255, RandomizeMonitorVersionKey);
            }
        }

        /// <summary>
        /// Null is both the declared default and a valid stored value, meaning no version id.
        /// </summary>
        [CPMember(68, DefaultValue = null)]
        [DataMember]
        public int? MonitorVersionId
        {
            get
            {
                return _monitorVersionId;
            }
            set
            {
                _monitorVersionId = value;
            }
        }

        [CPMember(67)]
        [DataMember]
        public AvailableApplicationVersionType? MonitorVersionType
        {
            get
            {
                return _monitorVersionType;
            }
            set
            {
                _monitorVersionType = value;
            }
        }

        [CPMember(71, IsNullable = true)]
        [DataMember]
        public AvailableApiTransactionScriptType? ApiTransactionScriptType
        {
            get
            {
                return _apiTransactionScriptType;
            }
            set
            {
                _apiTransactionScriptType = value;
            }
        }

        [DataMember]
        public bool NeedsResponseContentForAnalysisError
        {
            // Computed from the two error-capture flags. The empty setter lets the value appear in
            // serialized output while ignoring it on input.
            get
            {
                return DoCaptureResponseContentOnError || DoCaptureResponseContentOnErrorPage;
            }
            set { }
        }

        public bool NeedsResponseContentForAnalysisNonError
        {
            // True when either the root or the non-root analysis needs response content.
            get
            {
                return NeedsResponseContentForAnalysisRoot || NeedsResponseContentForAnalysisNonRoot;
            }
        }

        public bool NeedsResponseContentForAnalysisNonRoot
        {
            get
            {
                // Besides the explicit capture and PageSpeed flags, non-root content is needed
                // when an insight element asks for its children to be checked.
                bool needed = DoCaptureResponseContent || DoRunPageSpeed || NeedsResponseContentForNonRootInsight;

                return needed;
            }
        }

        [DataMember]
        public bool NeedsResponseContentForAnalysisNonRootChrome
        {
            get
            {
                // The Chrome variant omits the insight-children condition that the general
                // non-root property includes.
                bool needed = DoCaptureResponseContent || DoRunPageSpeed;

                return needed;
            }
            set { }
        }

        public bool NeedsResponseContentForNonRootInsight
        {
            get
            {
                bool needed = false;

                // Iterates by index up to CountCustomTestDataElements over
                // _listCustomTestDataElements, so it relies on that count matching the list's
                // size.
                int count = CountCustomTestDataElements;
                if (0 < count)
                {
                    FeederCustomTestDataElementFlyweight data;
                    for (int i = 0;
                         i < count;
                         ++i)
                    {
                        data = _listCustomTestDataElements[i];
                        // insight?
                        if (AvailableCustomTestDataSourceType.InsightModuleData == data.SourceType)
                        {
                            // children?
                            if (data.AreChildrenChecked)
                            {
                                needed = true;
                                break;
                            }
                        }
                    }
                }

                return needed;
            }
        }

        public bool NeedsResponseContentForAnalysisRoot
        {
            get
            {
                // The root needs content for content-match alerts or for any insight element. The
                // empty setter ignores writes.
                return NeedsResponseContentForRootContentMatchAlerts || NeedsResponseContentForRootInsight;
            }
            set { }
        }

        [DataMember]
        public bool NeedsResponseContentForAnalysisRootChrome
        {
            get
            {
                // Chrome root capture considers only content-match alerts. Insight elements are
                // not part of this check.
                bool needed = NeedsResponseContentForRootContentMatchAlerts;

                return needed;
            }
            set { }
        }

        public bool NeedsResponseContentForRootInsight
        {
            get
            {
                bool needed = false;

                // Unlike the non-root check, any element with the insight module source type is
                // enough here, whether or not its children are checked.
                for (int i = 0,
                     count = CountCustomTestDataElements;
                     i < count;
                     ++i)
                {
                    FeederCustomTestDataElementFlyweight data = _listCustomTestDataElements[i];
                    // insight?
                    if (AvailableCustomTestDataSourceType.InsightModuleData == data.SourceType)
                    {
                        needed = true;
                        break;
                    }
                }

                return needed;
            }
        }

        public bool NeedsResponseContentForRootContentMatchAlerts
        {
            get
            {
                bool needed = false;

                // Scans alert group items up to CountAlertGroupItems, comparing each AlertTypeId
                // byte with the ContentMatch enum value cast to byte. It returns true at the first
                // match.
                int count = CountAlertGroupItems;
                if (0 < count)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        // alert type content match?
                        if ((byte)AvailableAlertType.ContentMatch == _listAlertGroupItems[i].AlertTypeId)
                        {
                            needed = true;
                            break;
                        }
                    }
                }

                return needed;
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
                // Stores any short. The Min of 0 on the attribute is the only bound declared for
                // this value.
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
            get
            {
                return _pingOverride;
            }
            set
            {
                // Whitespace is trimmed as part of setting, under a 255-character cap.
                ConfigParameter.SetMember(ref _pingOverride, value, 255, RandomizePingOverrideKey, ConfigParameter.SetMemberOptions.TrimWhiteSpace);
            }
        }

        [CPMember(70, IsNullable = true)]
        [DataMember]
        public byte[] PublicKeyThumbprint
        {
            get { return _publicKeyThumbprint; }
            // A byte array goes through the same SetMember helper with a cap of 255.
            set { ConfigParameter.SetMember(ref _publicKeyThumbprint, value, 255, RandomizePublicKeyThumbprintKey); }
        }

        [CPMember(47, Max = 2048, IsNullable = true)]
        [DataMember]
        public string PublishMessage
        {
            get
            {
                return _publishMessage;
            }
            set
            {
                // Capped at 2048 characters, the same as the attribute's Max.
                ConfigParameter.SetMember(ref _publishMessage, value, 2048, RandomizePublishMessageKey);
            }
        }

        [CPMember(48, Max = 2048, IsNullable = true)]
        [DataMember]
        public string PublishTopic
        {
            get
            {
                return _publishTopic;
            }
            set
            {
                ConfigParameter.SetMember(ref _publishTopic, value, 255, RandomizePublishTopicKey);
            }
        }

        /// <summary>
        /// Used by the configuration layer but kept out of the data contract.
        /// </summary>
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
            // The NoTruncate option is passed together with the 65535 cap.
            set { ConfigParameter.SetMember(ref _requestPostData, value, 65535, RandomizeRequestPostDataKey, ConfigParameter.SetMemberOptions.NoTruncate); }
        }

        /// <summary>
        /// The enum itself is excluded from the data contract. RequestPostDataFormatTypeValue
        /// carries it as a byte instead.
        /// </summary>
        [CPMember(51)]
        [IgnoreDataMember]
        public AvailableTextFormatType RequestPostDataFormatType
        {
            get
            {
                return _requestPostDataFormatType;
            }
            set
            {
                _requestPostDataFormatType = value;
            }
        }

        [DataMember]
        public byte RequestPostDataFormatTypeValue
        {
            get
            {
                // Both accessors share one field with RequestPostDataFormatType.
                return (byte)_requestPostDataFormatType;
            }
            set
            {
                // The byte is cast to the enum without checking, so a value with no matching
                // member is stored as is.
                _requestPostDataFormatType = (AvailableTextFormatType)value;
            }
        }

        public string RequestPostDataUrlEncoded
        {
            get
            {
                // Encoded only for single-URL tests. Every other test gets null, even when post
                // data is present.
                return IsSingleUrlTest ? UrlUtility.UrlEncodeData(_requestPostData) : null;
            }
        }

        [IgnoreDataMember]
        public Results ResultsForVerifyOnError
        {
            get
            {
                return _resultsForVerifyOnError;
            }
            set
            {
                _resultsForVerifyOnError = value;
            }
        }

        [CPMember(52)]
        [IgnoreDataMember]
        public int RunMinutesFrequency
        {
            get
            {
                // Configuration-only value, excluded from the data contract by IgnoreDataMember.
                return _runMinutesFrequency;
            }
            set
            {
                _runMinutesFrequency = value;
            }
        }

        [CPMember(53, Max = 1024, IsNullable = true)]
        [DataMember]
        public string SelfZonePattern
        {
            get
            {
                return _selfZonePattern;
            }
            set
            {
                ConfigParameter.SetMember(ref _selfZonePattern, value, 1024, RandomizeSelfZonePatternKey);
            }
        }

        [CPMember(54, TypeOverride = typeof(RegularExpressionUtility.RegexFlags))]
        [DataMember]
        public Int32 SelfZoneRegexFlag
        {
            get
            {
                // Stored as a plain Int32, with the attribute's TypeOverride naming RegexFlags as
                // its configuration type.
                return _selfZoneRegexFlags;
            }
            set
            {
                _selfZoneRegexFlags = value;
            }
        }

        [CPMember(55, Max = 255, IsNullable = true)]
        [DataMember]
        public string SubscribeTopic
        {
            get
            {
                return _subscribeTopic;
            }
            set
            {
                ConfigParameter.SetMember(ref _subscribeTopic, value, 255, RandomizeSubscribeTopicKey);
            }
        }

        [CPMember(56, IsRequired = true)]
        [DataMember]
        public short SyntheticLocationId
        {
            // Marked IsRequired on its configuration attribute.
            get { return _syntheticLocationId; }
            set { _syntheticLocationId = value; }
        }

        [IgnoreDataMember]
        public String SyntheticLocationIpAddress
        {
            get { return _syntheticLocationIpAddress; }
            // Has no CPMember ordinal and is not serialized. The setter trims whitespace, applies
            // the NoEmptyString option and caps the value at 64 characters.
            set { ConfigParameter.SetMember(ref _syntheticLocationIpAddress, value, 64, RandomizeSyntheticLocationIdKey, ConfigParameter.SetMemberOptions.TrimWhiteSpace | ConfigParameter.SetMemberOptions.NoEmptyString); }
        }

        [CPMember(57, TypeOverride = typeof(AvailableTestFlag), IsTypeOverrideFlags = true)]
        [DataMember]
        public long TestBitFlags
        {
            get
            {
                return _testBitFlags;
            }
            set
            {
                _testBitFlags = value;
            }
        }

        [CPMember(58)]
        [IgnoreDataMember]
        public long TestIdDeprecated
        {
            get { return _testId; }
            set { _testId = value; }
        }

        public string TestKey
        {
            get
            {
                // Instantaneous tests build their key from _instantaneousId, and scheduled tests
                // build it from _testId.
                return IsInstantaneousTest ? SyntheticUtility.GetTestKeyInstantaneous(_instantaneousId) : SyntheticUtility.GetTestKeyScheduled(_testId);
            }
        }

        [CPMember(59, Max = 128)]
        [IgnoreDataMember]
        public string TestName
        {
            // Capped at 128 characters and kept out of the data contract.
            get { return _testName; }
            set { ConfigParameter.SetMember(ref _testName, value, 128, RandomizeTestNameKey); }
        }

        [CPMember(60, TypeOverride = typeof(AvailableTestType))]
        [DataMember]
        public byte TestTypeId
        {
            get { return _testTypeId; }
            set
            {
                // Any bulk test type is stored as 0 rather than its own id. Setting a bulk type
                // and reading TestTypeId back therefore yields 0, while non-bulk ids are kept
                // unchanged.
                if (FeederTest.IsTestTypeBulkAny((AvailableTestType)value))
                {
                    _testTypeId = 0;
                }
                else
                {
                    _testTypeId = value;
                }
            }
        }
        
        [CPMember(62, Max = 2048, IsNullable = true)]
        [DataMember]
        public string Url
        {
            get { return _url; }
            // Capped at 2048 characters, in line with the attribute's Max.
            set { ConfigParameter.SetMember(ref _url, value, 2048, RandomizeUrlKey); }
        }

        /// <summary>
        /// The attribute declares a default of 1, and the property has no DataMember.
        /// </summary>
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
            // The value passes through the viewport width limits, and the attribute declares 300
            // to 2000.
            set { _width = SyntheticNodeUtility.ParameterViewPortWidthLimits.Validate(value); }
        }
        
        [CPMember(74)]
        [DataMember]
        public List<FeederLabel> ListLabels
        {
            get
            {
                return _listLabels;
            }
            set
            {
                _listLabels = value;
            }
        }
        
        /// <summary>
        /// Null means no value has been given. Both DNS settings are plain auto-properties with no
        /// validation.
        /// </summary>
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
            // Stores any byte. The attribute's Max of 255 spans the full byte range.
            set { _dscpValue = value; }
        }

        /// <summary>
        /// The attribute declares a Max of 3 and Version 51. The setter stores any byte or null.
        /// </summary>
        [CPMember(84, Max = 3, Version = (byte)51)]
        [DataMember]
        public byte? EcnValue
        {
            get { return _ecnValue; }
            set { _ecnValue = value; }
        }

        public AvailableIpEcn? IpEcnValue
        {
            get
            {
                // A null byte maps to null. Any other byte is cast to AvailableIpEcn without a
                // range check.
                byte? ecnValue = _ecnValue;
                return (AvailableIpEcn?)ecnValue;
            }
        }

        [CPMember(76, Max = 20)]
        [DataMember]
        public byte LastHopProbeCount
        {
            get
            {
                return _lastHopProbeCount;
            }
            set
            {
                // Stores any byte. The Max of 20 appears only on the attribute.
                _lastHopProbeCount = value;
            }
        }

        [CPMember(77, Max = 10)]
        [DataMember]
        public byte PingsPerHop
        {
            get
            {
                return _pingsPerHop;
            }
            set
            {
                // Stores any byte. The Max of 10 appears only on the attribute.
                _pingsPerHop = value;
            }
        }

        [CPMember(87)]
        [DataMember]
        public byte PlaybackTime { get; set; }

        [CPMember(78, Max = 20)]
        [DataMember]
        public byte ThresholdForContinuousFailingHops
        {
            get
            {
                return _thresholdForContinuousFailingHops;
            }
            set
            {
                // Stores any byte. The Max of 20 appears only on the attribute.
                _thresholdForContinuousFailingHops = value;
            }
        }

        [CPMember(88)]
        [DataMember]
        public List<FeederProxyConfig> ListProxyConfig
        {
            get
            {
                return _listProxyConfig;
            }
            set
            {
                _listProxyConfig = value;
            }
        }

        /// <summary>
        /// The version number this class reports through the BaseVersionedData override.
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                return 62;
            }
        }

        /// <summary>
        /// A fixed capacity of 127 reported through the base class override.
        /// </summary>
        public override int DictionaryCapacity
        {
            get
            {
                return 127;
            }
        }

        /// <summary>
        /// Part of the data contract but carries no CPMember ordinal.
        /// </summary>
        [DataMember]
        public bool IgnoreFileSizeLimits
        {
            get { return _ignoreFileSizeLimits; }
            set { _ignoreFileSizeLimits = value; }
        }
    }
}
