/*
 * Declares static limits, precompiled regexes and a long table of RandomizeParameter generators
 * that set the range or pattern for each field of a SyntheticNodeTest when one is filled with
 * random values. It also holds a few static switches, per-instance defaults and mostly read-only
 * properties. Most properties are thin getters over private fields that this file reads but never
 * writes, so their values depend on whatever code fills those fields. DisplayTestTypeToUse and
 * HttpMethodTypeString compute their answer on every read. Static initializers that read other
 * static limits depend on being declared below them in this file.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Utility.HelperFunctions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.StringHelpers;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Utility.Constants;
using System.Collections.Generic;
using System.Linq;
#nullable enable
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest :
        BaseVersionedData,
        ICloneable,
        IComparable<SyntheticNodeTest>,
        IDataValidator,
        IEquatable<SyntheticNodeTest>,
        IInstantTestDefinition,
        IJsonReaderWriter,
        IJsonReader,
        IJsonWriter,
        IJsonRequestReader,
        IJsonReaderWriterByteDictionary,
        IJsonReaderByteDictionary,
        IJsonWriterByteDictionary,
        IKey,
        IRandomize
    {
        /// <summary>
        /// Public, so code outside the class can read the same limit object that bounds
        /// RandomizeFtpTestUploadFileSize. All three literals fit in an int, so the (int) casts at
        /// that generator lose nothing.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits FtpTestUploadFileSizeLimits =
            ConfigParameterIntegerLimits_Consolidated.GetConfigParameterIntegerLimits(10485760, 524288000, 104857600);

        /// <summary>
        /// A second limit set with the same middle argument as FtpTestUploadFileSizeLimits but 0
        /// for the first and last arguments. Nothing in this file reads it.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits FtpTestUploadFileSizeLimitsForIgnoreFileSizeLimits =
            ConfigParameterIntegerLimits_Consolidated.GetConfigParameterIntegerLimits(0, 524288000, 0);

        /// <summary>
        /// Read by RandomizeCaptureSnapshotFilmStripFreq and by both instance fields that seed the
        /// film-strip frequency. Static initializers in one file run in textual order, so this
        /// declaration must stay above all of them.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits SnapshotFilmStripFreqLimits =
            ConfigParameterIntegerLimits_Consolidated.GetConfigParameterIntegerLimits(100, 60000, 1000);

        /// <summary>
        /// Matches any run of one or more whitespace characters, so "a  \t b" splits into "a" and
        /// "b" with no empty entries in between.
        /// </summary>
        private static readonly Regex RegexRequestKeyValueSeparatorSpace = new Regex(@"\s+");
        /// <summary>
        /// Matches a colon plus any whitespace after it. "Key:   value" is cut at the colon and the
        /// trailing spaces go with it, while spaces before the colon are kept.
        /// </summary>
        private static readonly Regex RegexRequestKeyValueSeparatorColon = new Regex(@":\s*");
        /// <summary>
        /// Anchored at the start. It matches "Header=" or "BlockRequest=" either bare or led by a
        /// single hyphen, so "-Header=x" matches but " Header=x" and "xHeader=" do not.
        /// </summary>
        private static readonly Regex RegexSetHeaderRequestBlock = new Regex(@"(^|^-)(Header|BlockRequest)=");

        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameterByte(0, 10);

        /// <summary>
        /// The upper bound multiplies MaxRequestRuntimeSec by 1000, giving a bound in thousandths
        /// of that unit. The lower bound of -5000 lets generated values fall below zero. Internal,
        /// so other types in the assembly can reuse it.
        /// </summary>
        internal static readonly RandomizeParameter RandomizeActualRuntime =
           new RandomizeParameterInt(-5000, MaxRequestRuntimeSec * 1000);

        /// <summary>
        /// Same upper bound as RandomizeActualRuntime, but the lower bound is -30 * 1000 = -30000,
        /// a wider negative range than the -5000 above.
        /// </summary>
        internal static readonly RandomizeParameter RandomizeActualRuntimeSpanOffset =
            new RandomizeParameterInt(-30 * 1000, MaxRequestRuntimeSec * 1000);

        /// <summary>
        /// The class \x20-\x7E covers every printable ASCII character from space to tilde, with no
        /// control characters. Matching strings run from 0 to 200 characters, so the empty string
        /// is valid.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAdditionalConfigurationData =
            new RandomizeParameterStringMatch(@"^[\x20-\x7E]{0,200}$");

        private static readonly RandomizeParameter RandomizeApiPostUrlRealTime =
            new RandomizeParameterString(0, 200);

        private static readonly RandomizeParameter RandomizeApiPostUrlRealTimeFormatType =
            new RandomizeParameterByte(byte.MinValue, byte.MaxValue);

        private static readonly RandomizeParameter RandomizeApiPostUrlRealTimeNumOfAttemptsBeforeAlert =
            new RandomizeParameterInt(0, int.MaxValue);

        private static readonly RandomizeParameter RandomizeAuthenticationMethodTypeId =
            new RandomizeParameterByte(0, 5);

        private static readonly RandomizeParameter RandomizeAuthenticationPassword =
            new RandomizeParameterStringMatch(@"^[\x20-\x7E]{0,200}$");

        private static readonly RandomizeParameter RandomizeAuthenticationUserName =
            new RandomizeParameterStringMatch(@"^[\x20-\x7E]{0,200}$");

        private static readonly RandomizeParameter RandomizeCaptureSnapshotFilmStripFreq =
            new RandomizeParameterShort(SnapshotFilmStripFreqLimits.Minimum, SnapshotFilmStripFreqLimits.Maximum);

        /// <summary>
        /// Same printable-ASCII class as the other text fields but with a much longer cap of 8000
        /// characters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCertificateData =
            new RandomizeParameterStringMatch(@"^[\x20-\x7E]{0,8000}$");

        /// <summary>
        /// Exactly 40 characters, each an uppercase hex digit. Lowercase letters and empty strings
        /// never match.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCertificateThumbprint =
            new RandomizeParameterStringMatch(@"^[0-9A-F]{40}$");

        private static readonly RandomizeParameter RandomizeContinuousFrequencyMSec =
            new RandomizeParameterInt(0, int.MaxValue);

        /// <summary>
        /// Each count generator from here through RandomizeCountRequestHeaders takes its upper
        /// bound from the MaxCount of its item type, so the generated count follows that type's own
        /// cap.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountAlertGroupItems =
            new RandomizeParameterByte(0, SyntheticNodeAlertGroupItem.MaxCount);

        private static readonly RandomizeParameter RandomizeCountApiRealTimeSummaryRequestHeaders =
            new RandomizeParameterByte(0, 10);

        private static readonly RandomizeParameter RandomizeCountApiRealTimeSummaryAlertGroupItems =
            new RandomizeParameterByte(0, 10);

        private static readonly RandomizeParameter RandomizeCountAuthenticationTokens =
            new RandomizeParameterByte(0, 5);

        private static readonly RandomizeParameter RandomizeCountAuthenticationUsernamePasswords =
            new RandomizeParameterByte(0, 5);

        private static readonly RandomizeParameter RandomizeCountCustomTestDataElements =
            new RandomizeParameterByte(0, SyntheticNodeCustomTestData.MaxCount);

        private static readonly RandomizeParameter RandomizeCountDivisionInsightIndicators =
            new RandomizeParameterByte(0, InsightIndicatorItem.MaxCount);

        private static readonly RandomizeParameter RandomizeCountDivisionInsightTracepoints =
            new RandomizeParameterByte(0, DivisionInsightTracepointItem.MaxCount);

        private static readonly RandomizeParameter RandomizeCountFileReferences =
            new RandomizeParameterByte(0, SyntheticNodeFileReference.MaxCount);

        private static readonly RandomizeParameter RandomizeCountFileData =
            new RandomizeParameterByte(0, SyntheticNodeFileData.MaxCount);

        /// <summary>
        /// C# integer division truncates, so a MaxCount of 9 would give an upper bound of 4.
        /// Internal, unlike most of its neighbours.
        /// </summary>
        internal static readonly RandomizeParameter RandomizeCountNodeToNodeInfo =
            new RandomizeParameterByte(0, SyntheticNodeResult.MaxCount/2);

        private static readonly RandomizeParameter RandomizeCountRequestHeaders =
            new RandomizeParameterByte(0, SyntheticNodeRequestHeader.MaxCount);

        /// <summary>
        /// Without RegexOptions.Singleline the dot excludes a newline, so these strings are
        /// single-line. The length runs from 0 to 10000.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCustomizedFormatData =
            new RandomizeParameterStringMatch(@"^.{0,10000}$");

        private static readonly RandomizeParameter RandomizeCustomizedFormatType =
            new RandomizeParameterByte(0, byte.MaxValue);

        /// <summary>
        /// The upper bound is read from SyntheticUtility when the static fields are first
        /// initialized, so it follows that value rather than a literal.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDisplayTestType =
            new RandomizeParameterByte(0, SyntheticUtility.NumberOfAvailableDisplayTestTypes);

        private static readonly RandomizeParameter RandomizeDivisionIdModulo =
            new RandomizeParameterByte(0, 9);

        private static readonly RandomizeParameter RandomizeDivisionParentId =
            new RandomizeParameterInt(0, int.MaxValue);

        private static readonly RandomizeParameter RandomizeDivisionParentType =
            new RandomizeParameterByte(0, 5);

        /// <summary>
        /// The DNS attempt, timeout and query-type generators start at 1, so none of them yields
        /// zero. Each takes its upper bound from a SyntheticNodeDnsQuery constant.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDnsQueryAttempts =
            new RandomizeParameterByte(1, SyntheticNodeDnsQuery.DnsQueryAttemptsMax);

        private static readonly RandomizeParameter RandomizeDnsQueryTimeout =
            new RandomizeParameterInt(1, SyntheticNodeDnsQuery.DnsQueryTimeoutMaxMs);

        private static readonly RandomizeParameter RandomizeDnsQueryTypeId =
            new RandomizeParameterShort(1, SyntheticNodeDnsQuery.DnsQueryTypeMax);

        private static readonly RandomizeParameter RandomizeDscpValue =
            new RandomizeParameterByte(0, TracePathHop.MaxDscpValue);

        private static readonly RandomizeParameter RandomizeEcnValue =
            new RandomizeParameterByte(0, TracePathHop.MaxEcnValue);

        private static readonly RandomizeParameter RandomizeEmulatedPlusUserAgentTypeId =
            new RandomizeParameterByte(0, 5);

        private static readonly RandomizeParameter RandomizeEmulatedPlusUserAgentString =
            new RandomizeParameterStringMatch(@"^[\x20-\x7E]{0,900}$");

        private static readonly RandomizeParameter RandomizeExpectedRuntime =
            new RandomizeParameterInt(1, int.MaxValue);

        /// <summary>
        /// Generated as a long between 0 and 7. The test-level flags further down use 0 to 11.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFtpTestBitFlags =
            new RandomizeParameterLong(0, 7);

        /// <summary>
        /// Reads FtpTestUploadFileSizeLimits, which is declared above, so its limits are already
        /// set when this line runs.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFtpTestUploadFileSize =
            new RandomizeParameterInt((int) FtpTestUploadFileSizeLimits.Minimum, (int) FtpTestUploadFileSizeLimits.Maximum);

        /// <summary>
        /// The Has* generators differ only in their trueFalseOdds argument, for example 15 here, 50
        /// for most others, 10 for ping override and certificate flags, and 95 for request post
        /// data.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasBandwidthThrottleSettings =
            new RandomizeParameterBool(trueFalseOdds: 15);

        private static readonly RandomizeParameter RandomizeHasDisplayTestType =
            new RandomizeParameterBool(trueFalseOdds: 50);

        private static readonly RandomizeParameter RandomizeHasDnsQueryAttempts =
            new RandomizeParameterBool(trueFalseOdds: 50);

        private static readonly RandomizeParameter RandomizeHasDnsQueryTimeout =
            new RandomizeParameterBool(trueFalseOdds: 50);

        private static readonly RandomizeParameter RandomizeHasDscpValue =
            new RandomizeParameterBool(trueFalseOdds: 50);

        private static readonly RandomizeParameter RandomizeHasEcnValue =
            new RandomizeParameterBool(trueFalseOdds: 50);

        private static readonly RandomizeParameter RandomizeHasMiniHarLog =
            new RandomizeParameterBool(trueFalseOdds: 50);

        private static readonly RandomizeParameter RandomizeHasPingOverride =
            new RandomizeParameterBool(trueFalseOdds: 10);

        private static readonly RandomizeParameter RandomizeHasRequestPostData =
            new RandomizeParameterBool(trueFalseOdds: 95);

        private static readonly RandomizeParameter RandomizeHasCertificateData =
            new RandomizeParameterBool(trueFalseOdds: 10);

        private static readonly RandomizeParameter RandomizeHasCertificateThumbprint =
            new RandomizeParameterBool(trueFalseOdds: 10);

        private static readonly RandomizeParameter RandomizeHasPublicKeyThumbprint =
            new RandomizeParameterBool(trueFalseOdds: 10);

        /// <summary>
        /// Height, Id and Width span the full int range, so negative values and int.MinValue are
        /// produced too.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHeight =
            new RandomizeParameterInt(int.MinValue, int.MaxValue);

        private static readonly RandomizeParameter RandomizeHttpSettingsId =
            new RandomizeParameterByte(byte.MinValue, byte.MaxValue);

        private static readonly RandomizeParameter RandomizeId =
            new RandomizeParameterInt(int.MinValue, int.MaxValue);

        /// <summary>
        /// Fixed-length strings: insight ids are always 8 characters and tokens always 36.
        /// </summary>
        private static readonly RandomizeParameter RandomizeInsightId =
            new RandomizeParameterString(8, 8);

        private static readonly RandomizeParameter RandomizeInsightToken =
            new RandomizeParameterString(36, 36);

        private static readonly RandomizeParameter RandomizeInstantaneousIdModulo =
            new RandomizeParameterByte(0, 9);

        private static readonly RandomizeParameter RandomizeIsSelfZonePatternInRegexFormat =
            new RandomizeParameterBool(trueFalseOdds: 50);

        private static readonly RandomizeParameter RandomizeIsUsingCloudStorage =
            new RandomizeParameterBool(trueFalseOdds: 10);

        /// <summary>
        /// Both this and RandomizePingAttempts start at 1, so a generated count is never zero.
        /// </summary>
        private static readonly RandomizeParameter RandomizeLastHopProbeCount =
            new RandomizeParameterByte(1, byte.MaxValue);

        /// <summary>
        /// The lower bound of -1 sits just below zero. RandomizeThresholdForContinuousFailingHops,
        /// RandomizeWaitForNoRequestOverride and RandomizeRunMinutesFrequency share that floor.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMaxDownloadBytes =
            new RandomizeParameterInt(-1, int.MaxValue);

        /// <summary>
        /// The floor is 5, not 0, and the ceiling is MaxRequestRuntimeSec itself, with no factor of
        /// 1000 as in the runtime generators.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMaxStepRuntimeSecOverride =
            new RandomizeParameterInt(5, MaxRequestRuntimeSec);

        private static readonly RandomizeParameter RandomizeMonitorTypeId =
            new RandomizeParameterByte(0, 16);

        private static readonly RandomizeParameter RandomizeMonitorVersion =
            new RandomizeParameterInt(0, 6);

        private static readonly RandomizeParameter RandomizeMonitorVersionId =
            new RandomizeParameterInt(0, int.MaxValue);

        private static readonly RandomizeParameter RandomizeMonitorVersionTypeId =
            new RandomizeParameterByte(byte.MinValue, byte.MaxValue);

        private static readonly RandomizeParameter RandomizePingsPerHop =
            new RandomizeParameterByte(1, 50);

        private static readonly RandomizeParameter RandomizePingAttempts =
            new RandomizeParameterByte(1, byte.MaxValue);

        private static readonly RandomizeParameter RandomizePingBufferSize =
            new RandomizeParameterInt(0, int.MaxValue);

        private static readonly RandomizeParameter RandomizePingOverride =
            new RandomizeParameterString(1, 50);

		/// <summary>
		/// Must stay above RandomizePlaybackTime, which reads its Minimum and Maximum. Static
		/// initializers in one file run top to bottom, so moving it lower would leave the limits
		/// unset when the generator is built.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterDefaultPlaybackTimeSecLimits
			= ParameterDefaultPlaybackTimeSec.GetConfigParameterIntegerLimits();

        private static readonly RandomizeParameter RandomizePlaybackTime =
            new RandomizeParameterFloat(ParameterDefaultPlaybackTimeSecLimits.Minimum,
                ParameterDefaultPlaybackTimeSecLimits.Maximum);

        /// <summary>
        /// Allows only letters, digits, '+', '/' and '='. The star makes the empty string valid,
        /// and no length cap is set.
        /// </summary>
        private static readonly RandomizeParameter RandomizePublicKeyThumbprint =
            new RandomizeParameterStringMatch(@"^[A-Za-z0-9+/=]*$");

        /// <summary>
        /// At least one character, so an empty publish message never matches. Compare
        /// RandomizeSubscribeTopic, whose star quantifier allows an empty topic.
        /// </summary>
        private static readonly RandomizeParameter RandomizePublishMessage =
            new RandomizeParameterStringMatch(@"^.{1,10000}$");

        /// <summary>
        /// The explicit symbols and \w overlap with the printable-ASCII range \x20-\x7E. \w also
        /// admits non-ASCII word characters, and the length is 1 to 200.
        /// </summary>
        private static readonly RandomizeParameter RandomizePublishTopic =
            new RandomizeParameterStringMatch(@"^[#\$%\w/+.,:;=?@~()\x20-\x7E]{1,200}$");

        private static readonly RandomizeParameter RandomizeReportWindowTime5MinuteIntervalAgo =
            new RandomizeParameterInt(0, int.MaxValue);

        private static readonly RandomizeParameter RandomizeRequestPostData =
            new RandomizeParameterStringMatch(@"^.{0,500}$");

        private static readonly RandomizeParameter RandomizeRequestPostDataFormatType =
            new RandomizeParameterByte(byte.MinValue, byte.MaxValue);

        private static readonly RandomizeParameter RandomizeRunMinutesFrequency =
            new RandomizeParameterShort(-1, RunMinutes.MaxRunMinutesFrequency);

        private static readonly RandomizeParameter RandomizeSubscribeTopic =
            new RandomizeParameterStringMatch(@"^[#\$%\w/+.,:;=?@~()\x20-\x7E]*$");

        private static readonly RandomizeParameter RandomizeSyntheticLocationId =
            new RandomizeParameterInt(0, int.MaxValue);

        private static readonly RandomizeParameter RandomizeSelfZonePattern =
            new RandomizeParameterStringMatch(@"^[#\$%@+,;=?~\w\s.:/\(\)\-\x20-\x7E]{0,100}$");

        /// <summary>
        /// The upper bound is the byte value of one SelfZoneRegexFlags member, so the generated
        /// range follows the numeric value of that member.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSelfZoneRegexFlag =
            new RandomizeParameterByte(0, (byte) SelfZoneRegexFlags.IsAffectedBySpecifiedPrefixPathAndEnableCors);

        private static readonly RandomizeParameter RandomizeTestBitFlags =
            new RandomizeParameterLong(0, 11);

        private static readonly RandomizeParameter RandomizeTestName =
            new RandomizeParameterStringMatch(@"^[\x20-\x7E]{0,100}$");

        /// <summary>
        /// Bounded by the highest AvailableTestType id cast to byte. RandomizeDisplayTestType is
        /// bounded by a count from SyntheticUtility instead.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTestTypeId =
            new RandomizeParameterByte(0, (byte) AvailableTestType.MaxAvailableTestTypeId);

        private static readonly RandomizeParameter RandomizeThresholdForContinuousFailingHops =
            new RandomizeParameterInt(-1, int.MaxValue);

        /// <summary>
        /// Same character set as RandomizeSelfZonePattern but with a length of up to 2000, and \s
        /// lets whitespace of any kind through.
        /// </summary>
        private static readonly RandomizeParameter RandomizeUrl =
            new RandomizeParameterStringMatch(@"^[#\$%@+,;=?~\w\s.:/\(\)\-\x20-\x7E]{0,2000}$");

        private static readonly RandomizeParameter RandomizeWaitForNoRequestOverride = 
            new RandomizeParameterInt(-1, int.MaxValue); 

        private static readonly RandomizeParameter RandomizeWidth =
            new RandomizeParameterInt(int.MinValue, int.MaxValue);

        private static readonly RandomizeParameter RandomizeApiTransactionScriptType =
            new RandomizeParameterByte(byte.MinValue, byte.MaxValue);

        private static readonly RandomizeParameter RandomizeHasLabels =
            new RandomizeParameterBool(trueFalseOdds: 50);

        private static readonly RandomizeParameter RandomizeHasProxyConfigs =
            new RandomizeParameterBool(trueFalseOdds: 50);

        internal static EncryptUtility EncryptSymmetricRinjdael = new EncryptUtility(EncryptionMethodsSymmetric.Rijndael, "ENCRYPTION_KEY_PLACEHOLDER");

        /// <summary>
        /// Built once when the class is initialized, from a parameter defined outside this file.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterAlertTriggerRecentChangeThresholdSecondsLimits
            = ParameterAlertTriggerRecentChangeThresholdSeconds.GetConfigParameterIntegerLimits();


        /// <summary>
        /// These four statics are shared by every SyntheticNodeTest instance in the process, so
        /// setting one affects all of them. They start as false.
        /// </summary>
        private static bool _applyClientSettingsForCaptureSettings;
        private static bool _applyClientSettingsForMonitorTypes;
        private static bool _applyClientSettingsForNetworkTypes;
        private static bool _forceWifi;

        /// <summary>
        /// The default and the backing field start from the same DefaultInt cast to short. The
        /// default is readonly, so it keeps that value while the backing field may change.
        /// </summary>
        private readonly short DefaultCaptureSnapshotFilmStripFreq = (short) SnapshotFilmStripFreqLimits.DefaultInt;
        private short _captureSnapshotFilmStripFreq = (short) SnapshotFilmStripFreqLimits.DefaultInt;
        /// <summary>
        /// Each instance gets its own object, and because it is private only this class can lock on
        /// it. Locking on it serializes callers on one test, not across tests.
        /// </summary>
        private object _lockRequestHeaders = new object();

        /// <summary>
        /// The body is empty, but field and property initializers such as Retries = 0 and the
        /// film-strip defaults still run before it.
        /// </summary>
        public SyntheticNodeTest()
        {
        }

        #region Properties
        /// <summary>
        ///     The number of retries for this test.  This serves as the basis of the IASignal.Execution value used in
        ///     alert triggers and the alert message.
        ///     
        ///     While this field, in the past, had been used to actually to control how many retries were 
        ///     to be attempted at the monitor level (it was reset to 0 when no failures were detected), it should no longer
        ///     be used by the monitor to control the number of retries.  This field may be used in the future for retry/failure
        ///     purposes, but for now it is used merely for instrumentation in the Synthetic test services and backend, as well as
        ///     in the Synthetic alert trigger module.
        /// </summary>
        [IgnoreDataMember]
        public int Retries { get; set; } = 0;

        /// <summary>
        ///     Defines what type of test this object defines, as a way for the front-end to know it without further querying
        ///     or calculation.
        /// </summary>
        public AvailableDisplayTestType DisplayTestTypeToUse
        {
            // A DisplayTestType that is set wins. Otherwise the type is derived again on each read
            // from the monitor-type bit flags and the test type id, so changing either field
            // changes the result.
            get
            {
                // The null-coalescing operator tests only DisplayTestType. If it is null, the
                // two-step derivation first maps _monitorTypeBitFlags to a monitor type and then
                // pairs it with _testTypeId cast to AvailableTestType.
                return DisplayTestType ??
                       SyntheticUtility.GetDisplayTestType(
                           SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(_monitorTypeBitFlags),
                           (AvailableTestType) _testTypeId);
            }
        }

        /// <summary>
        ///     A dictionary of DnsOverrides, where the key is a host, the Value is an IP address.
        /// </summary>
        public IDictionary<string, string> DnsOverridesDictionary
        {
            // Returns the backing field itself rather than a copy, so entries a caller adds or
            // removes are seen by this test too.
            get { return _dictionaryDnsOverrides; }
        }

        /// <summary>
        ///     The list of regex+IP address Dns overrides.  Entries in this list occur after ACTUALLY issuing the DNS request
        ///     so that TraceProbe and Synthetic location reporting may reflect the IP Address that was retrieved to attempt
        ///     connection.
        /// </summary>
        public IList<KeyValuePair<Regex, string>> DnsPreparedRegexOverrides
        {
            // Also returns the backing list itself, so every holder of the reference sees the same
            // KeyValuePair entries.
            get { return _listDnsPreparedRegexOverrides; }
        }

        /// <summary>
        ///     Optional DNS resolver to override in a given request.
        /// </summary>
        public IPAddress DnsResolverOverride
        {
            // No setter is exposed, so callers can only read the resolver address held in the
            // backing field.
            get { return _dnsResolverOverride; }
        }

        /// <summary>
        ///     If any requests use a child host pattern, we need to pass request headers down - go ahead and do the work
        ///     to create a placeholder for this.
        /// </summary>
        public bool HasChildHostPatterns
        {
            // True as soon as the list object exists, even if it holds no headers. A null list is
            // the only case that gives false.
            get { return _listChildHostPatternRequestHeaders != null; }
        }

        /// <summary>
        ///     Whether any contained request has block request options.
        /// </summary>
        public bool HasRequestsWithBlock
        {
            // Exposes a cached flag rather than scanning requests on each read. It reflects the
            // field only as last set.
            get { return _hasRequestsWithBlock; }
        }

        /// <summary>
        ///     Whether any contained request has delay request options.
        /// </summary>
        public bool HasRequestsWithDelay
        {
            // Same pattern as HasRequestsWithBlock: a cached flag, not a scan.
            get { return _hasRequestsWithDelay; }
        }

        public byte MonitorGroupNumber { get; set; }

        /// <summary>
        ///     The HTTP method type string can't come down the wire, so we store a value that we CAN send down the
        ///     wire and resolve the string from it as we need to.
        /// </summary>
        public string HttpMethodTypeString
        {
            // Converts the stored id to its string on every read through GetHttpMethodTypeString,
            // so the id is the only value held.
            get { return GetHttpMethodTypeString(_httpMethodTypeId); }
        }

        /// <summary>
        ///     The backend performance test had a concept of the "InstantTestNode" record Id, which we want to
        ///     hoist to this level, particularly for the Synthetic test messages which display as an ongoing
        ///     livetrace.
        /// </summary>
        [IgnoreDataMember]
        public string InstantTestNodeIdentifier
        {
            // Plain pass-through to the backing field with no checks, so null and empty strings
            // are stored as given.
            get { return _instantTestNodeIdentifier; }
            set { _instantTestNodeIdentifier = value; }
        }

        /// <summary>
        ///     A read-only list of compiled self-zone regexes and their matching client equivalents.
        /// </summary>
        public List<RegexPair> ListSelfZoneRegexes
        {
            // Hands out the List object itself, so the property reference cannot be replaced but
            // the list contents can still be changed through it.
            get { return _listSelfZoneRegexes; }
        }

        /// <summary>
        ///     For those node test types whose StreamingResults and the streaming functionality can be leveraged, we
        ///     need to hold data specific to each response so that the streaming service can access it, and we need
        ///     to hold it here.
        /// </summary>
        public SyntheticNodeStreamingTestResultsData StreamingResultsData
        {
            // Pass-through accessors with no copy or null check, so the assigned object is shared
            // with whoever set it.
            get { return _streamingResultsData; }
            set { _streamingResultsData = value; }
        }
        #endregion
    }
}
