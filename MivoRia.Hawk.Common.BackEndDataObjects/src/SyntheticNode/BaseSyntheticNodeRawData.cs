using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Base of every synthetic node raw data record (the per-run summary written for the log server):
    /// error code, total time, address, URL, the Internet/stack-map services used, and the run flags.
    /// Subclasses add their protocol data and call the base for these common fields.
    /// </summary>
    public abstract class BaseSyntheticNodeRawData : BaseVersionedData, ICloneable, IEquatable<BaseSyntheticNodeRawData>, IRandomize, ISyntheticTestRawData
    {
        #region Constants

        public const byte CurrentVersionValueRaw = 1;
        public const string ClassName = "BaseSyntheticNodeRawData";
        /// <summary>First data-member order used by subclasses for their own members.</summary>
        public const int SyntheticNodeRawDataOrderStart = 100;
        /// <summary>A time at or below this is taken as "not measured".</summary>
        public const int KnownMSecZero = 0;

        protected const string JsonKeyTimings = "Timings";
        protected const string JsonKeyByteCounters = "Bytes";
        protected const string JsonKeyCounters = "Counters";
        protected const string JsonKeyJsErrors = "JsErrors";
        private const string JsonKeyRaw = "Raw";
        private const string JsonKeyErrorCode = "ErrorCode";
        private const string JsonKeyTotalTimeMSec = "TotalTimeMSec";
        private const string JsonKeyUrl = "Url";
        private const string JsonKeySslCertificateIssuer = "SslCertificateIssuer";
        private const string JsonKeyAddress = "Address";
        private const string JsonKeyFlags = "Flags";
        private const string JsonKeyInternetServices = "InternetServices";
        private const string JsonKeyStackMapServices = "StackMapServices";

        public const string RandomizeVersionRawKey = ClassName + ".Version";
        public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";
        public const string RandomizeTotalTimeMSecKey = ClassName + ".TotalTimeMSec";
        public const string RandomizeHasStackMapServicesKey = ClassName + ".HasStackMapServices";
        public const string RandomizeStackMapServicesCountKey = ClassName + ".StackMapServicesCount";
        public const string RandomizeStackMapServicesIdKey = ClassName + ".StackMapServicesId";

        private static readonly RandomizeParameter RandomizeVersionRaw = new RandomizeParameter(RandomizeVersionRawKey, CurrentVersionValueRaw);
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, 0, 0, 0, 0, 12002, 12007, 12029);
        private static readonly RandomizeParameter RandomizeTotalTimeMSec = new RandomizeParameter(RandomizeTotalTimeMSecKey, 1, 30000);
        public static readonly RandomizeParameter RandomizeHasStackMapServices = new RandomizeParameter(RandomizeHasStackMapServicesKey, 0, 0, 0, 1);
        public static readonly RandomizeParameter RandomizeStackMapServicesCount = new RandomizeParameter(RandomizeStackMapServicesCountKey, 1, 3);
        public static readonly RandomizeParameter RandomizeStackMapServicesId = new RandomizeParameter(RandomizeStackMapServicesIdKey, 1, 1000);

        /// <summary>
        /// These bit values are stored in the binary, JSON and XML forms. Renumbering them changes
        /// the meaning of stored flags, and a byte holds at most eight of them.
        /// </summary>
        [Flags]
        private enum RawFlags : byte
        {
            None = 0,
            HasVerifyOnError = 1,
            IsAdditionalMonitorType = 2,
            IsDestinationPing = 4,
            IsVerifyOnError = 8,
            IsDebugOnErrorData = 16,
            HasCookieCollections = 32
        }

        #endregion Constants

        #region Attributes

        private byte _versionRaw = CurrentVersionValueRaw;
        private string _url;
        /// <summary>
        /// Normally null exactly when the URL is null. SetUrlAndHash can store a hash next to a
        /// null URL.
        /// </summary>
        private ulong? _urlHashDJB2;
        private string _sslCertificateIssuer;
        /// <summary>
        /// These force flags affect only the JSON form. Neither the copy constructor nor Clear
        /// resets them.
        /// </summary>
        private bool _forceUrlSerialization;
        private bool _forceSslCertificateIssuerSerialization;
        /// <summary>
        /// Serialization, Equals, Clear and the copy constructor use this field directly. An
        /// override of SetInternetServicesUsed that stores elsewhere is not seen by them, while
        /// Update goes through the property.
        /// </summary>
        protected HashSet<short> _setInternetServicesUsed;

        #endregion Attributes

        #region Constructors

        protected BaseSyntheticNodeRawData()
        {
        }

        protected BaseSyntheticNodeRawData(BaseSyntheticNodeRawData copyFrom)
            : base(copyFrom)
        {
            if (copyFrom == null)
                return;

            _versionRaw = copyFrom._versionRaw;
            ErrorCode = copyFrom.ErrorCode;
            TotalTimeMSec = copyFrom.TotalTimeMSec;
            // The backing value is copied rather than the virtual AddressStruct, so a subclass
            // override of that property is not applied.
            AddressStructRaw = copyFrom.AddressStructRaw;
            _url = copyFrom._url;
            _urlHashDJB2 = copyFrom._urlHashDJB2;
            _sslCertificateIssuer = copyFrom._sslCertificateIssuer;
            ContentDataHashDJB2 = copyFrom.ContentDataHashDJB2;
            TransactionStepIndex = copyFrom.TransactionStepIndex;
            HasVerifyOnError = copyFrom.HasVerifyOnError;
            IsAdditionalMonitorType = copyFrom.IsAdditionalMonitorType;
            IsDestinationPing = copyFrom.IsDestinationPing;
            IsVerifyOnError = copyFrom.IsVerifyOnError;
            IsDebugOnErrorData = copyFrom.IsDebugOnErrorData;
            HasCookieCollections = copyFrom.HasCookieCollections;
            AllowHostCollectionStorage = copyFrom.AllowHostCollectionStorage;
            AllowContentZoneStorage = copyFrom.AllowContentZoneStorage;
            // The sets are copied so that changing the clone's set cannot change the source's.
            // AdditionalMonitorRawData is a class reference and is shared between the two.
            _setInternetServicesUsed = copyFrom._setInternetServicesUsed == null ? null : new HashSet<short>(copyFrom._setInternetServicesUsed);
            SetStackMapServicesUsed = copyFrom.SetStackMapServicesUsed == null ? null : new HashSet<int>(copyFrom.SetStackMapServicesUsed);
            MonitorRawData = copyFrom.MonitorRawData;
            AdditionalMonitorRawData = copyFrom.AdditionalMonitorRawData;
            IsReadFromBinary = copyFrom.IsReadFromBinary;
        }

        #endregion Constructors

        #region Properties

        public virtual byte JsonVersion => 1;
        public byte VersionRaw => _versionRaw;

        /// <summary>Error code of the run (0 = no error; WinHTTP or monitor-specific codes otherwise).</summary>
        public int ErrorCode { get; set; }
        public int TotalTimeMSec { get; set; }
        public ushort TransactionStepIndex { get; set; }
        public ulong ContentDataHashDJB2 { get; set; }

        /// <summary>True after the record was read from its binary form (some members are not stored there).</summary>
        public bool IsReadFromBinary { get; protected set; }

        public bool HasVerifyOnError { get; set; }
        public bool IsAdditionalMonitorType { get; set; }
        public bool IsDestinationPing { get; set; }
        public bool IsVerifyOnError { get; set; }
        public bool IsDebugOnErrorData { get; set; }
        public bool HasCookieCollections { get; set; }
        public bool? AllowHostCollectionStorage { get; set; }
        public bool? AllowContentZoneStorage { get; set; }

        /// <summary>The results the record is being built from; set only during Update/FinalizeRawData.</summary>
        public Results ResultsObject { get; set; }
        public SyntheticNodeMonitorRawData MonitorRawData { get; set; }
        /// <summary>The raw data of the test's additional monitor (e.g. the ping beside a page load).</summary>
        public BaseSyntheticNodeRawData AdditionalMonitorRawData { get; set; }
        public SyntheticNodeSummaryDataSettings SummaryDataSettings { get; private set; }

        public virtual HashSet<short> SetInternetServicesUsed
        {
            get => _setInternetServicesUsed;
            set => _setInternetServicesUsed = value;
        }

        public HashSet<int> SetStackMapServicesUsed { get; set; }

        protected IPAddressStruct? AddressStructRaw { get; set; }

        public virtual IPAddressStruct? AddressStruct { get => AddressStructRaw; set => AddressStructRaw = value; }
        public virtual IPAddressStruct? AddressStructFirstNonPrivateNetworkPrioritized => AddressStruct;

        /// <summary>
        /// Derived from ErrorCode on every read.
        /// </summary>
        public AvailableSyntheticErrorType ErrorType => SyntheticNodeWaterfallMetric.GetErrorType(ErrorCode);

        /// <summary>Error flags a subclass set explicitly; unset flags follow ErrorCode.</summary>
        private bool? _hasErrorAny, _hasErrorDns, _hasErrorConnection, _hasErrorSsl, _hasErrorNoResponse, _hasErrorResponse, _hasErrorTimeout, _hasErrorObjectContentSystem, _hasErrorTransaction, _hasErrorPageContent, _hasErrorOther, _hasErrorLoad, _hasErrorLoadObjects;
        /// <summary>
        /// Once a setter has been called, the flag no longer follows ErrorCode. The setters take
        /// bool, so they cannot bring it back, and Clear and the copy constructor do not reset
        /// these fields. A copy therefore derives its flags from ErrorCode.
        /// </summary>
        public bool HasErrorAny { get => _hasErrorAny ?? (ErrorCode != 0); set => _hasErrorAny = value; }
        public bool HasErrorDns { get => _hasErrorDns ?? (ErrorType == AvailableSyntheticErrorType.Dns); set => _hasErrorDns = value; }
        public bool HasErrorConnection { get => _hasErrorConnection ?? (ErrorType == AvailableSyntheticErrorType.Connection); set => _hasErrorConnection = value; }
        public bool HasErrorSsl { get => _hasErrorSsl ?? (ErrorType == AvailableSyntheticErrorType.Ssl); set => _hasErrorSsl = value; }
        public bool HasErrorNoResponse { get => _hasErrorNoResponse ?? (ErrorType == AvailableSyntheticErrorType.NoResponse); set => _hasErrorNoResponse = value; }
        public bool HasErrorResponse { get => _hasErrorResponse ?? (ErrorType == AvailableSyntheticErrorType.Response); set => _hasErrorResponse = value; }
        public bool HasErrorTimeout { get => _hasErrorTimeout ?? (ErrorType == AvailableSyntheticErrorType.Timeout); set => _hasErrorTimeout = value; }
        public bool HasErrorObjectContentSystem { get => _hasErrorObjectContentSystem ?? (ErrorType == AvailableSyntheticErrorType.ObjectContentSystem); set => _hasErrorObjectContentSystem = value; }
        public bool HasErrorTransaction { get => _hasErrorTransaction ?? (ErrorType == AvailableSyntheticErrorType.Transaction); set => _hasErrorTransaction = value; }
        public bool HasErrorPageContent { get => _hasErrorPageContent ?? (ErrorType == AvailableSyntheticErrorType.PageContent); set => _hasErrorPageContent = value; }
        public bool HasErrorOther { get => _hasErrorOther ?? (ErrorType == AvailableSyntheticErrorType.Other); set => _hasErrorOther = value; }
        public bool HasErrorDnsConnectSsl => HasErrorDns || HasErrorConnection || HasErrorSsl;
        public bool HasErrorDnsConnectSslNoResponse => HasErrorDnsConnectSsl || HasErrorNoResponse;
        /// <summary>The page did not load: any error other than content and object errors.</summary>
        public bool HasErrorLoad { get => _hasErrorLoad ?? (HasErrorAny && !HasErrorPageContent && !HasErrorObjectContentSystem); set => _hasErrorLoad = value; }
        public bool HasErrorLoadObjects { get => _hasErrorLoadObjects ?? (HasErrorObjectContentSystem); set => _hasErrorLoadObjects = value; }
        /// <summary>Which kind of error the page's objects (not the page itself) failed with; set by the subclasses that load objects.</summary>
        public bool HasErrorLoadObjectsDns { get; set; }
        public bool HasErrorLoadObjectsConnection { get; set; }
        public bool HasErrorLoadObjectsSsl { get; set; }
        public bool HasErrorLoadObjectsNoResponse { get; set; }
        public bool HasErrorLoadObjectsResponse { get; set; }
        public bool HasErrorLoadObjectsTimeout { get; set; }
        public bool HasErrorLoadObjectsSystemLimit { get; set; }
        public bool HasErrorLoadObjectsOther { get; set; }
        public bool HasCapturedHeaders { get; set; }
        public bool HasCapturedResponseContent { get; set; }
        public bool HasCapturedImageFinal { get; set; }
        public bool HasDebugOnError { get; set; }

        public virtual bool IsPageAvailable => !HasErrorLoad;
        /// <summary>
        /// In the base class there is no next step, so every record is the last.
        /// </summary>
        public virtual bool IsLastRecord => NextStepObject == null;
        public virtual bool IsLastRecordReachable => IsPageAvailable;
        public virtual BaseSyntheticNodeRawData NextStepObject => null;
        public virtual ushort? StepNameIndex => null;
        public virtual ulong? HashDJB2StepName => null;
        public virtual int? TotalLoadTimePageMSec => TotalTimeMSec;
        public virtual int TotalPageLoadTimeMSec => TotalTimeMSec;
        public virtual int DocumentCompleteOrTotalTimeMSec => TotalTimeMSec;
        public virtual byte CountScriptErrors { get; set; }
        public virtual bool AllowChildRequestData => false;
        public virtual double? ExpirationTimeInDays => null;

        /// <summary>
        /// The base record has no ping data: the setters discard values and the getters return 0 or
        /// null.
        /// </summary>
        public virtual ushort PingPacketsSent { get => 0; set { } }
        public virtual ushort PingPacketsSuccess { get => 0; set { } }
        public virtual float? PingPacketLossPct { get => null; set { } }
        public virtual int? PingRoundTripMSecAvg { get => null; set { } }

        public virtual SyntheticNodeCustomTestDataElementDimensionDictionaryRaw TracepointDictionary => null;
        public virtual SyntheticNodeContentZoneDictionary ContentZoneDictionary { get => null; protected set { } }
        public virtual SyntheticNodeHostCollectionHashDictionary HostCollectionHashDictionary { get => null; protected set { } }

        public virtual string Url
        {
            get => _url;
            set
            {
                _url = value;
                // The hash follows every URL change; a null URL gives a null hash.
                _urlHashDJB2 = value == null ? (ulong?)null : HashUtility.DJB2_64(value);
            }
        }

        public virtual ulong? UrlHashDJB2 => _urlHashDJB2;

        public string SslCertificateIssuer
        {
            get => _sslCertificateIssuer;
            set => _sslCertificateIssuer = value;
        }

        /// <summary>
        /// A null issuer gives 0, and the hash is computed on every read.
        /// </summary>
        public ulong SslCertificateIssuerHashDJB2 => _sslCertificateIssuer == null ? 0UL : HashUtility.DJB2_64(_sslCertificateIssuer);

        public DateTime ActualRuntimeUtc { get; set; }
        public short SyntheticLocationId { get; set; }
        public string MonitorVersion { get; set; }
        public string NodeAddress { get; set; }
        public bool HasDestinationPing { get; set; }
        /// <summary>True when the record changed since it was last stored.</summary>
        public bool IsDirty { get; set; }
        /// <summary>Ids of the alert group items this run triggered.</summary>
        public IDictionary<int, bool> DictionaryTriggeredAlertGroupItemIds { get; set; }

        /// <summary>Sets the URL and its stored hash (a null hash is computed from the URL).</summary>
        public void SetUrlAndHash(string url, ulong? urlHashDJB2)
        {
            Url = url;
            // Url must be assigned first, because its setter recomputes the hash. A null
            // urlHashDJB2 keeps that computed hash; a given one replaces it, even when the URL is
            // null.
            _urlHashDJB2 = urlHashDJB2 ?? _urlHashDJB2;
        }

        /// <summary>
        /// A new list on every call, so callers may change it freely.
        /// </summary>
        public virtual List<AvailableLightCustomReportNonDateKey> RegisteredDimensions => new List<AvailableLightCustomReportNonDateKey>();

        public virtual List<AvailablePartitionTestReportMetricType> RegisteredMetrics => new List<AvailablePartitionTestReportMetricType>();

        #endregion Properties

        #region Statics

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValueRaw, RandomizeVersionRawKey);
        }

        /// <summary>
        /// Nulls are skipped, and the result is null only when every value is null: (5, null, 7)
        /// gives 12, (null, null) gives null.
        /// </summary>
        public static int? GetSummedValue(params int?[] values)
        {
            int? sum = null;
            foreach (int? value in values)
            {
                if (value.HasValue)
                    sum = (sum ?? 0) + value.Value;
            }
            return sum;
        }

        /// <summary>Sum of the values, or null as soon as one of them is null.</summary>
        public static int? GetSummedValueWithNullCheck(params int?[] values)
        {
            // With no values the result is 0: (5, null, 7) gives null, () gives 0.
            int sum = 0;
            foreach (int? value in values)
            {
                if (!value.HasValue)
                    return null;
                sum += value.Value;
            }
            return sum;
        }

        /// <summary>The minute of a run time as dimension text.</summary>
        public static string FormatTimestamp(DateTime timestamp) => timestamp.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

        /// <summary>A host name as stored: trimmed, lower case, without the root dot; null when empty.</summary>
        public static string ValidateHostName(string hostName)
        {
            // All trailing dots go after trimming: " Example.COM. " becomes "example.com". A
            // whitespace-only or dot-only name gives null.
            string host = hostName?.Trim().TrimEnd('.');
            return string.IsNullOrEmpty(host) ? null : host.ToLowerInvariant();
        }

        /// <summary>Adds numerator/denominator to a ratio measurement; false for other measurements.</summary>
        public static bool AggregateRatioMeasurement(IMeasurement measurement, int numerator, int denominator)
        {
            if (measurement is RatioMeasurement ratio)
            {
                // Widened to long before aggregating.
                ratio.Aggregate((long)numerator, (long)denominator);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Missing values show as "-" in table cells; macros get an empty string instead.
        /// </summary>
        public static string MakeTdString(int? value) => value?.ToString(CultureInfo.InvariantCulture) ?? "-";
        public static string MakeTdString(long? value) => value?.ToString(CultureInfo.InvariantCulture) ?? "-";

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator whatever the thread culture.
        /// </summary>
        public static string HandleMacroValue(int? value) => value?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        public static string HandleMacroValue(long? value) => value?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        public static string HandleMacroValue(double? value) => value?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        public static string HandleMacroValue(string value) => value ?? string.Empty;

        public static string ValidatePathOrStepName(string value)
        {
            // A whitespace-only name gives null.
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        /// <summary>Counts one occurrence (value 1, or 0 when success is false) into a measurement.</summary>
        public static bool IncrementMeasurement(IMeasurement measurement, bool success)
        {
            if (measurement == null)
                return false;
            // A failure is aggregated as 0, not skipped.
            measurement.Aggregate(success ? 1L : 0L);
            return true;
        }

        /// <summary>Counts a number (packets sent, answers, ...) into a measurement; nothing when it is missing.</summary>
        public static bool IncrementMeasurement(IMeasurement measurement, long? value)
        {
            if (measurement == null || !value.HasValue)
                return false;
            measurement.Aggregate(value.Value);
            return true;
        }

        /// <summary>Adds a ratio (successful / total, as a percentage) to a measurement.</summary>
        public static bool AggregatePercentageMeasurement(IMeasurement measurement, int countSuccess, int countTotal)
        {
            // The guard avoids division by zero. Multiplying by 100.0 first keeps the division
            // floating point: 3 of 4 gives 75.0 instead of the integer result 0.
            if (measurement == null || countTotal <= 0)
                return false;
            measurement.Aggregate(100.0 * countSuccess / countTotal);
            return true;
        }

        public static bool AreErrorTypeDictionariesEqual<TKey, TValue>(IDictionary<TKey, TValue> a, IDictionary<TKey, TValue> b)
        {
            if (ReferenceEquals(a, b))
                return true;
            // A null dictionary equals an empty one. Once the counts match, a null side means both
            // are empty.
            if ((a?.Count ?? 0) != (b?.Count ?? 0))
                return false;
            if (a == null || b == null)
                return true;
            foreach (var pair in a)
            {
                // A key fails when it is missing, or when its values are neither Equals nor
                // element-wise equal as sequences. The sequence test is order-sensitive.
                if (!b.TryGetValue(pair.Key, out var other) || !Equals(pair.Value, other) &&
                    !(pair.Value is System.Collections.IEnumerable e1 && other is System.Collections.IEnumerable e2 && e1.Cast<object>().SequenceEqual(e2.Cast<object>())))
                    return false;
            }
            return true;
        }

        #endregion Statics

        #region Methods

        public abstract object Clone();

        public void ForceUrlSerialization() => _forceUrlSerialization = true;
        public void ForceSslCertificateIssuerSerialization() => _forceSslCertificateIssuerSerialization = true;

        public void AssignSummaryDataSettings(SyntheticNodeSummaryDataSettings settings)
        {
            SummaryDataSettings = settings;
        }

        /// <summary>Copies the common fields of a test run into this record.</summary>
        public virtual void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            if (data == null)
                return;
            ErrorCode = data.ErrorCode;
            TotalTimeMSec = data.TotalTimeMSec;
            SslCertificateIssuer = data.SslCertificateIssuer;
            // The sets are copied, so the record never shares the results' sets.
            SetInternetServicesUsed = data.SetInternetServicesUsed == null ? null : new HashSet<short>(data.SetInternetServicesUsed);
            SetStackMapServicesUsed = data.SetStackMapServicesUsed == null ? null : new HashSet<int>(data.SetStackMapServicesUsed);
        }

        /// <summary>Called once after Update, while ResultsObject is still set.</summary>
        public virtual void FinalizeRawData()
        {
        }

        public virtual void PrepareForCache()
        {
            // Drops the reference to the results so that the cached record does not hold them.
            ResultsObject = null;
        }

        /// <summary>A timeout in a later transaction step is reported on the step before it.</summary>
        protected void AdjustErrorCodeForTimeoutErrorInTransaction(BaseSyntheticNodeRawData nextStepRawData)
        {
            // Only a step without its own error takes over a timeout from the next step, so an
            // existing error code is never overwritten.
            if (nextStepRawData != null && ErrorCode == 0 && nextStepRawData.HasErrorTimeout)
                ErrorCode = nextStepRawData.ErrorCode;
        }

        public virtual BaseSyntheticNodeRawData GetTransactionStepRawData(ushort transactionStepIndex, BaseSyntheticNodeRawData prevData = null)
        {
            BaseSyntheticNodeRawData item = this;
            // Returns prevData when no step in the chain has the index.
            while (item != null && item.TransactionStepIndex != transactionStepIndex)
                item = item.NextStepObject;
            return item ?? prevData;
        }

        public virtual byte GetTransactionStepsCount(out byte successes)
        {
            byte count = 0;
            successes = 0;
            // The count is capped at 255 so the byte cannot wrap. For longer chains only the first
            // 255 steps are counted, including in successes.
            for (BaseSyntheticNodeRawData item = this; item != null && count < byte.MaxValue; item = item.NextStepObject)
            {
                count++;
                if (!item.HasErrorAny)
                    successes++;
            }
            return count;
        }

        public virtual IEnumerable<StackMapServiceData> GetStackMapServiceData()
        {
            return Enumerable.Empty<StackMapServiceData>();
        }

        /// <summary>"errorType:serviceId" pairs of the Internet services the run used, for error attribution.</summary>
        public virtual IEnumerable<string> GetErrorTypeToInternetServicesPairs()
        {
            if (_setInternetServicesUsed == null)
                yield break;
            foreach (short id in _setInternetServicesUsed)
                yield return ((byte)ErrorType).ToString(CultureInfo.InvariantCulture) + ":" + id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>"errorType:serviceId" pairs of an error-type-to-services dictionary.</summary>
        protected static IEnumerable<string> GetErrorTypeToInternetServicesPairs(IDictionary<AvailableSyntheticErrorType, HashSet<short>> dictionary)
        {
            foreach (KeyValuePair<AvailableSyntheticErrorType, HashSet<short>> pair in dictionary)
                foreach (short id in pair.Value ?? Enumerable.Empty<short>())
                    yield return ((byte)pair.Key).ToString(CultureInfo.InvariantCulture) + ":" + id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The services of every error type of an error-type-to-services dictionary.</summary>
        protected static HashSet<short> GetInternetServicesUsedDimensionValue(IDictionary<AvailableSyntheticErrorType, HashSet<short>> dictionary)
        {
            var result = new HashSet<short>();
            foreach (HashSet<short> services in dictionary.Values)
                if (services != null) result.UnionWith(services);
            return result;
        }

        public virtual object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            return null;
        }

        public virtual double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            return null;
        }

        public virtual bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? value = GetMetricValue(metricType, helperData);
            if (measurement == null || !value.HasValue)
                return false;
            measurement.Aggregate(value.Value);
            return true;
        }

        /// <summary>Adds a measured value to the measurement; null means "not measured" and adds nothing.</summary>
        public static bool AggregateMeasurement(IMeasurement measurement, long? value)
        {
            if (measurement == null || !value.HasValue)
                return false;
            measurement.Aggregate(value.Value);
            return true;
        }

        public static bool AggregateMeasurement(IMeasurement measurement, double? value)
        {
            if (measurement == null || !value.HasValue)
                return false;
            measurement.Aggregate(value.Value);
            return true;
        }

        public virtual bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            // Keywords match case-sensitively. errortype gives the enum name, not its number.
            switch (keyword)
            {
                case "errorcode": result = ErrorCode.ToString(CultureInfo.InvariantCulture); return true;
                case "errortype": result = ErrorType.ToString(); return true;
                case "totaltime": result = TotalTimeMSec.ToString(CultureInfo.InvariantCulture); return true;
                case "url": result = Url ?? string.Empty; return true;
                default: result = null; return false;
            }
        }

        /// <summary>
        /// Fields are cleared directly, bypassing virtual setters. The version, the explicitly set
        /// error flags, the Allow flags, the monitor data and the run metadata are left as they
        /// are.
        /// </summary>
        public virtual void Clear()
        {
            ErrorCode = 0;
            TotalTimeMSec = 0;
            TransactionStepIndex = 0;
            AddressStructRaw = null;
            _url = null;
            _urlHashDJB2 = null;
            _sslCertificateIssuer = null;
            ContentDataHashDJB2 = 0;
            HasVerifyOnError = IsAdditionalMonitorType = IsDestinationPing = IsVerifyOnError = IsDebugOnErrorData = HasCookieCollections = false;
            _setInternetServicesUsed = null;
            SetStackMapServicesUsed = null;
            IsReadFromBinary = false;
        }

        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            _versionRaw = RandomizeUtility.RandomByte(parameters, RandomizeVersionRaw);
            ErrorCode = RandomizeUtility.RandomInt(parameters, RandomizeErrorCode);
            TotalTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeTotalTimeMSec);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasStackMapServices))
            {
                int count = RandomizeUtility.RandomInt(parameters, RandomizeStackMapServicesCount);
                // Duplicate random ids collapse, so the set can hold fewer than count entries.
                SetStackMapServicesUsed = new HashSet<int>();
                for (int i = 0; i < count; i++)
                    SetStackMapServicesUsed.Add(RandomizeUtility.RandomInt(parameters, RandomizeStackMapServicesId));
            }
        }

        private RawFlags GetFlags()
        {
            RawFlags flags = RawFlags.None;
            if (HasVerifyOnError) flags |= RawFlags.HasVerifyOnError;
            if (IsAdditionalMonitorType) flags |= RawFlags.IsAdditionalMonitorType;
            if (IsDestinationPing) flags |= RawFlags.IsDestinationPing;
            if (IsVerifyOnError) flags |= RawFlags.IsVerifyOnError;
            if (IsDebugOnErrorData) flags |= RawFlags.IsDebugOnErrorData;
            if (HasCookieCollections) flags |= RawFlags.HasCookieCollections;
            return flags;
        }

        private void SetFlags(RawFlags flags)
        {
            // Bits that are not defined here are ignored when reading.
            HasVerifyOnError = flags.HasFlag(RawFlags.HasVerifyOnError);
            IsAdditionalMonitorType = flags.HasFlag(RawFlags.IsAdditionalMonitorType);
            IsDestinationPing = flags.HasFlag(RawFlags.IsDestinationPing);
            IsVerifyOnError = flags.HasFlag(RawFlags.IsVerifyOnError);
            IsDebugOnErrorData = flags.HasFlag(RawFlags.IsDebugOnErrorData);
            HasCookieCollections = flags.HasFlag(RawFlags.HasCookieCollections);
        }

        /// <summary>Binary form of the common fields, without the end-of-record marker.</summary>
        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            // The binary form is positional: ReadNoEndOfRecord must read the same fields in the
            // same order and with the same widths as written here. Adding, moving or resizing any
            // field breaks every record already stored.
            writer.Write(ValidateVersionForWriting(ref _versionRaw, CurrentVersionValueRaw));
            writer.Write(ErrorCode);
            writer.Write(TotalTimeMSec);
            writer.Write(TransactionStepIndex);
            writer.Write((byte)GetFlags());
            writer.Write(_url ?? string.Empty);
            writer.Write(_sslCertificateIssuer ?? string.Empty);
            writer.Write(AddressStructRaw.HasValue);
            if (AddressStructRaw.HasValue)
                AddressStructRaw.Value.Write(writer);
            // Service ids are shorts but share the int set writer; ReadNoEndOfRecord narrows them
            // back to short.
            WriteSet(writer, _setInternetServicesUsed?.Select(x => (int)x));
            WriteSet(writer, SetStackMapServicesUsed);
        }

        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            _versionRaw = ValidateVersionForReading(reader.ReadByte(), CurrentVersionValueRaw);
            ErrorCode = reader.ReadInt32();
            TotalTimeMSec = reader.ReadInt32();
            TransactionStepIndex = reader.ReadUInt16();
            SetFlags((RawFlags)reader.ReadByte());
            string url = reader.ReadString();
            // An empty string stands for null in the binary form, so an empty URL reads back as
            // null. Going through the Url setter recomputes the hash from the text, so a hash set
            // through SetUrlAndHash is not kept across a binary round trip.
            Url = url.Length == 0 ? null : url;
            string issuer = reader.ReadString();
            _sslCertificateIssuer = issuer.Length == 0 ? null : issuer;
            if (reader.ReadBoolean())
            {
                IPAddressStruct address = new IPAddressStruct();
                address.Read(reader);
                AddressStructRaw = address;
            }
            else
            {
                AddressStructRaw = null;
            }
            var services = ReadSet(reader);
            // Narrowed back from int; see WriteNoEndOfRecord.
            _setInternetServicesUsed = services == null ? null : new HashSet<short>(services.Select(x => (short)x));
            SetStackMapServicesUsed = ReadSet(reader);
            // Marks that this record was read from the binary form.
            IsReadFromBinary = true;
        }

        /// <summary>
        /// The base fields come first; Read must keep the same order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            WriteNoEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            ReadNoEndOfRecord(reader);
        }

        private static void WriteSet(BinaryWriter writer, IEnumerable<int> set)
        {
            var list = set?.ToList();
            // A count of -1 marks a null set, so null and an empty set survive the round trip as
            // different values. ReadSet takes any negative count as null.
            writer.Write(list?.Count ?? -1);
            if (list != null)
                foreach (int item in list)
                    writer.Write(item);
        }

        private static HashSet<int> ReadSet(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            // Any negative count means null.
            if (count < 0)
                return null;
            var set = new HashSet<int>();
            for (int i = 0; i < count; i++)
                set.Add(reader.ReadInt32());
            return set;
        }

        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);
            var raw = new Dictionary<string, JsonObject>
            {
                [JsonKeyErrorCode] = new JsonObject(ErrorCode),
                [JsonKeyTotalTimeMSec] = new JsonObject(TotalTimeMSec),
                [JsonKeyFlags] = new JsonObject((int)GetFlags())
            };
            // A null URL is left out of the JSON unless forced; when forced it is written as an
            // empty string.
            if (_url != null || _forceUrlSerialization)
                raw[JsonKeyUrl] = new JsonObject(_url ?? string.Empty);
            if (_sslCertificateIssuer != null || _forceSslCertificateIssuerSerialization)
                raw[JsonKeySslCertificateIssuer] = new JsonObject(_sslCertificateIssuer ?? string.Empty);
            if (AddressStructRaw.HasValue)
                raw[JsonKeyAddress] = new JsonObject(AddressStructRaw.Value.ToString());
            if (_setInternetServicesUsed != null)
                raw[JsonKeyInternetServices] = new JsonObject(string.Join(",", _setInternetServicesUsed));
            if (SetStackMapServicesUsed != null)
                raw[JsonKeyStackMapServices] = new JsonObject(string.Join(",", SetStackMapServicesUsed));
            dictionary[JsonKeyRaw] = new JsonObject(raw);
        }

        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);
            // A missing Raw entry leaves every field as it was; nothing is reset.
            if (dictionary == null || !dictionary.TryGetValue(JsonKeyRaw, out JsonObject rawObject) || rawObject == null)
                return;
            var raw = rawObject.DictionaryObject;
            // Missing keys read as 0, which also clears all flags.
            ErrorCode = (int)(GetJson(raw, JsonKeyErrorCode)?.IntegerObject ?? 0);
            TotalTimeMSec = (int)(GetJson(raw, JsonKeyTotalTimeMSec)?.IntegerObject ?? 0);
            SetFlags((RawFlags)(GetJson(raw, JsonKeyFlags)?.IntegerObject ?? 0));
            Url = GetJson(raw, JsonKeyUrl)?.StringObject;
            _sslCertificateIssuer = GetJson(raw, JsonKeySslCertificateIssuer)?.StringObject;
            string address = GetJson(raw, JsonKeyAddress)?.StringObject;
            // The round trip relies on the written address text parsing as an IP address.
            // Unparseable text gives null without an error.
            AddressStructRaw = address != null && System.Net.IPAddress.TryParse(address, out var ip) ? new IPAddressStruct(ip) : (IPAddressStruct?)null;
            // int.Parse throws on any non-numeric entry. Empty entries are skipped, so an empty
            // string gives an empty set, not null.
            _setInternetServicesUsed = ParseSet(GetJson(raw, JsonKeyInternetServices)?.StringObject)?.Select(x => (short)x).ToHashSet();
            SetStackMapServicesUsed = ParseSet(GetJson(raw, JsonKeyStackMapServices)?.StringObject);
        }

        /// <summary>The record's dictionary as one JSON object (how a step writes its next step).</summary>
        public void Write(out JsonObject writer)
        {
            var dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary);
            writer = new JsonObject(dictionary);
        }

        /// <summary>
        /// A null object is read as an empty dictionary, so only the base members are read and this
        /// record's fields keep their values.
        /// </summary>
        public void Read(JsonObject reader) => Read(reader?.DictionaryObject ?? new Dictionary<string, JsonObject>());

        private static bool SetEquals<T>(HashSet<T> a, HashSet<T> b)
        {
            // A null set and an empty set compare equal.
            return (a == null || a.Count == 0) ? (b == null || b.Count == 0) : (b != null && a.SetEquals(b));
        }

        private static JsonObject GetJson(IDictionary<string, JsonObject> dictionary, string key)
        {
            return dictionary != null && dictionary.TryGetValue(key, out JsonObject value) ? value : null;
        }

        private static HashSet<int> ParseSet(string text)
        {
            if (text == null)
                return null;
            return text.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToHashSet();
        }

        /// <summary>
        /// The XML form holds only error code, total time, flags, URL and issuer. Address, step
        /// index and the service sets are not written there.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);
            XmlElement raw = document.CreateElement(JsonKeyRaw);
            raw.SetAttribute(JsonKeyErrorCode, ErrorCode.ToString(CultureInfo.InvariantCulture));
            raw.SetAttribute(JsonKeyTotalTimeMSec, TotalTimeMSec.ToString(CultureInfo.InvariantCulture));
            raw.SetAttribute(JsonKeyFlags, ((int)GetFlags()).ToString(CultureInfo.InvariantCulture));
            if (_url != null)
                raw.SetAttribute(JsonKeyUrl, _url);
            if (_sslCertificateIssuer != null)
                raw.SetAttribute(JsonKeySslCertificateIssuer, _sslCertificateIssuer);
            parent.AppendChild(raw);
        }

        public override void Read(XmlNode parent)
        {
            base.Read(parent);
            XmlNode raw = parent?[JsonKeyRaw];
            if (raw?.Attributes == null)
                return;
            // Missing attributes read as 0, but malformed numbers make int.Parse throw.
            ErrorCode = int.Parse(raw.Attributes[JsonKeyErrorCode]?.Value ?? "0", CultureInfo.InvariantCulture);
            TotalTimeMSec = int.Parse(raw.Attributes[JsonKeyTotalTimeMSec]?.Value ?? "0", CultureInfo.InvariantCulture);
            SetFlags((RawFlags)int.Parse(raw.Attributes[JsonKeyFlags]?.Value ?? "0", CultureInfo.InvariantCulture));
            Url = raw.Attributes[JsonKeyUrl]?.Value;
            _sslCertificateIssuer = raw.Attributes[JsonKeySslCertificateIssuer]?.Value;
        }

        /// <summary>Order of runs: actual run time, then location, then transaction step.</summary>
        public virtual int CompareTo(BaseSyntheticNodeRawData other)
        {
            // A null other sorts before this record.
            if (other == null) return 1;
            int result = ActualRuntimeUtc.CompareTo(other.ActualRuntimeUtc);
            if (0 == result) result = SyntheticLocationId.CompareTo(other.SyntheticLocationId);
            return 0 == result ? TransactionStepIndex.CompareTo(other.TransactionStepIndex) : result;
        }

        /// <summary>
        /// Only the stored fields are compared, with a null set equal to an empty one. Run time and
        /// location, which CompareTo uses, are not, so CompareTo returning 0 does not imply Equals.
        /// </summary>
        public virtual bool Equals(BaseSyntheticNodeRawData other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return ErrorCode == other.ErrorCode &&
                   TotalTimeMSec == other.TotalTimeMSec &&
                   TransactionStepIndex == other.TransactionStepIndex &&
                   GetFlags() == other.GetFlags() &&
                   string.Equals(_url, other._url) &&
                   string.Equals(_sslCertificateIssuer, other._sslCertificateIssuer) &&
                   Nullable.Equals(AddressStructRaw, other.AddressStructRaw) &&
                   SetEquals(_setInternetServicesUsed, other._setInternetServicesUsed) &&
                   SetEquals(SetStackMapServicesUsed, other.SetStackMapServicesUsed);
        }

        public override bool Equals(object obj) => Equals(obj as BaseSyntheticNodeRawData);

        /// <summary>
        /// The hash uses only fields that Equals compares exactly, so equal records always get
        /// equal hashes.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(ErrorCode, TotalTimeMSec, TransactionStepIndex, _url);

        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter htmlWriter = new HtmlWriter();
            htmlWriter.Th("Error-Code").Th("Error-Type").Th("Total-Time-MSec").Th("Url");
            return htmlWriter.ToString() + GetMonitorHeaderAdditional(format);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter htmlWriter = new HtmlWriter();
            // "&nbsp;" keeps the cell for a missing URL from collapsing.
            htmlWriter.Td(ErrorCode).Td(ErrorType.ToString()).Td(TotalTimeMSec).Td(_url ?? "&nbsp;");
            return htmlWriter.ToString() + GetMonitorContentAdditional(format);
        }

        protected virtual string GetMonitorHeaderAdditional(MonitorFormat format) => string.Empty;

        protected virtual string GetMonitorContentAdditional(MonitorFormat format) => string.Empty;

        #endregion Methods
    }
}
