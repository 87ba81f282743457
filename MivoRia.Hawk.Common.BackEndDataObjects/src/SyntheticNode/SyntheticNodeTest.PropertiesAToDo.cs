/*
 * Holds the property surface of a synthetic test definition: runtime-only scheduling and
 * resolution values, serialized configuration, boolean toggles and collection counts. Properties
 * marked DataMember take part in data-contract serialization, while CPMember keys mark the members
 * of a separate keyed format, and some properties carry only one of the two. The string and
 * byte-array setters pass the value, a length limit and usually a randomize key to
 * ConfigParameter.SetMember. The Do* toggles hold no state of their own: they read and write bits
 * through HasTestFlag/SetTestFlag or HasMonitorType/SetMonitorType, so several properties can
 * share one backing bit field. The credential and certificate members derive values on access, so
 * the order of assignments matters.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>, IInstantTestDefinition, IJsonReaderWriter
    {
        /// <summary>
        /// Static, so a single value is shared by every instance; it is private and has no
        /// attributes, so neither serializer carries it.
        /// </summary>
        private static int AlertTriggerRecentChangeThresholdSeconds { get; set; }
        /// <summary>
        /// Static with a public setter, so changing it affects every SyntheticNodeTest in the
        /// process. The two related flags below are read-only and expose their backing fields
        /// directly.
        /// </summary>
        public static bool ApplyClientSettingsForCaptureSettings
        {
            get { return _applyClientSettingsForCaptureSettings; }
            set { _applyClientSettingsForCaptureSettings = value; }
        }

        public static bool ApplyClientSettingsForMonitorTypes => _applyClientSettingsForMonitorTypes;
        public static bool ApplyClientSettingsForNetworkTypes => _applyClientSettingsForNetworkTypes;
        /// <summary>
        /// Static and typed as byte, so the value is limited to 0–255 seconds; only code inside the
        /// class can assign it.
        /// </summary>
        public static byte DefaultPlaybackTimeSec { get; private set; }

        /// <summary>
        /// This group of IgnoreDataMember properties has no CPMember key, so neither serializer
        /// carries them and a deserialized copy starts with default values.
        /// </summary>
        [IgnoreDataMember]
        public int CountTargetedNodesPerScheduleWindow { get; set; }

        [IgnoreDataMember]
        public bool IsIpAddressAlreadyChecked { get; set; }

        [IgnoreDataMember]
        public bool IsStreamingSkipDnsResolve { get; set; }

        [IgnoreDataMember]
        public int RunIntervalOfWeekIndex { get; set; }

        [IgnoreDataMember]
        public int SortedNodeIndex { get; set; }

        [IgnoreDataMember]
        public string StreamingPreResolvedUrl { get; set; }

        [IgnoreDataMember]
        public byte MonitorSetId { get; set; }

        [IgnoreDataMember]
        public string ReservedWorkFlowId { get; set; }

        /// <summary>
        /// Carries CPMember key 1 but IgnoreDataMember, so the keyed format includes the runtime
        /// timestamp while data-contract serialization drops it.
        /// </summary>
        [CPMember((byte)1)]
        [IgnoreDataMember]
        public DateTime ActualRuntime
        {
            get { return _actualRuntime; }
            set { _actualRuntime = value; }
        }

        [CPMember((byte)2)]
        [IgnoreDataMember]
        public TimeSpan ActualRuntimeSpanOffset
        {
            get { return _actualRuntimeSpanOffset; }
            set { _actualRuntimeSpanOffset = value; }
        }

        [DataMember]
        [CPMember((byte)3)]
        public string AdditionalConfigurationData
        {
            get { return _additionalConfigurationData; }
            // The limit of 255 passed here is the only length rule for this string; the attribute
            // on the property has no Max.
            set { ConfigParameter.SetMember(ref _additionalConfigurationData, value, 255, RandomizeAdditionalConfigurationDataKey); }
        }

        /// <summary>
        /// Needs all three conditions. For example, content zones on and an HTTP-based monitor type
        /// still yield false once DoEmulatedApi is true.
        /// </summary>
        public bool AllowContentZoneAlerts => DoContentZones && SyntheticUtility.HasMonitorTypeHttpBased(_monitorTypeBitFlags) && !DoEmulatedApi;

        [DataMember]
        [CPMember(Key = 4, Max = 1024, IsNullable = true)]
        public string ApiPostUrlRealTime
        {
            get { return _apiPostUrlRealTime; }
            set
            {
                // A null or empty URL clears the URL and also resets ApiPostUrlRealTimeFormatType
                // to FormatNotAvailable. If the format type is assigned before an empty URL, that
                // value is lost.
                if (!string.IsNullOrEmpty(value))
                {
                    ConfigParameter.SetMember(ref _apiPostUrlRealTime, value, 1024, RandomizeApiPostUrlRealTimeKey);
                }
                else
                {
                    _apiPostUrlRealTime = null;
                    _apiPostUrlRealTimeFormatType = AvailableApiPostFormatType.FormatNotAvailable;
                }
            }
        }

        [DataMember]
        [CPMember((byte)5)]
        public AvailableApiPostFormatType ApiPostUrlRealTimeFormatType
        {
            get { return _apiPostUrlRealTimeFormatType; }
            set { _apiPostUrlRealTimeFormatType = value; }
        }

        [CPMember((byte)6)]
        [IgnoreDataMember]
        public byte ApiPostUrlRealTimeNumOfAttemptsBeforeAlert
        {
            get { return _apiPostUrlRealTimeNumOfAttemptsBeforeAlert; }
            // The stored value is whatever
            // FeederDivision.ApiPostUrlRealTimeNumOfAttemptsBeforeAlertLimits.Validate returns, so
            // the stored value may differ from the one assigned.
            set { _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = FeederDivision.ApiPostUrlRealTimeNumOfAttemptsBeforeAlertLimits.Validate(value); }
        }

        [DataMember]
        [CPMember((byte)7, TypeOverride = typeof(AvailableAuthenticationMethodType))]
        public byte AuthenticationMethodTypeId
        {
            get { return _authenticationMethodTypeId; }
            set { _authenticationMethodTypeId = value; }
        }

        [DataMember]
        [CPMember((byte)8, IsNullable = true)]
        public byte[] AuthenticationPassword
        {
            get { return _authenticationPassword; }
            set
            {
                ConfigParameter.SetMember(ref _authenticationPassword, value, MaxAuthenticationPassword, RandomizeAuthenticationPasswordKey);
            }
        }

        [DataMember]
        [CPMember((byte)9, IsNullable = true)]
        public byte[] AuthenticationPasswordKey
        {
            get { return _authenticationPasswordKey; }
            // Unlike the password setter, no randomize key is passed here, only the
            // MaxAuthenticationPasswordKey limit.
            set { ConfigParameter.SetMember(ref _authenticationPasswordKey, value, MaxAuthenticationPasswordKey); }
        }

        /// <summary>
        /// Serialized output carries the decrypted password text. The empty setter discards any
        /// incoming value, so deserialization never changes state through this property.
        /// </summary>
        [DataMember]
        public string AuthenticationPasswordInternal
        {
            // Calls DecryptPassword on every read; nothing is cached, so the result follows the
            // current password and key fields.
            get { return DecryptPassword(); }
            set { }
        }

        /// <summary>
        /// Held only in memory; neither serializer carries it.
        /// </summary>
        [IgnoreDataMember]
        public string AuthenticationPasswordOverride
        {
            get { return _authenticationPasswordOverride; }
            set { _authenticationPasswordOverride = value; }
        }

        [IgnoreDataMember]
        public int Retries { get; set; }

        [DataMember]
        public string AuthenticationUserName
        {
            get { return _authenticationUserName; }
            set
            {
                ConfigParameter.SetMember(ref _authenticationUserName, value, 128, RandomizeAuthenticationUserNameKey);
                // The flag is computed from HasAuthenticationPasswordKey at the moment the name is
                // assigned. The AuthenticationPasswordKey setter does not recompute it, so the key
                // should be set before the user name.
                _hasEncryptedUserName = !string.IsNullOrEmpty(_authenticationUserName) && HasAuthenticationPasswordKey;
            }
        }

        /// <summary>
        /// Has a CPMember key but no DataMember, so the keyed format carries the encrypted name
        /// while data-contract serialization carries the plain AuthenticationUserName.
        /// </summary>
        [CPMember(11, Max = 256, IsNullable = true)]
        public byte[] AuthenticationUserNameEncrypted
        {
            get
            {
                // Calls EncryptUserName on each read rather than returning a stored array.
                return EncryptUserName();
            }
            set
            {
                // Goes through the AuthenticationUserName setter, so the 128-character limit and
                // the _hasEncryptedUserName update apply to decrypted names as well.
                AuthenticationUserName = DecryptBytes(value);
            }
        }

        [DataMember]
        [CPMember((byte)12, IsNullable = true)]
        public FeederBandwidthThrottleSettings BandwidthThrottleSettings
        {
            get { return _bandwidthThrottleSettings; }
            set { _bandwidthThrottleSettings = value; }
        }

        [DataMember]
        [CPMember(13, Min = 200, Max = 2000)]
        public short CaptureSnapshotFilmStripFreq
        {
            get { return _captureSnapshotFilmStripFreq; }
            // The attribute declares 200–2000, while the setter enforces whatever
            // SnapshotFilmStripFreqLimits.Validate returns.
            set { _captureSnapshotFilmStripFreq = SnapshotFilmStripFreqLimits.Validate(value); }
        }

        [DataMember]
        [CPMember(14, IsNullable = true)]
        public byte[] CertificateData
        {
            get { return _certificateData; }
            set
            {
                // The raw bytes are stored first because DecryptCertificateDataAndSaveAsFile works
                // from the stored data. Each assignment runs it again and replaces the path that
                // CertificateFilePath returns.
                _certificateData = value;
                _clientPemCertFilename = DecryptCertificateDataAndSaveAsFile();
            }
        }

        [DataMember]
        [CPMember(69, IsNullable = true)]
        public byte[] CertificateThumbprint
        {
            get { return _certificateThumbprint; }
            set
            {
                // Limited to MaxCertificateThumbprint bytes and passed with its own randomize key,
                // like the password.
                ConfigParameter.SetMember(ref _certificateThumbprint, value, MaxCertificateThumbprint, RandomizeCertificateThumbprintKey);
            }
        }

        /// <summary>
        /// Calls DecryptCertificateData on every access; callers that need the collection
        /// repeatedly should keep the result.
        /// </summary>
        public X509Certificate2Collection CertificateCollection { get { return DecryptCertificateData(); } }

        public string CertificateFilePath { get { return _clientPemCertFilename; } }

        [DataMember]
        [CPMember((byte)83)]
        public short ContinuousFrequencyMSec { get; set; }
        
        /// <summary>
        /// The Count* properties treat a null collection as 0 and narrow the count to byte, except
        /// the two int-typed proxy and node-to-node counts.
        /// </summary>
        public byte CountAlertGroupItems => (byte)(_listAlertGroupItems == null ? 0 : _listAlertGroupItems.Count);

        /// <summary>
        /// The nullable byte cast keeps a null dictionary null, and ?? turns it into 0.
        /// </summary>
        public byte CountAuthenticationTokens => (byte?)_dictionaryAuthenticationTokens?.Count ?? 0;

        public byte CountAuthenticationUsernamePasswords => (byte?)_dictionaryAuthenticationUsernamePasswords?.Count ?? 0;

        public byte CountApiRealTimeSummaryRequestHeaders => (byte)(_listApiRealTimeSummaryRequestHeaders == null ? 0 : _listApiRealTimeSummaryRequestHeaders.Count);

        public byte CountApiRealTimeSummaryAlertGroupItems => (byte)(_listApiRealTimeSummaryAlertGroupItems == null ? 0 : _listApiRealTimeSummaryAlertGroupItems.Count);

        public byte CountCustomTestDataElements => (byte)(_listCustomTestDataElements == null ? 0 : _listCustomTestDataElements.Count);

        public byte CountDivisionInsightIndicators => (byte)(_dictionaryDivisionInsightIndicators == null ? 0 : _dictionaryDivisionInsightIndicators.Count);

        public byte CountDivisionInsightTracepoints => (byte)(_dictionaryDivisionInsightTracepoints == null ? 0 : _dictionaryDivisionInsightTracepoints.Count);
        public byte CountFileReferenceData => (byte)(_dictionaryFileData?.Count ?? 0);
        public byte CountFileReferences => (byte)(_dictionaryFileReferences == null ? 0 : _dictionaryFileReferences.Count);

        public int CountListProxyConfig => _listProxyConfig?.Count ?? 0;

        public int CountNodeToNodeInfo => _listNodeToNodeInfo?.Count ?? 0;

        public byte CountRequestHeaders => (byte)(_listRequestHeaders == null ? 0 : _listRequestHeaders.Count);

        [IgnoreDataMember]
        public DateTime CreationTime
        {
            get { return _creationTime; }
            set { _creationTime = value; }
        }

        /// <summary>
        /// The attribute and the setter both use 65535, so the keyed limit and the stored limit
        /// agree.
        /// </summary>
        [DataMember]
        [CPMember(Key = 15, IsNullable = true, Max = 65535)]
        public string CustomizedFormatData
        {
            get { return _customizedFormatData; }
            set { ConfigParameter.SetMember(ref _customizedFormatData, value, 65535, RandomizeCustomizedFormatDataKey); }
        }

        [DataMember]
        [CPMember(73)]
        public AvailableApiPostFormatType CustomizedFormatType
        {
            get { return _customizedFormatType; }
            set { _customizedFormatType = value; }
        }

        [DataMember]
        [CPMember(16, IsNullable = true)]
        public Dictionary<string, FeederAuthentication> DictionaryAuthentication
        {
            // Backed by _dictionaryAuthenticationUsernamePasswords, the same field that
            // CountAuthenticationUsernamePasswords counts.
            get { return _dictionaryAuthenticationUsernamePasswords; }
            set { _dictionaryAuthenticationUsernamePasswords = value; }
        }

        [DataMember]
        [CPMember(81, IsNullable = true)]
        public Dictionary<string, FeederAuthentication> DictionaryAuthenticationTokens
        {
            get { return _dictionaryAuthenticationTokens; }
            set
            {
                // A null input stores null. Otherwise a new dictionary is built, so later changes
                // to the caller's dictionary are not seen here.
                Dictionary<string, FeederAuthentication> dictionaryAuthenticationTokens = null;
                if (value != null)
                {
                    dictionaryAuthenticationTokens = new Dictionary<string, FeederAuthentication>();
                    foreach (var pair in value)
                    {
                        var authentication = pair.Value;
                        // Entries are re-keyed by AuthenticationAlias and the incoming keys are
                        // ignored. With {"a": alias "x", "b": alias "x"}, the result is a single
                        // "x" entry holding the last one enumerated. A null value or a null alias
                        // throws.
                        dictionaryAuthenticationTokens[authentication.AuthenticationAlias] = authentication;
                    }
                }

                _dictionaryAuthenticationTokens = dictionaryAuthenticationTokens;
            }
        }

        /// <summary>
        /// Insight indicators and tracepoints carry CPMember keys but IgnoreDataMember, so only the
        /// keyed format carries them.
        /// </summary>
        [IgnoreDataMember]
        [CPMember(17, IsNullable = true)]
        public Dictionary<string, int> DictionaryDivisionInsightIndicators
        {
            get { return _dictionaryDivisionInsightIndicators; }
            set { _dictionaryDivisionInsightIndicators = value; }
        }

        [IgnoreDataMember]
        [CPMember(18, IsNullable = true)]
        public Dictionary<string, int> DictionaryDivisionInsightTracepoints
        {
            get { return _dictionaryDivisionInsightTracepoints; }
            set { _dictionaryDivisionInsightTracepoints = value; }
        }

        [IgnoreDataMember]
        [CPMember(19, IsNullable = true)]
        public Dictionary<string, FeederFileReference> DictionaryFileReferences
        {
            get { return _dictionaryFileReferences; }
            set { _dictionaryFileReferences = value; }
        }
        /// <summary>
        /// Unlike DictionaryFileReferences, this dictionary is also a DataMember, so both
        /// serializers carry it.
        /// </summary>
        [DataMember]
        [CPMember(72, IsNullable = true)]
        public Dictionary<int, FileReferenceData> DictionaryFileData
        {
            get { return _dictionaryFileData; }
            set { _dictionaryFileData = value; }
        }

        [DataMember]
        [CPMember((byte)20)]
        public int DivisionId
        {
            get { return _divisionId; }
            set { _divisionId = value; }
        }

        /// <summary>
        /// The parent id and type are keyed-format only; data-contract serialization drops both.
        /// </summary>
        [CPMember((byte)21)]
        [IgnoreDataMember]
        public long DivisionParentId
        {
            get { return _divisionParentId; }
            set { _divisionParentId = value; }
        }

        [CPMember((byte)22)]
        [IgnoreDataMember]
        public AvailableObjectType DivisionParentType
        {
            get { return _divisionParentType; }
            set { _divisionParentType = value; }
        }

        [DataMember]
        [CPMember((byte)23, TypeOverride = typeof(AvailableDnsQueryType))]
        public ushort DnsQueryTypeId
        {
            get { return _dnsQueryTypeId; }
            set { _dnsQueryTypeId = value; }
        }

        public AvailableDnsQueryType DnsQueryType
        {
            get
            {
                var dnsQueryType = AvailableDnsQueryType.A;

                // 0 means unset and falls back to A. Any positive id is cast directly with no
                // check that it names a defined enum member.
                if (0 < _dnsQueryTypeId)
                {
                    dnsQueryType = (AvailableDnsQueryType)_dnsQueryTypeId;
                }

                return (dnsQueryType);
            }
        }

        [IgnoreDataMember]
        public bool DoAllowTestSizeOverride
        {
            // Reads and writes the TestAreaSettingsNotUsed bit; no separate field exists.
            get { return HasTestFlag(AvailableTestFlag.TestAreaSettingsNotUsed); }
            set { SetTestFlag(AvailableTestFlag.TestAreaSettingsNotUsed, value); }
        }

        [IgnoreDataMember]
        public bool DoApiRealTimeSummary
        {
            // Monitor-type toggles from here on set or clear one bit in the monitor type flags
            // through SetMonitorType, and HasMonitorType tests the same bit.
            get { return HasMonitorType(AvailableMonitorType.SummaryWebGet); }
            set { SetMonitorType(AvailableMonitorType.SummaryWebGet, value); }
        }

        [IgnoreDataMember]
        public bool DoBgp
        {
            // The getter is true if any bit in MonitorTypeBitFlagsAnySyntheticBgp is set, but the
            // setter changes only NetBgpLookupWhoIs. Setting false can therefore leave DoBgp
            // reading true when another BGP type is set.
            get { return SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(_monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBgp); }
            set { SetMonitorType(AvailableMonitorType.NetBgpLookupWhoIs, value); }
        }

        [IgnoreDataMember]
        public bool DoBrowserChrome
        {
            get { return HasMonitorType(AvailableMonitorType.BrowserChrome); }
            set { SetMonitorType(AvailableMonitorType.BrowserChrome, value); }
        }

        [IgnoreDataMember]
        public bool DoBrowserIE
        {
            // Maps to the generic Browser monitor type, not a browser-specific one.
            get { return HasMonitorType(AvailableMonitorType.Browser); }
            set { SetMonitorType(AvailableMonitorType.Browser, value); }
        }

        [IgnoreDataMember]
        public bool DoBrowserMobile
        {
            get { return HasMonitorType(AvailableMonitorType.BrowserMobile); }
            set { SetMonitorType(AvailableMonitorType.BrowserMobile, value); }
        }

        [IgnoreDataMember]
        public bool DoBrowserFeoDesktop
        {
            // Maps to the BrowserFreedom monitor type.
            get { return HasMonitorType(AvailableMonitorType.BrowserFreedom); }
            set { SetMonitorType(AvailableMonitorType.BrowserFreedom, value); }
        }

        [IgnoreDataMember]
        public bool DoCaptureResponseContent
        {
            // The capture toggles that follow each own one test-flag bit. The plain, OnError and
            // OnErrorPage variants are independent bits, so setting one does not set the others.
            get { return (HasTestFlag(AvailableTestFlag.CaptureResponseContent)); }
            set { SetTestFlag(AvailableTestFlag.CaptureResponseContent, value); }
        }

        [IgnoreDataMember]
        public bool DoCaptureResponseContentOnError
        {
            get { return (HasTestFlag(AvailableTestFlag.CaptureContentOnError)); }
            set { SetTestFlag(AvailableTestFlag.CaptureContentOnError, value); }
        }

        [IgnoreDataMember]
        public bool DoCaptureResponseContentOnErrorPage
        {
            get { return (HasTestFlag(AvailableTestFlag.CaptureContentOnErrorPage)); }
            set { SetTestFlag(AvailableTestFlag.CaptureContentOnErrorPage, value); }
        }

        [IgnoreDataMember]
        public bool DoCaptureCertificate
        {
            get { return (HasTestFlag(AvailableTestFlag.CaptureCertificate)); }
            set { SetTestFlag(AvailableTestFlag.CaptureCertificate, value); }
        }

        [IgnoreDataMember]
        public bool DoCaptureHeaders
        {
            get { return (HasTestFlag(AvailableTestFlag.CaptureHeaderResults)); }
            set { SetTestFlag(AvailableTestFlag.CaptureHeaderResults, value); }
        }

        [IgnoreDataMember]
        public bool DoCaptureHeadersOnError
        {
            get { return (HasTestFlag(AvailableTestFlag.CaptureHeaderResultsOnError)); }
            set { SetTestFlag(AvailableTestFlag.CaptureHeaderResultsOnError, value); }
        }

        [IgnoreDataMember]
        public bool DoCaptureHeadersOnErrorPage
        {
            get { return (HasTestFlag(AvailableTestFlag.CaptureHeaderResultsOnErrorPage)); }
            set { SetTestFlag(AvailableTestFlag.CaptureHeaderResultsOnErrorPage, value); }
        }

        [IgnoreDataMember]
        public bool DoCaptureSnapshotFilmStrip
        {
            get { return (HasTestFlag(AvailableTestFlag.CaptureSnapshotFilmStrip)); }
            set { SetTestFlag(AvailableTestFlag.CaptureSnapshotFilmStrip, value); }
        }

        [IgnoreDataMember]
        public bool DoCaptureSnapshotFinal
        {
            get { return (HasTestFlag(AvailableTestFlag.CaptureSnapshotFinal)); }
            set { SetTestFlag(AvailableTestFlag.CaptureSnapshotFinal, value); }
        }

        [IgnoreDataMember]
        public bool DoCaptureSnapshotFinalOnError
        {
            get { return (HasTestFlag(AvailableTestFlag.CaptureSnapshotFinalOnError)); }
            set { SetTestFlag(AvailableTestFlag.CaptureSnapshotFinalOnError, value); }
        }

        [IgnoreDataMember]
        public bool DoCaptureSnapshotFinalOnErrorPage
        {
            get { return (HasTestFlag(AvailableTestFlag.CaptureSnapshotFinalOnErrorPage)); }
            set { SetTestFlag(AvailableTestFlag.CaptureSnapshotFinalOnErrorPage, value); }
        }

        public bool DoChromeEnableWebSecurity
        {
            // One test-flag bit, handled the same way as the capture toggles, but this property
            // has no IgnoreDataMember attribute.
            get { return (HasTestFlag(AvailableTestFlag.BrowserChromeEnableWebSecurity)); }
            set { SetTestFlag(AvailableTestFlag.BrowserChromeEnableWebSecurity, value); }
        }

        [IgnoreDataMember]
        public bool DoCollectCookies
        {
            get { return (HasTestFlag(AvailableTestFlag.CollectBrowserCookies)); }
            set { SetTestFlag(AvailableTestFlag.CollectBrowserCookies, value); }
        }

        [IgnoreDataMember]
        public bool DoContentZones
        {
            // One of the three conditions read by AllowContentZoneAlerts.
            get { return (HasTestFlag(AvailableTestFlag.AlertEnableCzob)); }
            set { SetTestFlag(AvailableTestFlag.AlertEnableCzob, value); }
        }

        [IgnoreDataMember]
        public bool DoDebugOnError
        {
            // The getter also requires that the test is not an HTML content test, while the setter
            // writes only the bit. After setting true, an HTML content test still reads false.
            get { return HasTestFlag(AvailableTestFlag.CaptureOnError) && !IsHtmlContentTest; }
            set { SetTestFlag(AvailableTestFlag.CaptureOnError, value); }
        }

        /// <summary>
        /// Built on DoDebugOnError and off when the test itself is a NetDnsTrace monitor.
        /// </summary>
        [IgnoreDataMember]
        public bool DoDebugOnErrorDnsTrace { get { return DoDebugOnError && !HasMonitorType(AvailableMonitorType.NetDnsTrace); } }

        [IgnoreDataMember]
        public bool DoDebugOnErrorFirstChild
        {
            get { return HasTestFlag(AvailableTestFlag.CaptureErrorsFromFirstChild); }
            set { SetTestFlag(AvailableTestFlag.CaptureErrorsFromFirstChild, value); }
        }

        /// <summary>
        /// Same pattern as the DNS trace variant, suppressed for the NetTraceTestNoDns monitor
        /// type.
        /// </summary>
        [IgnoreDataMember]
        public bool DoDebugOnErrorTraceRoute { get { return DoDebugOnError && !HasMonitorType(AvailableMonitorType.NetTraceTestNoDns); } }

        [IgnoreDataMember]
        public bool DoDisableCertificateRevocationCheck
        {
            get { return HasTestFlag(AvailableTestFlag.DisableCertificateRevocationCheck); }
            set { SetTestFlag(AvailableTestFlag.DisableCertificateRevocationCheck, value); }
        }

        [IgnoreDataMember]
        public bool DoDisableParisTraceRoute
        {
            get { return HasTestFlag(AvailableTestFlag.DisableParisTraceroute); }
            set { SetTestFlag(AvailableTestFlag.DisableParisTraceroute, value); }
        }

        [IgnoreDataMember]
        public bool DoDiscoverPathMtu
        {
            // Backed by the AlertEnablePathMtuDiscovery test flag.
            get { return HasTestFlag(AvailableTestFlag.AlertEnablePathMtuDiscovery); }
            set { SetTestFlag(AvailableTestFlag.AlertEnablePathMtuDiscovery, value); }
        }

        [IgnoreDataMember]
        public bool DoEnableSpdy
        {
            get { return HasTestFlag(AvailableTestFlag.EnableSpdy); }
            set { SetTestFlag(AvailableTestFlag.EnableSpdy, value); }
        }

        [IgnoreDataMember]
        public bool DoDnsDirect
        {
            // Reads and sets the NetDns monitor-type bit.
            get { return HasMonitorType(AvailableMonitorType.NetDns); }
            set { SetMonitorType(AvailableMonitorType.NetDns, value); }
        }
    }
}
