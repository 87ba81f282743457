using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.StandardFormats;
using MivoRia.Common.Interfaces;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.BrowserProfile;
using MivoRia.Hawk.Common.BackEndDataObjects.CaptureService;
using MivoRia.Hawk.Common.BackEndDataObjects.DivisionProcess;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticApi;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticApi.InputReference;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticGateway;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticProbe;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticTransaction;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;
using IgnoreDataMemberAttribute = System.Runtime.Serialization.IgnoreDataMemberAttribute;
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Concurrent;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticProbeSim;
using Reflection = System.Reflection;
using System.Text.Json;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
// ReSharper disable once RedundantExtendsListEntry
// ReSharper disable once ClassTooBig
    public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>, IInstantTestDefinition, IJsonReaderWriter, IJsonRequestReader, IJsonReaderWriterByteDictionary, IKey, IRandomize
    {
        #region BASE

        /// <summary>
        /// Gets or sets the AlertTriggerRecentChangeThresholdSeconds.
        /// </summary>
        private static int AlertTriggerRecentChangeThresholdSeconds { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to ApplyClientSettingsForCaptureSettings.
        /// </summary>
        public static bool ApplyClientSettingsForCaptureSettings
        {
            // The value is static, so setting it changes the behaviour of every SyntheticNodeTest
            // in the process, not just one instance.
            get => _applyClientSettingsForCaptureSettings;
            set => _applyClientSettingsForCaptureSettings = value;
        }

        /// <summary>
        /// Gets a value indicating whether to ApplyClientSettingsForMonitorTypes.
        /// </summary>
        public static bool ApplyClientSettingsForMonitorTypes => _applyClientSettingsForMonitorTypes;

        /// <summary>
        /// Gets a value indicating whether to ApplyClientSettingsForNetworkTypes.
        /// </summary>
        public static bool ApplyClientSettingsForNetworkTypes => _applyClientSettingsForNetworkTypes;

        /// <summary>
        /// Gets the value of DefaultPlaybackTimeSec.
        /// </summary>
        public static byte DefaultPlaybackTimeSec { get; private set; }

        #endregion BASE
        #region META

        /// <summary>
        /// The count targeted nodes per schedule window.
        /// </summary>
        [IgnoreDataMember]
        public int CountTargetedNodesPerScheduleWindow { get; set; }

        /// <summary>
        /// If ip address is predefined or an ip/CNAME/url is given which resolve at the time of test.
        /// </summary>
        [IgnoreDataMember]
        public bool IsIpAddressAlreadyChecked { get; set; }

        /// <summary>
        /// Gets or sets the value if skip dns is necessary.
        /// </summary>
        [IgnoreDataMember]
        public bool IsStreamingSkipDnsResolve { get; set; }

        /// <summary>
        /// The run interval of week to display for this synthetic test in portal calendar view.
        /// </summary>
        [IgnoreDataMember]
        public int RunIntervalOfWeekIndex { get; set; }

        /// <summary>
        /// Represents the sorted node index
        /// </summary>
        [IgnoreDataMember]
        public int SortedNodeIndex { get; set; }

        /// <summary>
        /// The pre-resolved streaming URL.
        /// </summary>
        [IgnoreDataMember]
        public string StreamingPreResolvedUrl { get; set; }

        /// <summary>
        /// Gets or sets the SyntheticMonitorSetId.
        /// </summary>
        [IgnoreDataMember]
        public byte MonitorSetId { get; set; }

        /// <summary>
        /// Gets or sets the ReservedWorkFlowId.
        /// </summary>
        [IgnoreDataMember]
        public string ReservedWorkFlowId { get; set; }

        #endregion META

        #region CAPTURES

        /// <summary>
        /// Gets or sets the date time object associated with the test runtime start.
        /// </summary>
        [CPMember(1)]
        [IgnoreDataMember]
        public DateTime ActualRuntime
        {
            // This field is never serialized by data contract serializers, but it travels through
            // CPMember key 1.
            get => _actualRuntime;
            set => _actualRuntime = value;
        }

        /// <summary>
        /// Gets or sets the timespan object associated with the test runtime offset from local time.
        /// </summary>
        [CPMember(2)]
        [IgnoreDataMember]
        public TimeSpan ActualRuntimeSpanOffset
        {
            // The offset is kept separately from ActualRuntime so that local time can be rebuilt
            // from it.
            get => _actualRuntimeSpanOffset;
            set => _actualRuntimeSpanOffset = value;
        }

        /// <summary>
        /// The additional configuration data.
        /// </summary>
        [CPMember(3)]
        [DataMember]
        public string AdditionalConfigurationData
        {
            get => _additionalConfigurationData;
            // Text is limited to 255 characters by SetMember, and the key names the member when
            // random test data is generated.
            set => ConfigParameter.SetMember(ref _additionalConfigurationData, value, 255, RandomizeAdditionalConfigurationDataKey);
        }

        /// <summary>
        /// Gets a value indicating whether AlertTriggerContentZones.
        /// </summary>
        public bool AllowContentZoneAlerts => DoContentZones && _monitorTypeBitFlags.HasMonitorTypeHttpBased() && !DoEmulatedApi;

        /// <summary>
        /// Gets or sets the target API url for realtime summary.
        /// </summary>
        [CPMember(Key = 4, Max = 1024, IsNullable = true)]
        [DataMember]
        public string ApiPostUrlRealTime
        {
            get => _apiPostUrlRealTime;

            set
            {
                // An empty string is treated like null. The URL is stored as null and the post
                // format type is reset to Unspecified, so a cleared target never keeps a stale
                // format.
                if (!string.IsNullOrEmpty(value))
                {
                    // A non-empty URL goes through SetMember with the same 1024 limit that the
                    // CPMember attribute declares. Change both together.
                    ConfigParameter.SetMember(ref _apiPostUrlRealTime, value, 1024, RandomizeApiPostUrlRealTimeKey);
                }
                else
                {
                    // Clearing the URL here also overwrites ApiPostUrlRealTimeFormatType. If the
                    // format type is assigned first and the URL is then assigned an empty value,
                    // the format type is lost.
                    _apiPostUrlRealTime = null;
                    _apiPostUrlRealTimeFormatType = AvailableApiPostFormatType.Unspecified;
                }
            }
        }

        /// <summary>
        /// Gets or sets the post format type.
        /// </summary>
        [CPMember(5)]
        [DataMember]
        public AvailableApiPostFormatType ApiPostUrlRealTimeFormatType
        {
            // This can hold a value while the URL is null, but assigning an empty URL always
            // resets it to Unspecified.
            get => _apiPostUrlRealTimeFormatType;
            set => _apiPostUrlRealTimeFormatType = value;
        }

        /// <summary>
        /// Gets or sets the number of failure attempts allowed before generating an alert.
        /// </summary>
        [CPMember(6)]
        [IgnoreDataMember]
        public byte ApiPostUrlRealTimeNumOfAttemptsBeforeAlert
        {
            get => _apiPostUrlRealTimeNumOfAttemptsBeforeAlert;
            // Each assignment passes through the feeder division limits, so the stored count may
            // differ from the value assigned.
            set => _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = FeederDivision.ApiPostUrlRealTimeNumOfAttemptsBeforeAlertLimits.Validate(value);
        }

        /// <summary>
        /// The WebSiteAuthenticationMethodType.
        /// </summary>
        [CPMember(7, TypeOverride = typeof(AvailableAuthenticationMethodType))]
        [DataMember]
        public byte AuthenticationMethodTypeId
        {
            get => _authenticationMethodTypeId;
            // The value is stored as a raw byte. CPMember maps it to
            // AvailableAuthenticationMethodType only for its own serialization.
            set => _authenticationMethodTypeId = value;
        }

        /// <summary>
        /// The AuthenticationPassword fetched from Rip. The length of the AuthenticationPassword remains constant here as at Feeder.
        /// </summary>
        [CPMember(8, IsNullable = true)]
        [DataMember]
        public byte[] AuthenticationPassword
        {
            get => _authenticationPassword;
            // The encrypted password is limited to 64 bytes, matching the length the feeder side
            // produces.
            set => ConfigParameter.SetMember(ref _authenticationPassword, value, 64, RandomizeAuthenticationPasswordKey);
        }

        /// <summary>
        /// The key used to decrypt the password fetched from Rip. This key is used for all passwords as they are encrypted with the same key with the same Rip DB instance.
        /// </summary>
        [CPMember(9, IsNullable = true)]
        [DataMember]
        public byte[] AuthenticationPasswordKey
        {
            get => _authenticationPasswordKey;
            // The key shares the 64-byte limit with the password, and it is the input
            // DecryptPassword needs to produce AuthenticationPasswordInternal.
            set => ConfigParameter.SetMember(ref _authenticationPasswordKey, value, 64, "SyntheticNodeTest.AuthenticationPasswordKey");
        }

        /// <summary>
        /// Gets or sets the AuthenticationPasswordOverride which is never serialized.
        /// Used by CaptureService the first level before handoff.
        /// </summary>
        [IgnoreDataMember]
        public string AuthenticationPasswordOverride
        {
            // The override is never serialized, so it is lost across any serialize and deserialize
            // round trip.
            get => _authenticationPasswordOverride;
            set => _authenticationPasswordOverride = value;
        }

        /// <summary>
        /// Gets the AuthenticationPasswordInternal which serializes the decrypted password.
        /// </summary>
        [DataMember]
        // ReSharper disable once UnusedMember.Local
        public string AuthenticationPasswordInternal
        {
            // The decrypted password is computed on every read and is never cached. Serializers
            // that read this member get plain text, while the encrypted bytes stay in
            // AuthenticationPassword.
            get => DecryptPassword();

            // ReSharper disable once ValueParameterNotUsed
            set { }
        }

        /// <summary>
        /// Gets or sets the AuthenticationUserName.
        /// </summary>
        [DataMember]
        public string AuthenticationUserName
        {
            get => _authenticationUserName;

            // Deserialization can write this member, but the setter throws the value away. The
            // decrypted form is always derived again from AuthenticationPassword and its key.
            set
            {
                ConfigParameter.SetMember(ref _authenticationUserName, value, 128, RandomizeAuthenticationUserNameKey);
                // The flag is computed only when the user name is assigned. If
                // AuthenticationPasswordKey is assigned after the user name, the flag stays false
                // until the user name is assigned again.
                _hasEncryptedUserName = !string.IsNullOrEmpty(_authenticationUserName) && HasAuthenticationPasswordKey;
            }
        }

        /// <summary>
        /// The AuthenticationUserName fetched from Rip in its encrypted form. This is available only when the authentication passord key is set.
        /// </summary>
        [CPMember(11, Max = 256, IsNullable = true)]
        public byte[] AuthenticationUserNameEncrypted
        {
            // The encrypted bytes are produced again from the plain user name on every read.
            // Nothing here stores them.
            get => EncryptUserName();
            // Assigning through the AuthenticationUserName property, and not the field, keeps the
            // length limit and the encrypted flag up to date. DecryptBytes is passed null as its
            // second argument.
            set => AuthenticationUserName = DecryptBytes(value, null);
        }

        /// <summary>
        /// The bandwidth throttle settings data container.
        /// </summary>
        [CPMember(12, IsNullable = true)]
        [DataMember]
        public FeederBandwidthThrottleSettings BandwidthThrottleSettings
        {
            // Null is allowed and means no throttle settings were supplied.
            get => _bandwidthThrottleSettings;
            set => _bandwidthThrottleSettings = value;
        }

        /// <summary>
        /// The CaptureSnapshotFilmStripFreq.
        /// </summary>
        [CPMember(13, Min = 200, Max = 2000)]
        [DataMember]
        public short CaptureSnapshotFilmStripFreq
        {
            get => _captureSnapshotFilmStripFreq;
            // The value passes through SnapshotFilmStripFreqLimits. The CPMember attribute
            // declares 200 to 2000, and the two ranges have to stay in step.
            set => _captureSnapshotFilmStripFreq = SnapshotFilmStripFreqLimits.Validate(value);
        }

        /// <summary>
        /// The CertificateData captured from the synthetic or probe tests.
        /// </summary>
        [CPMember(14, IsNullable = true)]
        [DataMember]
        public byte[] CertificateData
        {
            get => _certificateData;
            set
            {
                // The field has to be assigned before the call below, because the decrypt-and-save
                // step reads the current certificate bytes.
                _certificateData = value;
                // Every assignment, including one made during deserialization, decrypts the
                // certificate and writes it to a file. The previous filename is replaced by
                // whatever this call returns.
                _clientPemCertFilename = DecryptCertificateDataAndSaveAsFile();
            }
        }

        /// <summary>
        /// Gets or sets the CertificateThumbprint.
        /// </summary>
        [CPMember(69, IsNullable = true)]
        [DataMember]
        public byte[] CertificateThumbprint
        {
            get => _certificateThumbprint;
            // The thumbprint is limited to 255 bytes by SetMember.
            set => ConfigParameter.SetMember(ref _certificateThumbprint, value, 255, RandomizeCertificateThumbprintKey);
        }

        /// <summary>
        /// The CertificateDataDecrypted.
        /// </summary>
        public X509Certificate2Collection CertificateCollection => DecryptCertificateData();

        /// <summary>
        /// The CertificateFilePath, which is the file path that the certificate was saved to on disk.
        /// </summary>
        public string CertificateFilePath => _clientPemCertFilename;

        /// <summary>
        /// For continuous monitor tests, the frequency between test runs in MSec.
        /// </summary>
        [CPMember(83)]
        [DataMember]
        public short ContinuousFrequencyMSec { get; set; }

        /// <summary>
        /// The count alert group items.
        /// </summary>
        public byte CountAlertGroupItems => _listAlertGroupItems != null ? (byte) _listAlertGroupItems.Count : (byte) 0;

        /// <summary>
        /// Gets the count of authentication tokens.
        /// </summary>
        public byte CountAuthenticationTokens => (byte)(_dictionaryAuthenticationTokens?.Count ?? 0);

        /// <summary>
        /// Gets the authentication usernames / passwords count.
        /// </summary>
        public byte CountAuthenticationUsernamePasswords => (byte)(_dictionaryAuthenticationUsernamePasswords?.Count ?? 0);

        /// <summary>
        /// The number of the _listApiRealTimeSummaryRequestHeadersRequestHeaders
        /// </summary>
        public byte CountApiRealTimeSummaryRequestHeaders => _listApiRealTimeSummaryRequestHeaders != null ? (byte) _listApiRealTimeSummaryRequestHeaders.Count : (byte) 0;

        /// <summary>
        /// The count alert group items.
        /// </summary>
        public byte CountApiRealTimeSummaryAlertGroupItems => _listApiRealTimeSummaryAlertGroupItems != null ? (byte) _listApiRealTimeSummaryAlertGroupItems.Count : (byte) 0;

        /// <summary>
        /// The count custom test data elements.
        /// </summary>
        public byte CountCustomTestDataElements => _listCustomTestDataElements != null ? (byte) _listCustomTestDataElements.Count : (byte) 0;

        /// <summary>
        /// The count DivisionInsightIndicators.
        /// </summary>
        public byte CountDivisionInsightIndicators => _dictionaryDivisionInsightIndicators != null ? (byte) _dictionaryDivisionInsightIndicators.Count : (byte) 0;

        /// <summary>
        /// The count DivisionInsightTracepoints.
        /// </summary>
        public byte CountDivisionInsightTracepoints => _dictionaryDivisionInsightTracepoints != null ? (byte) _dictionaryDivisionInsightTracepoints.Count : (byte) 0;

        /// <summary>
        /// Gets the dictionary keys count
        /// </summary>
        public byte CountFileReferenceData => (byte)(_dictionaryFileData?.Count ?? 0);

        /// <summary>
        /// The count FileReferences.
        /// </summary>
        public byte CountFileReferences => _dictionaryFileReferences != null ? (byte) _dictionaryFileReferences.Count : (byte) 0;

        /// <summary>
        /// The count of the proxy configurations
        /// </summary>
        public int CountListProxyConfig => _listProxyConfig?.Count ?? 0;

        /// <summary>
        /// The count of the node to node info entries.
        /// </summary>
        public int CountNodeToNodeInfo => _listNodeToNodeInfo?.Count ?? 0;

        /// <summary>
        /// The count request headers.
        /// </summary>
        public byte CountRequestHeaders => _listRequestHeaders != null ? (byte) _listRequestHeaders.Count : (byte) 0;

        /// <summary>
        /// The creation time.
        /// </summary>
        [IgnoreDataMember]
        public DateTime CreationTime
        {
            // Creation time is excluded from data contract serialization and has no CPMember key,
            // so it stays local to the process.
            get => _creationTime;
            set => _creationTime = value;
        }

        /// <summary>
        /// The CustomizedFormatData.
        /// </summary>
        [CPMember(Key = 15, IsNullable = true, Max = 65535)]
        [DataMember]
        public string CustomizedFormatData
        {
            get => _customizedFormatData;
            // The 65535 limit here matches the Max declared on the CPMember attribute.
            set => ConfigParameter.SetMember(ref _customizedFormatData, value, 65535, RandomizeCustomizedFormatDataKey);
        }

        /// <summary>
        /// Gets or sets the post format type for the UserAgentString key within the CustomizedFormatData value.
        /// </summary>
        [CPMember(73)]
        [DataMember]
        public AvailableApiPostFormatType CustomizedFormatType
        {
            get => _customizedFormatType;
            set => _customizedFormatType = value;
        }

        /// <summary>
        /// The DictionaryAuthentication.
        /// </summary>
        [CPMember(16, IsNullable = true)]
        [DataMember]
        public Dictionary<string, FeederAuthentication> DictionaryAuthentication
        {
            // The property name differs from the backing field, which holds user name and password
            // entries. CountAuthenticationUsernamePasswords counts this same dictionary.
            get => _dictionaryAuthenticationUsernamePasswords;
            set => _dictionaryAuthenticationUsernamePasswords = value;
        }

        /// <summary>
        /// The DictionaryAuthenticationTokens.
        /// </summary>
        [CPMember(81, IsNullable = true)]
        [DataMember]
        public Dictionary<string, FeederAuthentication> DictionaryAuthenticationTokens
        {
            get => _dictionaryAuthenticationTokens;

            set
            {
                // A null input leaves the tokens dictionary null, not empty, and the Count
                // properties treat that as zero.
                Dictionary<string, FeederAuthentication> sortedDictionary = null;

                if (null != value)
                {
                    sortedDictionary = new Dictionary<string, FeederAuthentication>();

                    // Incoming keys are ignored, and each entry is stored again under its own
                    // AuthenticationAlias. Two entries with the same alias collapse into one, and
                    // the later one in enumeration order wins.
                    foreach (var pair in value)
                    {
                        var feederAuthenticationToken = pair.Value;

                        // Lookups by alias depend on this re-keying. A caller's dictionary keyed
                        // by something else is changed on assignment, so the dictionary read back
                        // can differ from the one assigned.
                        sortedDictionary[feederAuthenticationToken.AuthenticationAlias] = feederAuthenticationToken;
                    }
                }

                _dictionaryAuthenticationTokens = sortedDictionary;
            }
        }

        /// <summary>
        /// The DictionaryDivisionInsightIndicators.
        /// </summary>
        [CPMember(17, IsNullable = true)]
        [IgnoreDataMember]
        public Dictionary<string, int> DictionaryDivisionInsightIndicators
        {
            // A null dictionary counts as zero entries. Counts above 255 wrap when cast to byte in
            // an unchecked context, so 256 entries report 0.
            get => _dictionaryDivisionInsightIndicators;
            set => _dictionaryDivisionInsightIndicators = value;
        }

        /// <summary>
        /// The DictionaryDivisionInsightTracepoints.
        /// </summary>
        [CPMember(18, IsNullable = true)]
        [IgnoreDataMember]
        public Dictionary<string, int> DictionaryDivisionInsightTracepoints
        {
            get => _dictionaryDivisionInsightTracepoints;
            set => _dictionaryDivisionInsightTracepoints = value;
        }

        /// <summary>
        /// The DictionaryFileReferences.
        /// </summary>
        [CPMember(19, IsNullable = true)]
        [IgnoreDataMember]
        public Dictionary<string, FeederFileReference> DictionaryFileReferences
        {
            // Only CPMember key 19 carries this dictionary, because data contract serialization
            // ignores it. DictionaryFileData is the member that goes out under DataMember.
            get => _dictionaryFileReferences;
            set => _dictionaryFileReferences = value;
        }

        /// <summary>
        /// Gets or sets the FileReferences.
        /// </summary>
        [CPMember(72, IsNullable = true)]
        [DataMember]
        public Dictionary<int, FileReferenceData> DictionaryFileData
        {
            get => _dictionaryFileData;
            set => _dictionaryFileData = value;
        }

        /// <summary>
        /// The DivisionId.
        /// </summary>
        [CPMember(20)]
        [DataMember]
        public int DivisionId
        {
            // Unlike the parent id and parent type below, the division id is also sent under
            // DataMember.
            get => _divisionId;
            set => _divisionId = value;
        }

        /// <summary>
        /// The DivisionParentId.
        /// </summary>
        [CPMember(21)]
        [IgnoreDataMember]
        public long DivisionParentId
        {
            get => _divisionParentId;
            set => _divisionParentId = value;
        }

        /// <summary>
        /// The DivisionParentType.
        /// </summary>
        [CPMember(22)]
        [IgnoreDataMember]
        public AvailableObjectType DivisionParentType
        {
            get => _divisionParentType;
            set => _divisionParentType = value;
        }

        /// <summary>
        /// The DnsQueryTypeId.
        /// </summary>
        [CPMember(23, TypeOverride = typeof(AvailableDnsQueryType))]
        [DataMember]
        public ushort DnsQueryTypeId
        {
            // The raw id is what gets serialized. DnsQueryType reads it and maps zero to A.
            get => _dnsQueryTypeId;
            set => _dnsQueryTypeId = value;
        }

        /// <summary>
        /// The DnsQueryType.
        /// </summary>
        public AvailableDnsQueryType DnsQueryType
        {
            get
            {
                var availableDnsQueryType = AvailableDnsQueryType.A;

                // A zero id means unset and falls back to the A record type. Any non-zero id is
                // cast straight to the enum, so a value with no named member passes through
                // unchanged.
                if (0 < _dnsQueryTypeId)
                    availableDnsQueryType = (AvailableDnsQueryType) _dnsQueryTypeId;

                return availableDnsQueryType;
            }
        }

        /// <summary>
        /// The DoAllowTestSizeOverride.
        /// </summary>
        [IgnoreDataMember]
        public bool DoAllowTestSizeOverride
        {
            // Option flags like this one have no field of their own. They read and write single
            // bits in the shared test-flag set, so every Do option with a flag maps to exactly one
            // bit.
            get => HasTestFlag(AvailableTestFlag.AllowTestSizeOverride);
            set => SetTestFlag(AvailableTestFlag.AllowTestSizeOverride, value);
        }

        /// <summary>
        /// The DoApiRealTimeSummary.
        /// </summary>
        [IgnoreDataMember]
        public bool DoApiRealTimeSummary
        {
            // Monitor-type options are stored as bits in the monitor-type flags, which are kept
            // apart from the test flags used by the capture options.
            get => HasMonitorType(AvailableMonitorType.ApiRealTimeSummary);
            // Clearing the flag removes only the ApiRealTimeSummary bit. The URL and its format
            // type are left as they are.
            set => SetMonitorType(AvailableMonitorType.ApiRealTimeSummary, value);
        }

        /// <summary>
        /// The DoBgp.
        /// </summary>
        [IgnoreDataMember]
        public bool DoBgp
        {
            // The getter tests a whole set of BGP monitor-type bits, but the setter changes only
            // the Bgp bit. Assigning false can still read back true when another BGP bit is set.
            get => _monitorTypeBitFlags.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBgp);
            set => SetMonitorType(AvailableMonitorType.Bgp, value);
        }

        /// <summary>
        /// The DoBrowserChrome.
        /// </summary>
        [IgnoreDataMember]
        public bool DoBrowserChrome
        {
            get => HasMonitorType(AvailableMonitorType.BrowserChrome);
            set => SetMonitorType(AvailableMonitorType.BrowserChrome, value);
        }

        /// <summary>
        /// The DoBrowserIE.
        /// </summary>
        [IgnoreDataMember]
        public bool DoBrowserIE
        {
            get => HasMonitorType(AvailableMonitorType.BrowserIe);
            set => SetMonitorType(AvailableMonitorType.BrowserIe, value);
        }

        /// <summary>
        /// The DoBrowserMobile.
        /// </summary>
        [IgnoreDataMember]
        public bool DoBrowserMobile
        {
            get => HasMonitorType(AvailableMonitorType.BrowserMobileChrome);
            set => SetMonitorType(AvailableMonitorType.BrowserMobileChrome, value);
        }

        /// <summary>
        /// The DoBrowserFeoDesktop.
        /// </summary>
        [IgnoreDataMember]
        public bool DoBrowserFeoDesktop
        {
            get => HasMonitorType(AvailableMonitorType.BrowserFeoDesktop);
            set => SetMonitorType(AvailableMonitorType.BrowserFeoDesktop, value);
        }

        /// <summary>
        /// The DoCaptureResponseContent.
        /// </summary>
        [IgnoreDataMember]
        public bool DoCaptureResponseContent
        {
            get => HasTestFlag(AvailableTestFlag.CaptureResponseContent);
            set => SetTestFlag(AvailableTestFlag.CaptureResponseContent, value);
        }

        /// <summary>
        /// The DoCaptureResponseContentOnError.
        /// </summary>
        [IgnoreDataMember]
        public bool DoCaptureResponseContentOnError
        {
            get => HasTestFlag(AvailableTestFlag.CaptureResponseContentOnError);
            set => SetTestFlag(AvailableTestFlag.CaptureResponseContentOnError, value);
        }

        /// <summary>
        /// The DoCaptureResponseContentOnErrorPage.
        /// </summary>
        [IgnoreDataMember]
        public bool DoCaptureResponseContentOnErrorPage
        {
            get => HasTestFlag(AvailableTestFlag.CaptureResponseContentOnErrorPage);
            set => SetTestFlag(AvailableTestFlag.CaptureResponseContentOnErrorPage, value);
        }

        /// <summary>
        /// The DoCaptureCertificate.
        /// </summary>
        [IgnoreDataMember]
        public bool DoCaptureCertificate
        {
            get => HasTestFlag(AvailableTestFlag.CaptureCertificate);
            set => SetTestFlag(AvailableTestFlag.CaptureCertificate, value);
        }

        /// <summary>
        /// The DoCaptureHeaders.
        /// </summary>
        [IgnoreDataMember]
        public bool DoCaptureHeaders
        {
            get => HasTestFlag(AvailableTestFlag.CaptureHeaders);
            set => SetTestFlag(AvailableTestFlag.CaptureHeaders, value);
        }

        /// <summary>
        /// The DoCaptureHeadersOnError.
        /// </summary>
        [IgnoreDataMember]
        public bool DoCaptureHeadersOnError
        {
            get => HasTestFlag(AvailableTestFlag.CaptureHeadersOnError);
            set => SetTestFlag(AvailableTestFlag.CaptureHeadersOnError, value);
        }

        /// <summary>
        /// The DoCaptureHeadersOnErrorPage.
        /// </summary>
        [IgnoreDataMember]
        public bool DoCaptureHeadersOnErrorPage
        {
            get => HasTestFlag(AvailableTestFlag.CaptureHeadersOnErrorPage);
            set => SetTestFlag(AvailableTestFlag.CaptureHeadersOnErrorPage, value);
        }

        /// <summary>
        /// The DoCaptureSnapshotFilmStrip.
        /// </summary>
        [IgnoreDataMember]
        public bool DoCaptureSnapshotFilmStrip
        {
            get => HasTestFlag(AvailableTestFlag.CaptureSnapshotFilmStrip);
            set => SetTestFlag(AvailableTestFlag.CaptureSnapshotFilmStrip, value);
        }

        /// <summary>
        /// The DoCaptureSnapshotFinal.
        /// </summary>
        [IgnoreDataMember]
        public bool DoCaptureSnapshotFinal
        {
            get => HasTestFlag(AvailableTestFlag.CaptureSnapshotFinal);
            set => SetTestFlag(AvailableTestFlag.CaptureSnapshotFinal, value);
        }

        /// <summary>
        /// The DoCaptureSnapshotFinalOnError.
        /// </summary>
        [IgnoreDataMember]
        public bool DoCaptureSnapshotFinalOnError
        {
            get => HasTestFlag(AvailableTestFlag.CaptureSnapshotFinalOnError);
            set => SetTestFlag(AvailableTestFlag.CaptureSnapshotFinalOnError, value);
        }

        /// <summary>
        /// The DoCaptureSnapshotFinalOnErrorPage.
        /// </summary>
        [IgnoreDataMember]
        public bool DoCaptureSnapshotFinalOnErrorPage
        {
            get => HasTestFlag(AvailableTestFlag.CaptureSnapshotFinalOnErrorPage);
            set => SetTestFlag(AvailableTestFlag.CaptureSnapshotFinalOnErrorPage, value);
        }
        
        /// <summary>
        /// Gets or sets the chrome enable web security option.
        /// </summary>
        public bool DoChromeEnableWebSecurity
        {
            // This option has no IgnoreDataMember attribute, unlike the flag properties around it.
            // Data contract serializers may therefore emit it alongside the raw flags.
            get => HasTestFlag(AvailableTestFlag.ChromeEnableWebSecurity);
            set => SetTestFlag(AvailableTestFlag.ChromeEnableWebSecurity, value);
        }

        /// <summary>
        /// The DoCollectCookies.
        /// </summary>
        [IgnoreDataMember]
        public bool DoCollectCookies
        {
            get => HasTestFlag(AvailableTestFlag.CollectCookies);
            set => SetTestFlag(AvailableTestFlag.CollectCookies, value);
        }

        /// <summary>
        /// The DoContentZones.
        /// </summary>
        [IgnoreDataMember]
        public bool DoContentZones
        {
            get => HasTestFlag(AvailableTestFlag.PerformContentZones);
            set => SetTestFlag(AvailableTestFlag.PerformContentZones, value);
        }

        /// <summary>
        /// The DoDebugOnError.
        /// </summary>
        [IgnoreDataMember]
        public bool DoDebugOnError
        {
            // An HTML content test always reads false here, even when the stored DebugOnError flag
            // is set. The setter stores the flag unchanged, so the bit and the getter can
            // disagree.
            get => HasTestFlag(AvailableTestFlag.DebugOnError) && !IsHtmlContentTest;
            set => SetTestFlag(AvailableTestFlag.DebugOnError, value);
        }

        /// <summary>
        /// The DoDebugOnErrorDnsTrace.
        /// </summary>
        [IgnoreDataMember]
        public bool DoDebugOnErrorDnsTrace
        {
            // The extra DNS trace on error is only requested when the test is not itself a
            // DnsTrace test. This keeps the debug run from repeating the test's own measurement.
            get => DoDebugOnError && !HasMonitorType(AvailableMonitorType.DnsTrace);
        }

        /// <summary>
        /// The DoDebugOnErrorFirstChild.
        /// </summary>
        [IgnoreDataMember]
        public bool DoDebugOnErrorFirstChild
        {
            get => HasTestFlag(AvailableTestFlag.DebugOnErrorFirstChild);
            set => SetTestFlag(AvailableTestFlag.DebugOnErrorFirstChild, value);
        }

        /// <summary>
        /// The DoDebugOnErrorTraceRoute.
        /// </summary>
        [IgnoreDataMember]
        public bool DoDebugOnErrorTraceRoute
        {
            // The same rule applies to trace routes. A TraceRoute test gets no additional trace
            // route on error, and the value also inherits the HTML-content exclusion from
            // DoDebugOnError.
            get => DoDebugOnError && !HasMonitorType(AvailableMonitorType.TraceRoute);
        }

        /// <summary>
        /// Gets or sets the DoDisableCertificateRevocationCheck option.
        /// </summary>
        [IgnoreDataMember]
        public bool DoDisableCertificateRevocationCheck
        {
            // A true value turns revocation checking off, so the default, a cleared bit, keeps the
            // check.
            get => HasTestFlag(AvailableTestFlag.CertificateRevocationCheckDisabled);
            set => SetTestFlag(AvailableTestFlag.CertificateRevocationCheckDisabled, value);
        }

        /// <summary>
        /// Gets or sets the DoDisablePARISTraceRoute option.
        /// </summary>
        [IgnoreDataMember]
        public bool DoDisableParisTraceRoute
        {
            // The stored bit means disabled, so true turns Paris trace routes off. A cleared flag
            // leaves them on.
            get => HasTestFlag(AvailableTestFlag.PerformParisTraceRouteDisabled);
            set => SetTestFlag(AvailableTestFlag.PerformParisTraceRouteDisabled, value);
        }

        /// <summary>
        /// Gets or sets the DoDiscoverPathMtu option.
        /// </summary>
        [IgnoreDataMember]
        public bool DoDiscoverPathMtu
        {
            get => HasTestFlag(AvailableTestFlag.CaptureNetworkPathMtu);
            set => SetTestFlag(AvailableTestFlag.CaptureNetworkPathMtu, value);
        }

        /// <summary>
        /// Gets or sets the DoEnableSpdy option.
        /// </summary>
        [IgnoreDataMember]
        public bool DoEnableSpdy
        {
            get => HasTestFlag(AvailableTestFlag.EnableSpdy);
            set => SetTestFlag(AvailableTestFlag.EnableSpdy, value);
        }
        #endregion CAPTURES
    }
}
