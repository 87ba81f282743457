/*
 * Holds one SSH synthetic test result: timings for each connection phase, command output and
 * return code, and optional dimension and metric overrides that replace or extend what the base
 * record reports. A record is filled in one of three ways: Update copies a finished SSH test
 * result, the two AggregateCustom methods collect custom insight values, and Randomize draws test
 * data. It is stored as a versioned binary layout, JSON and XML. Reports read it through
 * GetMetricValue, AggregateMeasurement, GetDimensionKey and HandleMacros, each of which checks the
 * SSH fields first, then the override dictionaries, and last the base class. The SSH version byte
 * decides which fields the binary layout carries and which Randomize fills. Return code needs
 * version 2 or higher, overrides and output need 3, the banner and service-request timings need 4,
 * and two-byte dimension keys need 5.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;

    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.BackEndDataObjects.Common;
    using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
    using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    #endregion

    /// <summary>
    /// Binary, JSON and XML readers and writers all call base first, so the SSH fields always
    /// follow the base record's own data.
    /// </summary>
    public class SyntheticNodeSshRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeSshRawData>
    {
        private delegate IMeasurement GetMeasurementFn(SyntheticNodeSshRawData data);

        /// <summary>
        /// Only dimensions in this set can be overridden by custom insight values (see
        /// AggregateCustomDimensionAsDimension). The set also supplies the key pool and the count
        /// bound for random dimension overrides. With five entries, Count / 5 gives an upper count
        /// bound of 1.
        /// </summary>
        private static readonly HashSet<AvailableLightCustomReportNonDateKey> _hashSetAllowedDimensionOverride = new HashSet<AvailableLightCustomReportNonDateKey>
        {
            AvailableLightCustomReportNonDateKey.AgentIP,
            (AvailableLightCustomReportNonDateKey)35,
            AvailableLightCustomReportNonDateKey.HttpStatusCode,
            (AvailableLightCustomReportNonDateKey)49,
            (AvailableLightCustomReportNonDateKey)79
        };
        /// <summary>
        /// Metrics that custom insight values may override, listed as raw enum numbers and cast
        /// once here. The set is also the pool for random metric override keys, and Count / 5 is
        /// the upper bound on how many are drawn.
        /// </summary>
        private static readonly HashSet<AvailablePartitionTestReportMetricType> _hashSetAllowedMetricOverride = new HashSet<AvailablePartitionTestReportMetricType>(
            new[]
            {
                2, 5, 7, 8, 10, 11, 12, 14, 15, 16, 23, 24, 25, 27, 28, 47, 48, 52, 53, 54, 55, 56, 57, 60, 61,
                69, 70, 71, 72, 73, 74, 75, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 88, 91, 97, 98,
                107, 108, 109, 110, 111, 112, 113, 114, 115, 116, 117, 122, 123, 124, 125, 126, 127, 128, 129,
                132, 133, 134, 135, 136, 138, 140, 142, 143, 144, 145, 147, 148, 149, 150, 155, 156,
                161, 162, 163, 164, 165, 166, 167, 168, 169, 199, 200, 201, 202, 203, 204, 213, 214, 215
            }.Select(x => (AvailablePartitionTestReportMetricType)x));

        /// <summary>
        /// The newest binary layout. New instances start at this version, and reads and writes
        /// validate against it.
        /// </summary>
        public const byte CurrentVersionValueSsh = 5;
        /// <summary>
        /// Returned by JsonVersion. It is independent of the binary SSH version.
        /// </summary>
        public const byte CurrentJsonVersion = 1;

        public const string ClassName = "SyntheticNodeSshRawData";

        /// <summary>
        /// Each key names one randomized field. The RandomizeParameter objects below are built from
        /// these keys, and GetVersionParameters uses the version key to pick the SSH version.
        /// </summary>
        public const string RandomizeVersionSshKey = "SyntheticNodeSshRawData.Version";
        public const string RandomizeBannerExchangeTimeMSecKey = "SyntheticNodeSshRawData.BannerExchangeTimeMsec";
        public const string RandomizeErrorCodeKey = "SyntheticNodeSshRawData.ErrorCode";
        public const string RandomizeAuthTimeMSecKey = "SyntheticNodeSshRawData.AuthTimeMSec";
        public const string RandomizeDnsTimeMSecKey = "SyntheticNodeSshRawData.DnsTimeMSec";
        public const string RandomizeConnectTimeMSecKey = "SyntheticNodeSshRawData.ConnectTimeMSec";
        public const string RandomizeExecCommandResultsSizeKey = "SyntheticNodeSshRawData.ExecCommandResultsSize";
        public const string RandomizeExecCommandTimeMSecKey = "SyntheticNodeSshRawData.ExecCommandTimeMSec";
        public const string RandomizeHasOutputKey = "SyntheticNodeSshRawData.HasOutput";
        public const string RandomizeKeyExchangeTimeMSecKey = "SyntheticNodeSshRawData.KeyExchTimeMSec";
        public const string RandomizeOutputKey = "SyntheticNodeSshRawData.Output";
        public const string RandomizeReturnCodeKey = "SyntheticNodeSshRawData.ReturnCode";
        public const string RandomizeDimensionOverrideCountKey = "SyntheticNodeSshRawData.DimensinoCount";
        public const string RandomizeMetricOverrideCountKey = "SyntheticNodeSshRawData.MetricCount";
        public const string RandomizeDimensionKeyKey = "SyntheticNodeSshRawDataDimensionKey";
        public const string RandomizeMetricKeyKey = "SyntheticNodeSshRawDataMetricKey";
        public const string RandomizeDimensionValueKey = "SyntheticNodeSshRawDataDimensionValue";
        public const string RandomizeMetricValueKey = "SyntheticNodeSshRawDataMetricValue";
        public const string RandomizeServiceRequestExchangeTimeMSecKey = "SyntheticNodeSshRawData.ServiceRequestExchangeTimeMsec";

        /// <summary>
        /// Length limit handed to ConfigParameter.SetMember by the Output setter.
        /// </summary>
        private const int OutputMaxLength = 10000;
        /// <summary>
        /// The JSON key names are also used as XML element names by Read(XmlNode) and
        /// Write(XmlNode, XmlDocument).
        /// </summary>
        private const string JsonKeyOutput = "Output";
        private const string JsonKeyReturnCode = "ReturnCode";

        /// <summary>
        /// Sub-keys used inside the timings and byte-counter groups of both the JSON and XML forms.
        /// Key exchange time is stored under "Ssl" and command wait time under "Wait".
        /// </summary>
        internal const string JsonSubKeyBannerExchangeTimeMSec = "BannerExchange";
        private const string JsonSubkeyExecCmdTimeMSec = "Wait";
        private const string JsonSubkeyExecCmdSize = "Command";
        private const string JsonSubkeyExecCmdResultsSize = "Receive";
        internal const string JsonSubKeyServiceRequestExchangeTimeMSec = "ServiceRequestExchange";

        #region Randomize Parameters

        /// <summary>
        /// The only listed value is the current version, so random records use the newest layout.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionSsh = new RandomizeParameter(RandomizeVersionSshKey, new long[] {CurrentVersionValueSsh});

        /// <summary>
        /// Zero makes up five of the nine listed error codes. The drawn code both sets ErrorCode
        /// and decides how far Randomize gets through the SSH phases.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, new long[] {0, 0, 0, 0, 0, 2, 3, 4, 5});
        private static readonly RandomizeParameter RandomizeAuthTimeMSec = new RandomizeParameter(RandomizeAuthTimeMSecKey, 0, 2000);
        private static readonly RandomizeParameter RandomizeBannerExchangeTimeMSec = new RandomizeParameter(RandomizeBannerExchangeTimeMSecKey, 1, 2000);
        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 0, 3000);
        private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 0, 2000);
        private static readonly RandomizeParameter RandomizeExecCommandResultsSize = new RandomizeParameter(RandomizeExecCommandResultsSizeKey, 100, 10000);
        private static readonly RandomizeParameter RandomizeExecCommandTimeMSec = new RandomizeParameter(RandomizeExecCommandTimeMSecKey, 0, 2000);
        private static readonly RandomizeParameter RandomizeKeyExchangeTimeMSec = new RandomizeParameter(RandomizeKeyExchangeTimeMSecKey, 0, 2000);
        private static readonly RandomizeParameter RandomizeHasOutput = new BooleanRandomizeParameter(RandomizeOutputKey, 33);
        private static readonly RandomizeParameter RandomizeOutput = new EnglishStringRandomizeParameter(RandomizeOutputKey, 0, 1000);
        /// <summary>
        /// The last listed return code is just above int.MaxValue, which only fits because the
        /// return code is drawn with RandomUInt and held as uint.
        /// </summary>
        private static readonly RandomizeParameter RandomizeReturnCode = new RandomizeParameter(RandomizeReturnCodeKey, new long[] {0, 0, 0, 1, 2, 3, 2147483648L});
        /// <summary>
        /// The upper bound is the allowed set's size divided by five using integer division. For
        /// example, a set of five dimensions gives 5 / 5 = 1.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDimensionOverrideCount = new RandomizeParameter(RandomizeDimensionOverrideCountKey, 0, _hashSetAllowedDimensionOverride.Count / 5);
        private static readonly RandomizeParameter RandomizeMetricOverrideCount = new RandomizeParameter(RandomizeMetricOverrideCountKey, 0, _hashSetAllowedMetricOverride.Count / 5);
        /// <summary>
        /// Random override keys are drawn only from the allowed sets, so random data never holds an
        /// override that AggregateCustom* would refuse.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDimensionKey = new RandomizeParameter(RandomizeDimensionKeyKey, _hashSetAllowedDimensionOverride.Select(x => (long)x).ToArray());
        private static readonly RandomizeParameter RandomizeMetricKey = new RandomizeParameter(RandomizeMetricKeyKey, _hashSetAllowedMetricOverride.Select(x => (long)x).ToArray());
        /// <summary>
        /// Random dimension values are 1 to 64 characters long.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDimensionValue = new EnglishStringRandomizeParameter(RandomizeDimensionValueKey, RandomizeStringCase.Both, 1, 64);
        private static readonly RandomizeParameter RandomizeMetricValue = new RandomizeParameter(RandomizeMetricValueKey, 1, 10000);
        private static readonly RandomizeParameter RandomizeServiceRequestExchangeTimeMSec = new RandomizeParameter(RandomizeServiceRequestExchangeTimeMSecKey, 1, 1000);

        #endregion

        #region Private Fields

        /// <summary>
        /// Defaults to the newest layout, so records that are built in code rather than read are
        /// written in version 5 form.
        /// </summary>
        private byte _versionSsh = CurrentVersionValueSsh;

        /// <summary>
        /// In the SSH timing and size fields, null means no value was recorded. Binary writes store
        /// nulls as nulls, JSON and XML leave them out, and macros turn them into an empty string.
        /// </summary>
        private int? _authTimeMSec;
        private int? _connectTimeMSec;
        private int? _dnsTimeMSec;
        private int? _execCommandResultsSize;
        private int? _execCommandTimeMSec;
        private int? _keyExchTimeMSec;

        /// <summary>
        /// Held as uint so return codes at or above 2^31 survive. JSON reads validate against
        /// uint.MaxValue.
        /// </summary>
        private uint? _returnCode;
        /// <summary>
        /// Set only by the bool constructor. It gates both AggregateCustom* methods. The copy
        /// constructor and Clear leave it alone, so a copy starts with false.
        /// </summary>
        private bool _doCustomInsightHandling;

        /// <summary>
        /// Null when there are no overrides. Binary reads set these back to null when the stored
        /// count is zero.
        /// </summary>
        private Dictionary<AvailableLightCustomReportNonDateKey, string> _dictionaryDimensionOverride;
        private Dictionary<AvailablePartitionTestReportMetricType, ThinFloatMedianMeasurement> _dictionaryMetricOverride;
        private string _output;

        #endregion

        #region Public Configuration Properties

        public byte VersionSsh
        {
            get => _versionSsh;
            // Runs the value through BaseVersionedData.ValidateVersionForReading against version
            // 5. Binary reads and Randomize assign the version through this setter.
            private set => _versionSsh = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSsh);
        }

        public int? AuthTimeMSec
        {
            get => _authTimeMSec;
            set => _authTimeMSec = value;
        }

        /// <summary>
        /// Reported as HttpBannerResponseTimeMsec. It is only written to binary from version 4 on.
        /// </summary>
        public int? BannerExchangeTimeMSec { get; set; }

        public int? ConnectTimeMSec
        {
            get => _connectTimeMSec;
            set => _connectTimeMSec = value;
        }

        public int? DnsTimeMSec
        {
            get => _dnsTimeMSec;
            set => _dnsTimeMSec = value;
        }

        public int? ExecCommandResultsSize
        {
            get => _execCommandResultsSize;
            set => _execCommandResultsSize = value;
        }

        public int? ExecCommandTimeMSec
        {
            get => _execCommandTimeMSec;
            set => _execCommandTimeMSec = value;
        }

        public int? KeyExchangeTimeMSec
        {
            get => _keyExchTimeMSec;
            set => _keyExchTimeMSec = value;
        }

        /// <summary>
        /// Reported as HttpFirstByteTimeMsec. It is only written to binary from version 4 on.
        /// </summary>
        public int? ServiceRequestExchangeTimeMSec { get; set; }

        public Dictionary<AvailableLightCustomReportNonDateKey, string> DictionaryDimensionOverride
        {
            get => _dictionaryDimensionOverride;
            set => _dictionaryDimensionOverride = value;
        }

        public string Output
        {
            get => _output;
            // Assignments through this setter are limited to OutputMaxLength. Code that writes
            // _output directly (the copy constructor, Clear, binary read) does not pass through
            // this limit.
            set => ConfigParameter.SetMember(ref _output, value, OutputMaxLength, RandomizeOutputKey);
        }

        /// <summary>
        /// Builds a new list on each access, with ReturnCode first and then the base dimensions.
        /// </summary>
        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions =>
            new List<AvailableLightCustomReportNonDateKey>
            {
                AvailableLightCustomReportNonDateKey.ReturnCode
            }.Concat(base.RegisteredDimensions).ToList();

        /// <summary>
        /// A new list on each access: the nine SSH metrics handled in GetMetricValue, followed by
        /// the base metrics.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics =>
            new List<AvailablePartitionTestReportMetricType>
            {
                AvailablePartitionTestReportMetricType.AuthenticationTimeMsec,
                AvailablePartitionTestReportMetricType.HttpBannerResponseTimeMsec,
                AvailablePartitionTestReportMetricType.ConnectTimeMsec,
                AvailablePartitionTestReportMetricType.DNSTimeMsec,
                AvailablePartitionTestReportMetricType.ExecCommandResultsSizeBytes,
                AvailablePartitionTestReportMetricType.KeyExchangeTimeMsec,
                AvailablePartitionTestReportMetricType.ThroughputBps,
                AvailablePartitionTestReportMetricType.ExecCommandTimeMsec,
                AvailablePartitionTestReportMetricType.HttpFirstByteTimeMsec
            }.Concat(base.RegisteredMetrics).ToList();

        public uint? ReturnCode
        {
            get => _returnCode;
            set => _returnCode = value;
        }

        /// <summary>
        /// Null size or command time is passed as 0, so Throughput is computed even when the
        /// command phase was never reached.
        /// </summary>
        public double? Throughput => SyntheticUtility.CalculateThroughput(_execCommandResultsSize.GetValueOrDefault(), _execCommandTimeMSec.GetValueOrDefault());

        #endregion

        #region Private/Protected Methods

        /// <summary>
        /// The base layer is always asked for its version 4 parameters. The version argument only
        /// selects the SSH version through RandomizeVersionSshKey.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> randomizeParameters = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);
            return RandomizeUtility.GetVersionParameters(version, randomizeParameters, CurrentVersionValueSsh, RandomizeVersionSshKey);
        }

        /// <summary>
        /// Checks only two dimensions. AgentIP must parse as an IP address, and HttpStatusCode must
        /// be an integer from 100 to 599. For example, "404" passes, while "600" and "abc" fail.
        /// Every other dimension is accepted unchecked.
        /// </summary>
        private bool ValidateDimension(AvailableLightCustomReportNonDateKey dimension, string value)
        {
            var retVal = true;
            switch (dimension)
            {
                case AvailableLightCustomReportNonDateKey.AgentIP:
                    retVal = System.Net.IPAddress.TryParse(value, out _);
                    break;
                case AvailableLightCustomReportNonDateKey.HttpStatusCode:
                    if (!int.TryParse(value, out var status) || status < 100 || status >= 600)
                    {
                        retVal = false;
                    }
                    break;
            }
            return retVal;
        }

        #endregion

        public SyntheticNodeSshRawData()
        {
        }

        /// <summary>
        /// The only way to enable custom insight handling for this record.
        /// </summary>
        public SyntheticNodeSshRawData(bool doCustomInsightHandling)
        {
            _doCustomInsightHandling = doCustomInsightHandling;
        }

        /// <summary>
        /// Copies every SSH field. The dimension override map is copied into a new dictionary, and
        /// each metric override gets a new ThinFloatMedianMeasurement built from the source. Later
        /// aggregation into the copy therefore goes into different measurement objects than the
        /// source's.
        /// </summary>
        public SyntheticNodeSshRawData(SyntheticNodeSshRawData copyFrom) : base(copyFrom)
        {
            _versionSsh = copyFrom._versionSsh;
            _authTimeMSec = copyFrom._authTimeMSec;
            BannerExchangeTimeMSec = copyFrom.BannerExchangeTimeMSec;
            _connectTimeMSec = copyFrom._connectTimeMSec;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _execCommandResultsSize = copyFrom._execCommandResultsSize;
            _execCommandTimeMSec = copyFrom._execCommandTimeMSec;
            _keyExchTimeMSec = copyFrom._keyExchTimeMSec;
            _output = copyFrom._output;
            _returnCode = copyFrom._returnCode;
            ServiceRequestExchangeTimeMSec = copyFrom.ServiceRequestExchangeTimeMSec;

            if (copyFrom._dictionaryDimensionOverride != null)
            {
                _dictionaryDimensionOverride = new Dictionary<AvailableLightCustomReportNonDateKey, string>(copyFrom._dictionaryDimensionOverride);
            }

            if (copyFrom._dictionaryMetricOverride != null)
            {
                _dictionaryMetricOverride = new Dictionary<AvailablePartitionTestReportMetricType, ThinFloatMedianMeasurement>();
                foreach (var keyValue in copyFrom._dictionaryMetricOverride)
                {
                    _dictionaryMetricOverride[keyValue.Key] = new ThinFloatMedianMeasurement(keyValue.Value);
                }
            }
        }

        #region BaseVersionedData Methods

        public override byte JsonVersion => CurrentJsonVersion;

        #endregion

        #region IEquatable Methods

        /// <summary>
        /// Records of any other raw-data type are never equal to this one.
        /// </summary>
        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            return (other is SyntheticNodeSshRawData test) && Equals(test);
        }

        /// <summary>
        /// If either side was read from binary, the SSH version and override dictionaries are
        /// compared and Output is not, because the binary layout carries no output. Otherwise
        /// Output is compared instead, because JSON and XML carry no SSH version or overrides. The
        /// timings and return code are compared in both cases.
        /// </summary>
        public bool Equals(SyntheticNodeSshRawData other)
        {
            bool isReadFromBinary = IsReadFromBinary || other.IsReadFromBinary;
            return base.Equals(other) &&
            ((isReadFromBinary)
                ? VersionSsh.Equals(other.VersionSsh) && ObjectUtility.Equals(_dictionaryDimensionOverride, other._dictionaryDimensionOverride) && ObjectUtility.Equals(_dictionaryMetricOverride, other._dictionaryMetricOverride)
                : string.Equals(_output, other._output)) && _authTimeMSec.Equals(other._authTimeMSec) &&
            BannerExchangeTimeMSec.Equals(other.BannerExchangeTimeMSec) && _connectTimeMSec.Equals(other._connectTimeMSec) && _dnsTimeMSec.Equals(other._dnsTimeMSec) && _execCommandResultsSize.Equals(other._execCommandResultsSize) &&
            _execCommandTimeMSec.Equals(other._execCommandTimeMSec) && _keyExchTimeMSec.Equals(other._keyExchTimeMSec) && ObjectUtility.Equals(_returnCode, other._returnCode) &&
            ServiceRequestExchangeTimeMSec.Equals(other.ServiceRequestExchangeTimeMSec);
        }

        #endregion

        #region IClearable Methods

        /// <summary>
        /// Resets every SSH value except _versionSsh and _doCustomInsightHandling. Randomize relies
        /// on this so that fields skipped by its early returns stay null.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _authTimeMSec = null;
            BannerExchangeTimeMSec = null;
            _connectTimeMSec = null;
            _dnsTimeMSec = null;
            _execCommandResultsSize = null;
            _execCommandTimeMSec = null;
            _keyExchTimeMSec = null;
            _output = null;
            _returnCode = null;
            ServiceRequestExchangeTimeMSec = null;
            _dictionaryDimensionOverride = null;
            _dictionaryMetricOverride = null;
        }

        #endregion

        #region ICloneable methods

        public override object Clone()
        {
            return new SyntheticNodeSshRawData(this);
        }

        /// <summary>
        /// Each of the nine SSH metrics maps straight to its field, and null stays null. Other
        /// metrics use the override dictionary's average when one exists, then fall back to base.
        /// An override keyed on one of the nine switched metrics is never reached here.
        /// </summary>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.AuthenticationTimeMsec:
                    // The casts to double? keep a missing timing as null rather than 0.
                    return (_authTimeMSec == null) ? (double?)null : _authTimeMSec.Value;
                case AvailablePartitionTestReportMetricType.HttpBannerResponseTimeMsec:
                    return BannerExchangeTimeMSec == null ? (double?)null : BannerExchangeTimeMSec.Value;
                case AvailablePartitionTestReportMetricType.ConnectTimeMsec:
                    return (_connectTimeMSec == null) ? (double?)null : _connectTimeMSec.Value;
                case AvailablePartitionTestReportMetricType.DNSTimeMsec:
                    return (_dnsTimeMSec == null) ? (double?)null : _dnsTimeMSec;
                case AvailablePartitionTestReportMetricType.ExecCommandResultsSizeBytes:
                    return (_execCommandResultsSize == null) ? (double?)null : _execCommandResultsSize.Value;
                case AvailablePartitionTestReportMetricType.HttpFirstByteTimeMsec:
                    return ServiceRequestExchangeTimeMSec == null ? (double?)null : ServiceRequestExchangeTimeMSec.Value;
                case AvailablePartitionTestReportMetricType.KeyExchangeTimeMsec:
                    return _keyExchTimeMSec == null ? (double?)null : _keyExchTimeMSec;
                case AvailablePartitionTestReportMetricType.ThroughputBps:
                    return Throughput;
                case AvailablePartitionTestReportMetricType.ExecCommandTimeMsec:
                    return (_execCommandTimeMSec == null) ? (double?)null : _execCommandTimeMSec.Value;
                default:
                    ThinFloatMedianMeasurement value = null;
                    // Comparing with true treats a null dictionary the same as a missing key.
                    if (_dictionaryMetricOverride?.TryGetValue(metricType, out value) == true)
                    {
                        return value.Average;
                    }
                    return base.GetMetricValue(metricType, helperData);
            }
        }

        /// <summary>
        /// Same dispatch as GetMetricValue. For override metrics, the whole stored measurement is
        /// merged into the target, not just its average, and true is returned without asking base.
        /// </summary>
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.AuthenticationTimeMsec:
                    return AggregateMeasurement(measurement, _authTimeMSec);
                case AvailablePartitionTestReportMetricType.HttpBannerResponseTimeMsec:
                    return AggregateMeasurement(measurement, BannerExchangeTimeMSec);
                case AvailablePartitionTestReportMetricType.ConnectTimeMsec:
                    return AggregateMeasurement(measurement, _connectTimeMSec);
                case AvailablePartitionTestReportMetricType.DNSTimeMsec:
                    return AggregateMeasurement(measurement, _dnsTimeMSec);
                case AvailablePartitionTestReportMetricType.ExecCommandResultsSizeBytes:
                    return AggregateMeasurement(measurement, _execCommandResultsSize);
                case AvailablePartitionTestReportMetricType.HttpFirstByteTimeMsec:
                    return AggregateMeasurement(measurement, ServiceRequestExchangeTimeMSec);
                case AvailablePartitionTestReportMetricType.KeyExchangeTimeMsec:
                    return AggregateMeasurement(measurement, _keyExchTimeMSec);
                case AvailablePartitionTestReportMetricType.ThroughputBps:
                    return AggregateMeasurement(measurement, Throughput);
                case AvailablePartitionTestReportMetricType.ExecCommandTimeMsec:
                    return AggregateMeasurement(measurement, _execCommandTimeMSec);
                default:
                    ThinFloatMedianMeasurement value = null;
                    if (_dictionaryMetricOverride?.TryGetValue(metricType, out value) == true)
                    {
                        measurement.Aggregate(value);
                        return true;
                    }
                    return base.AggregateMeasurement(measurement, metricType, helperData);
            }
        }

        /// <summary>
        /// ReturnCode is answered from _returnCode even when that is null, so base is never
        /// consulted for it. Override dimensions take precedence over base for every other key.
        /// </summary>
        public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            string value = null;
            if (filter.FilterType == AvailableLightCustomReportNonDateKey.ReturnCode)
            {
                return _returnCode;
            }

            if (_dictionaryDimensionOverride?.TryGetValue(filter.FilterType, out value) == true)
            {
                return value;
            }

            return base.GetDimensionKey(filter, delGenerateObject);
        }
        #endregion

        #region IRandomize Methods

        /// <summary>
        /// Fills the fields in phase order and stops at the first phase the drawn error code marks
        /// as failed, so later fields stay null after Clear. For example, a DNS error leaves only
        /// the DNS time set. Higher SSH versions unlock more fields: return code after version 1,
        /// then overrides and output after 2, then banner and service timings after 3.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            base.Randomize(parameters);

            VersionSsh = RandomizeUtility.RandomByte(parameters, RandomizeVersionSsh);

            // The error code is drawn even when it is not stored, because it still decides where
            // the phase sequence stops.
            AvailableSshErrorCode errorCode = (AvailableSshErrorCode)RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);

            // Version here is the base record's version, not VersionSsh. ErrorCode is only set
            // when that base version is above 1.
            if (Version > 1)
            {
                ErrorCode = (int)errorCode;
            }

            // DNS time is always drawn, even for a DNS failure, since the lookup was attempted.
            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);

            if (SshData.IsErrorDns(errorCode))
            {
                return;
            }

            _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);

            if (SshData.IsErrorConnection(errorCode))
            {
                return;
            }

            _authTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeAuthTimeMSec);

            if (SshData.IsErrorAuthentication(errorCode))
            {
                return;
            }

            // Key exchange time is drawn after the authentication check, so an authentication
            // error leaves it null.
            _keyExchTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeKeyExchangeTimeMSec);

            if (SshData.IsErrorExecCommand(errorCode))
            {
                return;
            }

            _execCommandResultsSize = RandomizeUtility.RandomInt(parameters, RandomizeExecCommandResultsSize);
            _execCommandTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeExecCommandTimeMSec);

            // Version 1 layouts stop after the command timings, matching the fields the binary
            // writer stores for that version.
            if (_versionSsh <= 1)
            {
                return;
            }

            _returnCode = RandomizeUtility.RandomUInt(parameters, RandomizeReturnCode);

            if (_versionSsh <= 2)
            {
                return;
            }

            // Each loop iteration draws a key and a value. A repeated key overwrites the earlier
            // value, so the dictionary can end up smaller than count. The capacity 1 + 2 * count
            // is only a sizing hint.
            byte count = RandomizeUtility.RandomByte(parameters, RandomizeDimensionOverrideCount);
            if (0 < count)
            {
                _dictionaryDimensionOverride = new Dictionary<AvailableLightCustomReportNonDateKey, string>(1 + 2 * count);
                for (int i = 0; i < count; i++)
                {
                    // Dimension keys pass through ushort on the way to the enum. This matches the
                    // width used by version 5 binary writes.
                    _dictionaryDimensionOverride[(AvailableLightCustomReportNonDateKey)(ushort)RandomizeUtility.RandomInt(parameters, RandomizeDimensionKey)] = RandomizeUtility.RandomString(parameters, RandomizeDimensionValue);
                }
            }
            count = RandomizeUtility.RandomByte(parameters, RandomizeMetricOverrideCount);
            if (0 < count)
            {
                _dictionaryMetricOverride = new Dictionary<AvailablePartitionTestReportMetricType, ThinFloatMedianMeasurement>(1 + 2 * count);
                for (int i = 0; i < count; i++)
                {
                    // Each random metric override is a measurement built from one value between 1
                    // and 10000.
                    _dictionaryMetricOverride[(AvailablePartitionTestReportMetricType)RandomizeUtility.RandomInt(parameters, RandomizeMetricKey)] = new ThinFloatMedianMeasurement(RandomizeUtility.RandomInt(parameters, RandomizeMetricValue));
                }
            }
            // Output is assigned through the property, so the length limit applies to random text
            // too.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasOutput))
            {
                Output = RandomizeUtility.RandomString(parameters, RandomizeOutput);
            }

            // Version 3 stops here, so only version 4 and later get the banner and service-request
            // timings.
            if (_versionSsh <= 3)
            {
                return;
            }
            BannerExchangeTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeBannerExchangeTimeMSec);
            ServiceRequestExchangeTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeServiceRequestExchangeTimeMSec);
        }

        #endregion

        #region INonPrimitiveCallbackEnabled

        /// <summary>
        /// Results of any other type are ignored completely, including the base update. Fields are
        /// not cleared first, so a field past an early return keeps whatever it held before.
        /// </summary>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            if (!(data is SyntheticNodeSshTestResultsData sshTestData))
            {
                return;
            }
            base.Update(data, useTransactionValue);

            // DNS
            _dnsTimeMSec = sshTestData.ResponseTimeMSecDns;

            // Non-string content becomes null. The assignment goes through the Output setter and
            // its length limit.
            Output = data.ContentData as string;

            // If have DNS, but didn't have connect
            if (sshTestData.HasDnsFailure && sshTestData.ResponseTimeMSecConnect <= 0)
            {
                return;
            }

            // Connect
            _connectTimeMSec = sshTestData.ResponseTimeMSecConnect;

            // If connection failed and there is neither ssl nor authentication time
            if (sshTestData.HasConnectionFailure && sshTestData.ResponseTimeMSecSsl <= 0 && !(sshTestData.ResponseTimeMSecAuthentication > 0))
            {
                return;
            }

            // KeyExch
            _keyExchTimeMSec = sshTestData.ResponseTimeMSecSsl;
            _authTimeMSec = sshTestData.ResponseTimeMSecAuthentication;
            BannerExchangeTimeMSec = sshTestData.BannerExchangeTimeMSec;
            ServiceRequestExchangeTimeMSec = sshTestData.ServiceRequestExchangeTimeMSec;

            // if (have exec command failure or authentication failure) but didn't have receive
            if ((sshTestData.HasAuthenticationFailure || sshTestData.HasExecCommandFailure) && sshTestData.ResponseTimeMSecReceive <= 0)
            {
                return;
            }

            _execCommandTimeMSec = sshTestData.ResponseTimeMSecReceive;
            _execCommandResultsSize = sshTestData.ExecCommandResultsBytes;
            _returnCode = sshTestData.ReturnCode;
        }

        #endregion

        #region IBinaryConfigurable

        /// <summary>
        /// Must read in exactly the order WriteNoEndOfRecord writes. First the version byte, then
        /// six nullable ints (auth, connect, DNS, result size, command time, key exchange), then
        /// the version-gated return code, overrides and late timings. Output and return code are
        /// reset first because output never appears in binary and return code may not.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            string key = null;

            _returnCode = null;
            _output = null;

            // Goes through the VersionSsh setter so the stored version is validated before it
            // gates the rest of the read.
            VersionSsh = reader.ReadByte();

            BinaryFileUtility.ReadNullable(reader, out _authTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _connectTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _execCommandResultsSize);
            BinaryFileUtility.ReadNullable(reader, out _execCommandTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _keyExchTimeMSec);
            if (_versionSsh > 1)
            {
                BinaryFileUtility.ReadNullable(reader, out _returnCode);
            }
            if (_versionSsh > 2)
            {
                // One count byte per dictionary. Zero means the dictionary is absent, and null is
                // stored.
                byte counter = reader.ReadByte();
                if (counter > 0)
                {
                    _dictionaryDimensionOverride = new Dictionary<AvailableLightCustomReportNonDateKey, string>();
                    for (int i = 0; i < counter; i++)
                    {
                        AvailableLightCustomReportNonDateKey dimensionType;
                        // Dimension keys are two bytes from version 5 and one byte before,
                        // mirroring the writer.
                        if (_versionSsh > 4)
                        {
                            dimensionType = (AvailableLightCustomReportNonDateKey)reader.ReadUInt16();
                        }
                        else
                        {
                            dimensionType = (AvailableLightCustomReportNonDateKey)reader.ReadByte();
                        }
                        // key is reused as the ref buffer for each string read. Each value is then
                        // stored in the dictionary before the next read.
                        BinaryFileUtility.ReadVarString1(reader, ref key);
                        _dictionaryDimensionOverride[dimensionType] = key;
                    }
                }
                else
                {
                    _dictionaryDimensionOverride = null;
                }

                counter = reader.ReadByte();
                if (counter > 0)
                {
                    _dictionaryMetricOverride = new Dictionary<AvailablePartitionTestReportMetricType, ThinFloatMedianMeasurement>();
                    for (int i = 0; i < counter; i++)
                    {
                        // Metric override keys are always stored as Int16, followed by the
                        // measurement's own serialized form.
                        AvailablePartitionTestReportMetricType metricType = (AvailablePartitionTestReportMetricType)reader.ReadInt16();
                        ThinFloatMedianMeasurement value = new ThinFloatMedianMeasurement();
                        value.Read(reader);
                        _dictionaryMetricOverride[metricType] = value;
                    }
                }
                else
                {
                    _dictionaryMetricOverride = null;
                }

                // Banner-exchange and service-request timings exist only from version 4, in that
                // order.
                if (_versionSsh > 3)
                {
                    BinaryFileUtility.ReadNullable(reader, out int? value);
                    BannerExchangeTimeMSec = value;
                    BinaryFileUtility.ReadNullable(reader, out value);
                    ServiceRequestExchangeTimeMSec = value;
                }
            }
        }

        /// <summary>
        /// Field order and version gates must stay in step with ReadNoEndOfRecord, or older and
        /// newer records will misalign.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // The version is checked by ref and may be adjusted before being written. The checks
            // below read the same _versionSsh, so the gates match the byte that was written.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionSsh, CurrentVersionValueSsh));

            BinaryFileUtility.WriteNullable(writer, _authTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _connectTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _execCommandResultsSize);
            BinaryFileUtility.WriteNullable(writer, _execCommandTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _keyExchTimeMSec);

            // Version 1 layouts end after the six timing and size values.
            if (_versionSsh > 1)
            {
                BinaryFileUtility.WriteNullable(writer, _returnCode);
            }

            if (_versionSsh <= 2)
            {
                return;
            }

            {
                // Dictionary sizes are written as a single byte. A null dictionary is written as
                // 0, which the reader turns back into null.
                byte count = (byte)(_dictionaryDimensionOverride?.Count ?? 0);
                writer.Write(count);
                if (count != 0)
                {
                    foreach (AvailableLightCustomReportNonDateKey dimension in _dictionaryDimensionOverride.Keys)
                    {
                        // Version 5 writes two-byte dimension keys. Older versions keep one byte
                        // so their layout is unchanged.
                        if (_versionSsh > 4)
                        {
                            writer.Write((ushort)dimension);
                        }
                        else
                        {
                            writer.Write((byte)dimension);
                        }
                        BinaryFileUtility.WriteVarString1(writer, _dictionaryDimensionOverride[dimension]);
                    }
                }

                count = (byte)(_dictionaryMetricOverride?.Count ?? 0);
                writer.Write(count);
                if (count != 0)
                {
                    // Each entry is written as an Int16 key followed by the measurement's own
                    // Write output.
                    foreach (AvailablePartitionTestReportMetricType dimension in _dictionaryMetricOverride.Keys)
                    {
                        writer.Write((short)dimension);
                        _dictionaryMetricOverride[dimension].Write(writer);
                    }
                }
                // The two late timings are appended only for version 4 and later.
                if (_versionSsh <= 3)
                {
                    return;
                }
                BinaryFileUtility.WriteNullable(writer, BannerExchangeTimeMSec);
                BinaryFileUtility.WriteNullable(writer, ServiceRequestExchangeTimeMSec);
            }
        }

        #endregion

        #region IJsonConfigurable

        /// <summary>
        /// Keys that are missing or have the wrong JSON type leave the current field value
        /// untouched, so Read does not clear values set earlier. Integer values go through
        /// MathUtility validation before they are stored. Timings are read from the "Timings" group
        /// and the result size from the "ByteCounters" group, using the same sub-keys Write uses.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);

            if (dictionary.TryGetValue(JsonKeyReturnCode, out var jsonObject) && jsonObject.IsInteger)
            {
                _returnCode = MathUtility.ValidateUInt(jsonObject.IntegerObject, uint.MaxValue);
            }
            if (dictionary.TryGetValue(JsonKeyOutput, out jsonObject) && jsonObject.IsString)
            {
                // Assigned through the property so the output length limit also applies to JSON
                // input.
                Output = jsonObject.StringObject;
            }

            IDictionary<string, JsonObject> dictionaryTimings = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
            if (dictionaryTimings != null)
            {
                if (dictionaryTimings.TryGetValue("Auth", out jsonObject) && jsonObject.IsInteger)
                {
                    _authTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
                }
                if (dictionaryTimings.TryGetValue("Connect", out jsonObject) && jsonObject.IsInteger)
                {
                    _connectTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
                }
                if (dictionaryTimings.TryGetValue("Dns", out jsonObject) && jsonObject.IsInteger)
                {
                    _dnsTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
                }
                if (dictionaryTimings.TryGetValue(JsonSubkeyExecCmdTimeMSec, out jsonObject) && jsonObject.IsInteger)
                {
                    _execCommandTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
                }
                if (dictionaryTimings.TryGetValue("Ssl", out jsonObject) && jsonObject.IsInteger)
                {
                    _keyExchTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
                }
                if (dictionaryTimings.TryGetValue(JsonSubKeyBannerExchangeTimeMSec, out jsonObject) && jsonObject.IsInteger)
                {
                    BannerExchangeTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
                }
                if (dictionaryTimings.TryGetValue(JsonSubKeyServiceRequestExchangeTimeMSec, out jsonObject) && jsonObject.IsInteger)
                {
                    ServiceRequestExchangeTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
                }
            }

            IDictionary<string, JsonObject> dictionaryByteCounters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
            if (dictionaryByteCounters != null)
            {
                if (dictionaryByteCounters.TryGetValue(JsonSubkeyExecCmdResultsSize, out jsonObject) && jsonObject.IsInteger)
                {
                    _execCommandResultsSize = MathUtility.ValidateInt(jsonObject.IntegerObject);
                }
            }
        }

        /// <summary>
        /// Null fields and empty output are left out entirely, so a round trip through Read keeps
        /// them null. Override dictionaries and the SSH version are not written to JSON.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);
            if (_returnCode.HasValue)
            {
                dictionary[JsonKeyReturnCode] = new JsonObject(_returnCode.Value);
            }
            if (!string.IsNullOrEmpty(_output))
            {
                dictionary[JsonKeyOutput] = new JsonObject(_output);
            }

            // Key exchange time is written under "Ssl" and command time under "Wait", which are
            // the sub-keys Read expects.
            IDictionary<string, JsonObject> dictionaryTimings = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
            if (_authTimeMSec.HasValue)
            {
                dictionaryTimings["Auth"] = new JsonObject(_authTimeMSec.Value);
            }
            if (BannerExchangeTimeMSec.HasValue)
            {
                dictionaryTimings[JsonSubKeyBannerExchangeTimeMSec] = new JsonObject(BannerExchangeTimeMSec.Value);
            }
            if (_connectTimeMSec.HasValue)
            {
                dictionaryTimings["Connect"] = new JsonObject(_connectTimeMSec.Value);
            }
            if (_dnsTimeMSec.HasValue)
            {
                dictionaryTimings["Dns"] = new JsonObject(_dnsTimeMSec.Value);
            }
            if (_execCommandTimeMSec.HasValue)
            {
                dictionaryTimings[JsonSubkeyExecCmdTimeMSec] = new JsonObject(_execCommandTimeMSec.Value);
            }
            if (_keyExchTimeMSec.HasValue)
            {
                dictionaryTimings["Ssl"] = new JsonObject(_keyExchTimeMSec.Value);
            }
            if (ServiceRequestExchangeTimeMSec.HasValue)
            {
                dictionaryTimings[JsonSubKeyServiceRequestExchangeTimeMSec] = new JsonObject(ServiceRequestExchangeTimeMSec.Value);
            }

            IDictionary<string, JsonObject> dictionaryByteCounters = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
            if (_execCommandResultsSize.HasValue)
            {
                dictionaryByteCounters[JsonSubkeyExecCmdResultsSize] = new JsonObject(_execCommandResultsSize.Value);
            }
        }

        #endregion

        #region IXmlConfigurable

        /// <summary>
        /// Uses the same element names as the JSON form. Each element is looked up by name, and a
        /// missing element leaves its field as it was.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            base.Read(parent);

            XmlNode node = parent.GetXmlNodeForReading(JsonKeyReturnCode);
            if (node != null)
            {
                _returnCode = node.GetXmlNodeUInt();
            }
            node = parent.GetXmlNodeForReading(JsonKeyOutput);
            if (node != null)
            {
                Output = node.GetXmlNodeString();
            }

            XmlNode nodeTimings = parent.GetXmlNodeForReading(JsonKeyTimings);
            if (nodeTimings != null)
            {
                node = nodeTimings.GetXmlNodeForReading("Auth");
                if (node != null)
                {
                    _authTimeMSec = node.GetXmlNodeInt();
                }
                node = nodeTimings.GetXmlNodeForReading("Connect");
                if (node != null)
                {
                    _connectTimeMSec = node.GetXmlNodeInt();
                }
                node = nodeTimings.GetXmlNodeForReading("Dns");
                if (node != null)
                {
                    _dnsTimeMSec = node.GetXmlNodeInt();
                }
                node = nodeTimings.GetXmlNodeForReading(JsonSubkeyExecCmdTimeMSec);
                if (node != null)
                {
                    _execCommandTimeMSec = node.GetXmlNodeInt();
                }
                node = nodeTimings.GetXmlNodeForReading("Ssl");
                if (node != null)
                {
                    _keyExchTimeMSec = node.GetXmlNodeInt();
                }
                node = nodeTimings.GetXmlNodeForReading(JsonSubKeyBannerExchangeTimeMSec);
                if (node != null)
                {
                    BannerExchangeTimeMSec = node.GetXmlNodeInt();
                }
                node = nodeTimings.GetXmlNodeForReading(JsonSubKeyServiceRequestExchangeTimeMSec);
                if (node != null)
                {
                    ServiceRequestExchangeTimeMSec = node.GetXmlNodeInt();
                }
            }

            XmlNode nodeByteCounters = parent.GetXmlNodeForReading(JsonKeyByteCounters);
            if (nodeByteCounters != null)
            {
                node = nodeByteCounters.GetXmlNodeForReading(JsonSubkeyExecCmdResultsSize);
                if (node != null)
                {
                    _execCommandResultsSize = node.GetXmlNodeInt();
                }
            }
        }

        /// <summary>
        /// Mirrors the XML reader's element names. As in JSON, null fields, empty output and the
        /// overrides are not written.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);
            if (_returnCode.HasValue)
            {
                parent.GetXmlNodeForWritingValue(document, JsonKeyReturnCode, _returnCode.Value);
            }
            if (!string.IsNullOrEmpty(_output))
            {
                parent.GetXmlNodeForWritingValue(document, JsonKeyOutput, _output);
            }

            XmlNode nodeTimings = parent.GetXmlNodeForWriting(document, JsonKeyTimings);
            if (BannerExchangeTimeMSec.HasValue)
            {
                nodeTimings.GetXmlNodeForWritingValue(document, JsonSubKeyBannerExchangeTimeMSec, BannerExchangeTimeMSec.Value);
            }
            if (_dnsTimeMSec.HasValue)
            {
                nodeTimings.GetXmlNodeForWritingValue(document, "Dns", _dnsTimeMSec.Value);
            }
            if (_connectTimeMSec.HasValue)
            {
                nodeTimings.GetXmlNodeForWritingValue(document, "Connect", _connectTimeMSec.Value);
            }
            if (_keyExchTimeMSec.HasValue)
            {
                nodeTimings.GetXmlNodeForWritingValue(document, "Ssl", _keyExchTimeMSec.Value);
            }
            if (_authTimeMSec.HasValue)
            {
                nodeTimings.GetXmlNodeForWritingValue(document, "Auth", _authTimeMSec.Value);
            }
            if (_execCommandTimeMSec.HasValue)
            {
                nodeTimings.GetXmlNodeForWritingValue(document, JsonSubkeyExecCmdTimeMSec, _execCommandTimeMSec.Value);
            }
            if (ServiceRequestExchangeTimeMSec.HasValue)
            {
                nodeTimings.GetXmlNodeForWritingValue(document, JsonSubKeyServiceRequestExchangeTimeMSec, ServiceRequestExchangeTimeMSec.Value);
            }

            XmlNode nodeByteCounters = parent.GetXmlNodeForWriting(document, JsonKeyByteCounters);
            if (_execCommandResultsSize.HasValue)
            {
                nodeByteCounters.GetXmlNodeForWritingValue(document, JsonSubkeyExecCmdResultsSize, _execCommandResultsSize.Value);
            }
        }

        #endregion

        #region IMacroCallbackEnabled

        /// <summary>
        /// Keywords are matched in lower case, and both spellings of the received-bytes keyword are
        /// accepted. A known keyword with a null value yields an empty string and still returns
        /// true. Unknown keywords go to base with the already-lowercased keyword, and the result is
        /// judged only by whether base set a non-null string.
        /// </summary>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;
            keyword = keyword.ToLowerInvariant();
            switch (keyword)
            {
                case "byterecieve":
                case "bytereceive":
                    result = _execCommandResultsSize?.ToString() ?? string.Empty;
                    break;
                case "output":
                    result = _output ?? string.Empty;
                    break;
                case "returncode":
                    result = _returnCode?.ToString() ?? string.Empty;
                    break;
                case "timingauth":
                    result = _authTimeMSec?.ToString() ?? string.Empty;
                    break;
                case "timingbannerexchange":
                    result = BannerExchangeTimeMSec?.ToString() ?? string.Empty;
                    break;
                case "timingconnect":
                    result = _connectTimeMSec?.ToString() ?? string.Empty;
                    break;
                case "timingdns":
                    result = _dnsTimeMSec?.ToString() ?? string.Empty;
                    break;
                case "timingservicerequestexchange":
                    result = ServiceRequestExchangeTimeMSec?.ToString() ?? string.Empty;
                    break;
                case "timingssl":
                    result = _keyExchTimeMSec?.ToString() ?? string.Empty;
                    break;
                case "timingwait":
                    result = _execCommandTimeMSec?.ToString() ?? string.Empty;
                    break;
                default:
                    base.HandleMacros(keyword, parameters, out result);
                    break;
            }
            return result != null;
        }

        #endregion

        #region Feeder Capture Server Processing Interface

        /// <summary>
        /// Returns false unless custom insight handling is on and the element found by id has a
        /// dimension override in the allowed set. Once that holds, it returns true even when the
        /// value is dropped. The first valid value per dimension wins. For example, HttpStatusCode
        /// values "200" then "404" keep "200", and "abc" is rejected but still reports true.
        /// </summary>
        public override bool AggregateCustomDimensionAsDimension(SyntheticNodeCustomTestDataElementDimension dimension)
        {
            if (!_doCustomInsightHandling)
            {
                return false;
            }

            bool result = false;
            FeederCustomTestDataElement customTestDataElement = FeederCustomTestDataElementJob.Instance?[dimension.Id];
            if (customTestDataElement != null)
            {
                var customInsightOverride = customTestDataElement.DimensionOverride;
                if (customInsightOverride.HasValue && _hashSetAllowedDimensionOverride.Contains(customInsightOverride.Value))
                {
                    result = true;
                    // The dictionary is created once the override is accepted, even if the value
                    // then fails validation. That leaves an empty, non-null dictionary.
                    _dictionaryDimensionOverride = _dictionaryDimensionOverride ?? new Dictionary<AvailableLightCustomReportNonDateKey, string>();
                    if (!_dictionaryDimensionOverride.ContainsKey(customInsightOverride.Value) && ValidateDimension(customInsightOverride.Value, dimension.Value))
                    {
                        _dictionaryDimensionOverride[customInsightOverride.Value] = dimension.Value;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same gating as the dimension version, but values are not validated or deduplicated.
        /// Every value mapped to a metric is merged into one ThinFloatMedianMeasurement, whose
        /// average GetMetricValue later reports.
        /// </summary>
        public override bool AggregateCustomMetricAsMetric(SyntheticNodeCustomTestDataElementMetric metric)
        {
            if (!_doCustomInsightHandling)
            {
                return false;
            }

            bool result = false;
            FeederCustomTestDataElement customTestDataElement = FeederCustomTestDataElementJob.Instance?[metric.Id];
            if (customTestDataElement != null)
            {
                var customInsightOverride = customTestDataElement.MetricOverride;
                if (customInsightOverride.HasValue && _hashSetAllowedMetricOverride.Contains(customInsightOverride.Value))
                {
                    result = true;
                    _dictionaryMetricOverride = _dictionaryMetricOverride ?? new Dictionary<AvailablePartitionTestReportMetricType, ThinFloatMedianMeasurement>();
                    if (!_dictionaryMetricOverride.TryGetValue(customInsightOverride.Value, out var thinFloatMedianMeasurement))
                    {
                        thinFloatMedianMeasurement = new ThinFloatMedianMeasurement();
                        _dictionaryMetricOverride[customInsightOverride.Value] = thinFloatMedianMeasurement;
                    }
                    thinFloatMedianMeasurement.Aggregate(metric.Value);
                }
            }
            return result;
        }

        #endregion

        #region HTML Monitoring Interface

        /// <summary>
        /// Adds ten SSH measure columns and two override columns after the base header. The order
        /// must match GetMonitorContentAdditional cell for cell.
        /// </summary>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Append(base.GetMonitorHeaderAdditional(format));

            // Measures
            writer.Th("DNS<br/>Time")
                .Th("Connect<br/>Time")
                .Th("Key-Exchange<br/>Time")
                .Th("Authentication<br/>Time")
                .Th("Exec-Command<br/>Size")
                .Th("Exec-Command<br/>Time")
                .Th("Exec-Command-Results<br/>Size")
                .Th("Return-Code")
                .Th("Banner-Exchange<br>Time")
                .Th("Service-Exchange<br>Time")
            ;
            // non
            writer.Th("Dimension-Overrides");
            writer.Th("Metric-Overrides");
            return writer.ToString();
        }

        /// <summary>
        /// Cells follow the header order. The Exec-Command Size column has no backing field, so it
        /// always gets a blank cell.
        /// </summary>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Append(base.GetMonitorContentAdditional(format));

            // Measures
            writer.Td(MakeTdString(_dnsTimeMSec))
                .Td(MakeTdString(_connectTimeMSec))
                .Td(MakeTdString(_keyExchTimeMSec))
                .Td(MakeTdString(_authTimeMSec))
                .Td("&nbsp;")
                .Td(MakeTdString(_execCommandTimeMSec))
                .Td(MakeTdString(_execCommandResultsSize))
                .Td(MakeTdString(_returnCode))
                .Td(MakeTdString(BannerExchangeTimeMSec))
                .Td(MakeTdString(ServiceRequestExchangeTimeMSec))
            ;
            // Overrides are shown as nested key/value tables, and a blank cell is used when the
            // dictionary is null. Metric overrides show each measurement's average.
            if (_dictionaryDimensionOverride != null)
            {
                writer.Td().TableKeyValueHeader();
                foreach (var item in _dictionaryDimensionOverride)
                {
                    writer.TableKeyValueRecord(item.Key.ToString(), item.Value);
                }
                writer.TdEnd();
            }
            else
            {
                writer.Td("&nbsp;");
            }

            if (_dictionaryMetricOverride != null)
            {
                writer.Td().TableKeyValueHeader();
                foreach (var item in _dictionaryMetricOverride)
                {
                    writer.TableKeyValueRecord(item.Key.ToString(), item.Value.Average);
                }
                writer.TdEnd();
            }
            else
            {
                writer.Td("&nbsp;");
            }

            return writer.ToString();
        }

        #endregion

    }
}
