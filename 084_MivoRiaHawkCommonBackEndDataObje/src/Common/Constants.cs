namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	/// <summary>
	/// Refer to Constants.cs in the Frontend project.
	/// This class is supposed to be a subset of Constants.cs.
	/// </summary>
	public class Constants
	{
		/// <summary>
		/// The default capture snapshot film strip frequency
		/// </summary>
		public const uint DefaultCaptureSnapshotFilmStripFreq = 5;

		public const int Int32_Zero = 0;
		public const int Capacity1001 = 1001;
		public const int SECONDS_24_HOURS = 24 * 60 * 60;
		public const long Int64_Zero = 0;

		/// <summary>
		/// Error codes set on a metric: none, and the content failures an alert treated as a page failure turns into
		/// </summary>
		public const ushort ErrorCode_None = 0;
		public const ushort ErrorCode_GeneralServerErrorsPageContentFailure = (ushort)MivoRia.Common.Interfaces.Core.WinHttpErrorCode.WINHTTP_ERROR_PAGE_Invalid;
		public const ushort ErrorCode_GeneralServerErrorsObjectContentFailure = (ushort)MivoRia.Common.Interfaces.Core.WinHttpErrorCode.CONTENT_MD5_MATCH_FAILURE;

		/// <summary>
		/// The default maximum download bytes
		/// </summary>
		public const int DefaultMaxDownloadBytes = 0;

		/// <summary>
		/// The json key actual runtime
		/// </summary>
		public const string JsonKeyActualRuntime = "AR";

		/// <summary>
		/// The json key actual runtime span offset
		/// </summary>
		public const string JsonKeyActualRuntimeSpanOffset = "ARTS";

		/// <summary>
		/// The JSON key additional configuration data
		/// </summary>
		public const string JsonKeyAdditionalConfigurationData = "ACD";

		/// <summary>
		/// The JSON key API real time post URL
		/// </summary>
		public const string JsonKeyApiPostUrlRealTime = "UR";

		/// <summary>
		/// The json key API real time post URL format type
		/// </summary>
		public const string JsonKeyApiPostUrlRealTimeFormatType = "URFT";

		/// <summary>
		/// The json key API real time post URL number of attempts before alert
		/// </summary>
		public const string JsonKeyApiPostUrlRealTimeNumOfAttemptsBeforeAlert = "NA";

		/// <summary>
		/// The json key API transaction script type
		/// </summary>
		public const string JsonKeyApiTransactionScriptType = "TST";

		/// <summary>
		/// The json key authentication method type identifier
		/// </summary>
		public const string JsonKeyAuthenticationMethodTypeId = "AM";

		/// <summary>
		/// The json key authentication password
		/// </summary>
		public const string JsonKeyAuthenticationPassword = "AP";

		/// <summary>
		/// DEPRECATED - Not in use. Used for encrypting Authentication password with a key. Earlier encryption was based on a combination of keys now it is on a single key
		/// </summary>
		public const string JsonKeyAuthenticationPasswordKey = "APK";

		/// <summary>
		/// The json key authentication username
		/// </summary>
		public const string JsonKeyAuthenticationUserName = "AU";

		/// <summary>
		/// The json key authentication username encrypted
		/// </summary>
		public const string JsonKeyAuthenticationUserNameEncrypted = "AUE";

		/// <summary>
		/// The JSON key bandwidth throttle settings
		/// </summary>
		public const string JsonKeyBandwidthThrottleSettings = "BTS";

		/// <summary>
		/// The json key capture snapshot filmStrip frequency
		/// </summary>
		public const string JsonKeyCaptureSnapshotFilmStripFreq = "CSFF";

		/// <summary>
		/// The json key certificate data
		/// </summary>
		public const string JsonKeyCertificateData = "CD";

		/// <summary>
		/// The json key certificate thumbprint
		/// </summary>
		public const string JsonKeyCertificateThumbprint = "CT";

		/// <summary>
		/// The json key continuous frequency MSEC
		/// </summary>
		public const string JsonKeyContinuousFrequencyMSec = "PI";

		/// <summary>
		/// The customized format data
		/// </summary>
		public const string JsonKeyCustomizedFormatData = "CFD";

		/// <summary>
		/// The customized format type
		/// </summary>
		public const string JsonKeyCustomizedFormatType = "CFT";

		/// <summary>
		/// The json key data authentications tokens
		/// </summary>
		public const string JsonKeyDictionaryAuthenticationTokens = "DAT";

		/// <summary>
		/// The json key data authentications
		/// </summary>
		public const string JsonKeyDictionaryAuthenticationUsernamePasswords = "DA";

		/// <summary>
		/// DEPRECATED - This is a v6 mistake.  To many small objects written for every SyntheticNodeTest non-null.  Should have used FileReferences instead.
		/// </summary>
		public const string JsonKeyDictionaryDivisionInsightIndicators = "DI";

		/// <summary>
		/// DEPRECATED - This is a v6 mistake.  To many small objects written for every SyntheticNodeTest non-null.
		/// </summary>
		public const string JsonKeyDictionaryDivisionInsightTracepoints = "DIT";

		/// <summary>
		/// The json key data file data
		/// </summary>
		public const string JsonKeyDictionaryFileData = "DFD";

		/// <summary>
		/// The json key data file references
		/// </summary>
		public const string JsonKeyDictionaryFileReferences = "DFR";

		#region Json Keys

		/// <summary>
		/// The JSON key division identifier
		/// </summary>
		public const string JsonKeyDivisionId = "DID";

		/// <summary>
		/// The JSON key parent division identifier
		/// </summary>
		public const string JsonKeyDivisionParentId = "PDI";

		/// <summary>
		/// The JSON key parent division type
		/// </summary>
		public const string JsonKeyDivisionParentType = "DPT";

		/// <summary>
		/// The json key DNS query type identifier
		/// </summary>
		public const string JsonKeyDnsQueryTypeId = "DQT";

		/// <summary>
		/// The JSON key emulated plus user agent string
		/// </summary>
		public const string JsonKeyEmulatedPlusUserAgentString = "EU";

		/// <summary>
		/// The json key expected runtime
		/// </summary>
		public const string JsonKeyExpectedRuntime = "ER";

		/// <summary>
		/// The json key FTP test bit flags
		/// </summary>
		public const string JsonKeyFtpTestBitFlags = "FTBF";

		/// <summary>
		/// The json key file test upload file size
		/// </summary>
		public const string JsonKeyFtpTestUploadFileSize = "TUFZ";

		/// <summary>
		/// The json key group number
		/// </summary>
		public const string JsonKeyGroupNumber = "GN";

		/// <summary>
		/// The JSON key has encrypted user name
		/// </summary>
		public const string JsonKeyHasEncryptedUserName = "HEU";

		/// <summary>
		/// The json key http method type identifier
		/// </summary>
		public const string JsonKeyHttpMethodTypeId = "HM";

		/// <summary>
		/// The json key HTTP settings identifier
		/// </summary>
		public const string JsonKeyHttpSettingsId = "HSI";

		/// <summary>
		/// The json key instantaneous identifier
		/// </summary>
		public const string JsonKeyInstantaneousId = "IID";

		/// <summary>
		/// Indicator to determine whether the Self Zone Pattern is in regex Format or exact match
		/// </summary>
		public const string JsonKeyIsSelfZonePatternInRegexFormat = "ISZP";

		/// <summary>
		/// Indicator to determine whether we need to use CloudStorageOverride Object of the SyntheticNodeTest or the Monitor.
		/// Default value is false and in that case we will get CloudStorageOverride  from the monitor. If true we will get 
		/// the StorageCloudPrimaryServiceType and StorageCloudSecondaryServiceType set on the SyntheticNodeTest object.
		/// </summary>
		public const string JsonKeyIsUsingCloudStorageOverride = "IUSO";

		/// <summary>
		/// The json key alert group items
		/// </summary>
		public const string JsonKeyListAlertGroupItems = "LAGI";

		/// <summary>
		/// The json key list API real time summary alert group items
		/// </summary>
		public const string JsonKeyListApiRealTimeSummaryAlertGroupItems = "LAGIARTI";

		/// <summary>
		/// The JSON key the list API real time summary request headers
		/// </summary>
		public const string JsonKeyListApiRealTimeSummaryRequestHeaders = "LRHRTS";

		/// <summary>
		/// The json key custom test data elements
		/// </summary>
		public const string JsonKeyListCustomTestDataElements = "CTDI";

		/// <summary>
		/// The json key node to node information list
		/// </summary>
		public const string JsonKeyListNodeToNodeInfo = "NTN";

		/// <summary>
		/// The json key labels
		/// </summary>
		public const string JsonKeyListLabels = "LBI";

		/// <summary>
		/// The json key proxy configs
		/// </summary>
		public const string JsonKeyListProxyConfigs = "PC";

		/// <summary>
		/// The json key request headers
		/// </summary>
		public const string JsonKeyListRequestHeaders = "LRH";

		/// <summary>
		/// The json key maximum downloads bytes
		/// </summary>
		public const string JsonKeyMaxDownloadBytes = "MDB";

		/// <summary>
		/// The json key maximum step runtime seconds override
		/// </summary>
		public const string JsonKeyMaxStepRuntimeSecOverride = "XS";

		/// <summary>
		/// The JSON key mini HAR log
		/// </summary>
		public const string JsonKeyMiniHarLog = "MNHL";

		/// <summary>
		/// The json key monitor type bit flags
		/// </summary>
		public const string JsonKeyMonitorTypeBitFlags = "MTBF";

		/// <summary>
		/// The json key monitor version
		/// </summary>
		public const string JsonKeyMonitorVersion = "MV";

		/// <summary>
		/// The json key monitor version identifier
		/// </summary>
		public const string JsonKeyMonitorVersionId = "MVI";

		/// <summary>
		/// The json key monitor version type
		/// </summary>
		public const string JsonKeyMonitorVersionType = "MVT";

		/// <summary>
		/// The JSON key node to node
		/// </summary>
		public const string JsonKeyNodeToNode = "NTI";

		/// <summary>
		/// The json key ping attempts
		/// </summary>
		public const string JsonKeyPingAttempts = "PA";

		/// <summary>
		/// The json key ping buffer size
		/// </summary>
		public const string JsonKeyPingBufferSize = "PBS";

		/// <summary>
		/// The json key ping override
		/// </summary>
		public const string JsonKeyPingOverride = "PO";

		/// <summary>
		/// The JSON key public key thumbprint
		/// </summary>
		public const string JsonKeyPublicKeyThumbprint = "PUBK";

		/// <summary>
		/// The JSON key publish message
		/// </summary>
		public const string JsonKeyPublishMessage = "PM";

		/// <summary>
		/// The JSON key publish topic
		/// </summary>
		public const string JsonKeyPublishTopic = "PT";

		/// <summary>
		/// The json key report window time
		/// </summary>
		public const string JsonKeyReportWindowTime = "RWT";

		/// <summary>
		/// The json key request post data
		/// </summary>
		public const string JsonKeyRequestPostData = "POD";

		/// <summary>
		/// The json key request post data format type
		/// </summary>
		public const string JsonKeyRequestPostDataFormatType = "DFT";

		/// <summary>
		/// The json key run minutes frequency
		/// </summary>
		public const string JsonKeyRunMinutesFrequency = "RMF";

		/// <summary>
		/// The json key self zone pattern
		/// </summary>
		public const string JsonKeySelfZonePattern = "SZP";

		/// <summary>
		/// The json key self zone regex flags
		/// </summary>
		public const string JsonKeySelfZoneRegexFlags = "SZRF";

		/// <summary>
		/// The json key service subscribe topic
		/// </summary>
		public const string JsonKeySubscribeTopic = "ST";

		/// <summary>
		/// The json key synthetic location identifier
		/// </summary>
		public const string JsonKeySyntheticLocationId = "SLI";

		/// <summary>
		/// The json key test bit flags
		/// </summary>
		public const string JsonKeyTestBitFlags = "TBF";

		/// <summary>
		/// The json key test identifier
		/// </summary>
		public const string JsonKeyTestId = "ID"; // DO NOT CHANGE THIS KEY!! This lowers uploaded config size

		/// <summary>
		/// The json key test name identifier
		/// </summary>
		public const string JsonKeyTestName = "TN";

		/// <summary>
		/// The json key test transaction script type
		/// </summary>
		public const string JsonKeyTestTransactionScriptType = "STC";

		/// <summary>
		/// The json key test type identifier
		/// </summary>
		public const string JsonKeyTestTypeId = "TI";

		/// <summary>
		/// The json key test version
		/// </summary>
		public const string JsonKeyTestVersion = "TV";

		/// <summary>
		/// The JSON key URL
		/// </summary>
		public const string JsonKeyUrl = "U"; // DO NOT CHANGE THIS KEY!! This lowers uploaded config size

		/// <summary>
		/// The json key wait for no request override
		/// </summary>
		public const string JsonKeyWaitForNoRequestOverride = "WS";

		/// <summary>
		/// The json key miniature height
		/// </summary>
		public const string JsonKeyHeight = "H";

		/// <summary>
		/// The json key miniature width
		/// </summary>
		public const string JsonKeyWidth = "W";

		/// <summary>
		/// DNS query attempts
		/// </summary>
		public const string JsonKeyDnsQueryAttempts = "DNSQA";

		/// <summary>
		/// DNS query timeout
		/// </summary>
		public const string JsonKeyDnsQueryTimeout = "DQTO";

		/// <summary>
		/// The DSCP value
		/// </summary>
		public const string JsonKeyDscpValue = "DSCPV";

		/// <summary>
		/// The ecn value
		/// </summary>
		public const string JsonKeyEcnValue = "ECNV";

		/// <summary>
		/// The last hop probe count
		/// </summary>
		public const string JsonKeyLastHopProbeCount = "LHPC";

		/// <summary>
		/// The pings per hop
		/// </summary>
		public const string JsonKeyPingsPerHop = "PPH";

		/// <summary>
		/// The playback time
		/// </summary>
		public const string JsonKeyPlaybackTime = "PT";

		/// <summary>
		/// The threshold for continuous failing hops
		/// </summary>
		public const string JsonKeyThresholdForContinuousFailingHops = "TFCFH";

		/// <summary>
		/// The json size v5
		/// </summary>
		public const int JsonSizeV5 = 5;
		#endregion
	}
}
