/*
 * Wraps one PortTcpData record, which holds the timings, sizes, error code and received data of a
 * TCP port test, and exposes it through the overrides the synthetic-node test result base classes
 * expect. Most properties read straight from the held PortTcpData, and the class adds a one-byte
 * format version of its own. Write and Read handle the base data first, then the version byte,
 * then the PortTcpData, so the two must keep the same order. For alerts, a timing is picked by
 * alert subtype or metric type, with a fallback to the base class. Several alert checks also
 * rewrite the stored error code when a passed check is to be treated as a page failure.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Only PortTcp is marked as a DataMember here, so data-contract serialization carries the
    /// PortTcpData but not the version byte, which only the binary Write and Read carry.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SyntheticNodePortTcpTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData, IEquatable<SyntheticNodePortTcpTestResultsData>
    {
        #region Constants

        /// <summary>
        /// Passed with the stored version to the validation helpers in VersionPortTcp, Write and
        /// ValidateVersion, and used as this class's version in GetVersionParameters.
        /// </summary>
        public const byte CurrentVersionValuePortTcp = 1;
        /// <summary>
        /// Key under which randomize parameters hold the version values for this class;
        /// GetVersionParameters hands it to RandomizeUtility.
        /// </summary>
        public const string RandomizeVersionPortTcpKey = "SyntheticNodePortTcpTestResultsData.Version";

        /// <summary>
        /// Lists only the current version as the candidate value that RandomByte receives in
        /// Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionPortTcp = new RandomizeParameter(
            RandomizeVersionPortTcpKey,
            new long[] { CurrentVersionValuePortTcp });

        #endregion

        #region Properties and fields

        /// <summary>
        /// Serialized through the data contract; the other members dereference _portTcpData without
        /// null checks, which is why the setter refuses null.
        /// </summary>
        [DataMember]
        public PortTcpData PortTcp
        {
            get
            {
                return _portTcpData;
            }
            set
            {
                // A null value is ignored, so the field keeps its previous PortTcpData instead of
                // being cleared.
                if (value != null)
                    _portTcpData = value;
            }
        }

        /// <summary>
        /// Raw wait time, unlike ResponseTimeMSecWait, which returns the normalized value.
        /// </summary>
        public int ResponseTimeMSecWaitNotNormalized
        {
            get
            {
                return _portTcpData.WaitTimeMSec;
            }
        }

        public byte VersionPortTcp
        {
            get { return _versionPortTcp; }
            // Randomize writes through this setter, so randomized values pass the same read
            // validation as stored ones.
            private set { _versionPortTcp = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValuePortTcp); }
        }

        public byte VersionPortTcpForUnitTest
        {
            get { return _versionPortTcp; }
            // Sets the field directly without validation, so a test can store any version, which
            // Write and ValidateVersion then check.
            set { _versionPortTcp = value; } // Internal use only!
        }

        public override System.Net.IPAddress Address
        {
            get
            {
                return _portTcpData.Address;
            }
        }

        public override long? ByteLengthPage
        {
            get
            {
                // The received size counts only when a wait-receive time was recorded; for
                // example, ReceiveSize 512 with WaitReceiveTimeMSec 0 reports 0.
                return _portTcpData.WaitReceiveTimeMSec != 0 ? _portTcpData.ReceiveSize : 0;
            }
        }

        public override int? ByteLengthSend
        {
            get
            {
                return _portTcpData.SendSize;
            }
        }

        public override long ByteLengthTotalPageWithoutLoadCheck
        {
            get
            {
                // A null ByteLengthPage becomes 0.
                return ByteLengthPage.GetValueOrDefault();
            }
        }

        public override object ContentData
        {
            get
            {
                return _portTcpData.ReceiveData;
            }
        }

        public override int ErrorCode
        {
            get
            {
                // The PortTcpData error code is an enum and is cast to its integer value.
                return (int)_portTcpData.ErrorCode;
            }
        }

        public override bool HasConnectionFailure
        {
            get
            {
                return _portTcpData.HasConnectionFailure;
            }
        }

        public override bool HasDnsFailure
        {
            get
            {
                return _portTcpData.HasDnsFailure;
            }
        }

        public override bool HasError
        {
            get
            {
                return _portTcpData.HasError;
            }
        }

        public override bool HasObjectContentSystemFailure
        {
            get
            {
                return _portTcpData.HasObjectContentSystemFailure;
            }
        }

        public override bool HasPageContentFailure
        {
            get
            {
                return _portTcpData.HasPageContentFailure;
            }
        }

        public bool HasReceiveFailure
        {
            get
            {
                return _portTcpData.HasReceiveFailure;
            }
        }

        public bool HasSendFailure
        {
            get
            {
                return _portTcpData.HasSendFailure;
            }
        }

        public override bool HasSslFailure => _portTcpData.HasSslFailure;

        public override string Host
        {
            get
            {
                return _portTcpData.Host;
            }
        }

        public override string Name
        {
            get
            {
                // Name comes from HostAddress, not from Host.
                return _portTcpData.HostAddress;
            }
        }

        public override int ResponseTimeMSecApdex
        {
            get
            {
                // The Apdex time reuses the normalized load time.
                return ResponseTimeMSecLoad;
            }
        }

        public override int ResponseTimeMSecConnect
        {
            get
            {
                return _portTcpData.ConnectTimeMSecNormalized;
            }
        }

        public override int ResponseTimeMSecDns
        {
            get
            {
                return _portTcpData.DnsTimeMSecNormalized;
            }
        }

        public override int ResponseTimeMSecFirstByte
        {
            get
            {
                return _portTcpData.FirstByteTimeMSecNormalized;
            }
        }

        public override int ResponseTimeMSecLoad
        {
            get
            {
                return _portTcpData.LoadTimeMSecNormalized;
            }
        }

        public override int ResponseTimeMSecSend
        {
            get
            {
                return _portTcpData.SendTimeMSecNormalized;
            }
        }

        public override int ResponseTimeMSecSsl
        {
            get
            {
                // The SSL time is nullable; with no value, 0 is reported.
                return _portTcpData.SslTimeMSecNormalized.GetValueOrDefault();
            }
        }

        public override int ResponseTimeMSecReceive
        {
            get
            {
                return _portTcpData.ReceiveTimeMSecNormalized;
            }
        }

        public override int ResponseTimeMSecWait
        {
            get
            {
                return _portTcpData.WaitTimeMSecNormalized;
            }
        }

        public override int ResponseTimeMSecWaitReceive
        {
            get
            {
                return _portTcpData.WaitReceiveTimeMSecNormalized;
            }
        }

        /// <summary>
        /// Starts at the current version, so a new or default-constructed instance writes version 1
        /// unless changed.
        /// </summary>
        private byte _versionPortTcp = CurrentVersionValuePortTcp;
        /// <summary>
        /// Created eagerly so members can dereference it before any PortTcp assignment or Read.
        /// </summary>
        private PortTcpData _portTcpData = new PortTcpData();

        #endregion

        #region Constructors

        public SyntheticNodePortTcpTestResultsData()
        {
        }

        public SyntheticNodePortTcpTestResultsData(bool applySyntheticNodeMachineName)
            : base(applySyntheticNodeMachineName)
        {
        }

        public SyntheticNodePortTcpTestResultsData(SyntheticNodePortTcpTestResultsData copyFrom)
            : base(copyFrom)
        {
            _versionPortTcp = copyFrom._versionPortTcp;
            // Copies through the PortTcpData copy constructor, so the new instance gets its own
            // PortTcpData rather than sharing the source's.
            _portTcpData = new PortTcpData(copyFrom._portTcpData);
        }

        public SyntheticNodePortTcpTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, PortTcpData portTcpData)
            : base(copyFrom, true, false)
        {
            // Goes through the setter, so a null portTcpData leaves the fresh empty PortTcpData in
            // place.
            PortTcp = portTcpData;
        }

        #endregion

        #region Functions

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Requests the base parameters for a fixed version 2 whatever the version argument is;
            // only the call below uses the argument.
            var parametersResult = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(2, parameters);

            // Adds this class's version entry, keyed by RandomizeVersionPortTcpKey, to the base
            // result.
            return RandomizeUtility.GetVersionParameters(version, parametersResult, CurrentVersionValuePortTcp, RandomizeVersionPortTcpKey);
        }

        #endregion

        #region Functions - virtual

        // ICloneable
        public override object Clone()
        {
            // Clones through the copy constructor, so the clone has its own PortTcpData.
            return new SyntheticNodePortTcpTestResultsData(this);
        }

        // IBinaryReaderWriter
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The version field is passed by ref, so the helper can change the stored version
            // before the byte is written.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionPortTcp, CurrentVersionValuePortTcp));

            // The PortTcpData is written after the version byte; Read expects exactly this order.
            _portTcpData.Write(writer);
        }

        // IBinaryReaderWriter
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Read as a raw byte without the check the VersionPortTcp setter applies;
            // ValidateVersion checks it later.
            _versionPortTcp = reader.ReadByte();
            _portTcpData.Read(reader);
        }

        // IBinaryReaderWriter
        public override void Clear()
        {
            base.Clear();

            // Empties the PortTcpData in place; the version field is left as it was.
            _portTcpData.Clear();
        }

        // IEquatable
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            // Null or any other derived type yields false; only a
            // SyntheticNodePortTcpTestResultsData reaches the typed comparison.
            return (other as SyntheticNodePortTcpTestResultsData) is var syntheticNodeOther && syntheticNodeOther != null ? Equals(syntheticNodeOther) : false;
        }

        // IEquatable
        public bool Equals(SyntheticNodePortTcpTestResultsData other)
        {
            // Compares the base fields first, then the version byte, then the PortTcpData,
            // stopping at the first mismatch.
            var result = base.Equals(other)
                && _versionPortTcp.Equals(other._versionPortTcp)
                && _portTcpData.Equals(other._portTcpData);

            return result;
        }

        // IRandomize
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // Randomized after the base data and before the PortTcpData, the same order the binary
            // format uses.
            VersionPortTcp = RandomizeUtility.RandomByte(parameters, RandomizeVersionPortTcp);

            _portTcpData.Randomize(parameters);
        }

        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            // Holds the chosen normalized timing, or null when the metric is not covered or was
            // not measured; null triggers the base fallback.
            int? responseTimeNonNormalized;

            // A failed test returns null at once, without falling back to the base class.
            if (HasError)
                return null;
            else if (!alertGroupItem.MetricTypeId.HasValue)
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    // Without a metric type the alert subtype chooses the timing. In each case a
                    // raw value of 0 counts as not measured: for example, ConnectTimeMSec 0 gives
                    // null, while ConnectTimeMSec 35 gives ConnectTimeMSecNormalized.
                    case AvailableAlertSubtype.TimeTcpConnectMSec:
                        responseTimeNonNormalized = _portTcpData.ConnectTimeMSec != 0 ? new int?(_portTcpData.ConnectTimeMSecNormalized) : (int?)null;
                        break;
                    case AvailableAlertSubtype.TimeTcpDnsMSec:
                        responseTimeNonNormalized = _portTcpData.DnsTimeMSec != 0 ? new int?(_portTcpData.DnsTimeMSecNormalized) : (int?)null;
                        break;
                    case AvailableAlertSubtype.TimeTcpLastActivityMSec:
                        responseTimeNonNormalized = _portTcpData.WaitReceiveTimeMSec != 0 ? new int?(_portTcpData.WaitReceiveTimeMSecNormalized) : (int?)null;
                        break;
                    case AvailableAlertSubtype.TimeTcpReceiveMSec:
                        responseTimeNonNormalized = _portTcpData.ReceiveTimeMSec != 0 ? new int?(_portTcpData.ReceiveTimeMSecNormalized) : (int?)null;
                        break;
                    case AvailableAlertSubtype.TimeTcpSendMSec:
                        responseTimeNonNormalized = _portTcpData.SendTimeMSec != 0 ? new int?(_portTcpData.SendTimeMSecNormalized) : (int?)null;
                        break;
                    case AvailableAlertSubtype.TimeTcpServerResponseMSec:
                        responseTimeNonNormalized = _portTcpData.ServerResponseTimeMSec != 0 ? new int?(_portTcpData.ServerResponseTimeMSecNormalized) : (int?)null;
                        break;
                    case AvailableAlertSubtype.TimeTcpSslMSec:
                        // SSL is nullable, so presence is tested instead of nonzero; a measured
                        // SSL time of 0 still yields a value.
                        responseTimeNonNormalized = _portTcpData.SslTimeMSec is var sslTime && sslTime.HasValue ? _portTcpData.SslTimeMSecNormalized : (int?)null;
                        break;
                    case AvailableAlertSubtype.TimeTcpTTFBMSec:
                        responseTimeNonNormalized = _portTcpData.FirstByteTimeMSec != 0 ? new int?(_portTcpData.FirstByteTimeMSecNormalized) : (int?)null;
                        break;
                    case AvailableAlertSubtype.TimeTcpTotalMSec:
                        responseTimeNonNormalized = _portTcpData.LoadTimeMSec != 0 ? new int?(_portTcpData.LoadTimeMSecNormalized) : (int?)null;
                        break;
                    case AvailableAlertSubtype.TimeTcpReceiveDurationMSec:
                        responseTimeNonNormalized = _portTcpData.WaitTimeMSec != 0 ? new int?(_portTcpData.WaitTimeMSecNormalized) : (int?)null;
                        break;
                    // Subtypes not listed fall through to the base class.
                    default:
                        responseTimeNonNormalized = null;
                        break;
                }
            else
                switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value)
                {
                    // With a metric type the same timings are picked by metric instead, under the
                    // same rule that 0 means not measured.
                    case AvailablePartitionTestReportMetricType.AverageResponseTimeConnect:
                        responseTimeNonNormalized = _portTcpData.ConnectTimeMSec != 0 ? new int?(_portTcpData.ConnectTimeMSecNormalized) : (int?)null;
                        break;
                    case AvailablePartitionTestReportMetricType.AverageResponseTimeDns:
                        responseTimeNonNormalized = _portTcpData.DnsTimeMSec != 0 ? new int?(_portTcpData.DnsTimeMSecNormalized) : (int?)null;
                        break;
                    case AvailablePartitionTestReportMetricType.AverageResponseTimeReceive:
                        responseTimeNonNormalized = _portTcpData.ReceiveTimeMSec != 0 ? new int?(_portTcpData.ReceiveTimeMSecNormalized) : (int?)null;
                        break;
                    case AvailablePartitionTestReportMetricType.AverageResponseTimeSend:
                        responseTimeNonNormalized = _portTcpData.SendTimeMSec != 0 ? new int?(_portTcpData.SendTimeMSecNormalized) : (int?)null;
                        break;
                    case AvailablePartitionTestReportMetricType.AverageResponseTimeServerResponseTime:
                        responseTimeNonNormalized = _portTcpData.ServerResponseTimeMSec != 0 ? new int?(_portTcpData.ServerResponseTimeMSecNormalized) : (int?)null;
                        break;
                    case AvailablePartitionTestReportMetricType.AverageResponseTimeSsl:
                        // As with the SSL subtype above, only a missing SSL time gives null.
                        responseTimeNonNormalized = _portTcpData.SslTimeMSec is var sslTime && sslTime.HasValue ? _portTcpData.SslTimeMSecNormalized : (int?)null;
                        break;
                    case AvailablePartitionTestReportMetricType.AverageResponseTimeTTFB:
                        responseTimeNonNormalized = _portTcpData.FirstByteTimeMSec != 0 ? new int?(_portTcpData.FirstByteTimeMSecNormalized) : (int?)null;
                        break;
                    case AvailablePartitionTestReportMetricType.AverageResponseTimeTotal:
                        responseTimeNonNormalized = _portTcpData.LoadTimeMSec != 0 ? new int?(_portTcpData.LoadTimeMSecNormalized) : (int?)null;
                        break;
                    case AvailablePartitionTestReportMetricType.AverageResponseTimeLastActivity:
                        responseTimeNonNormalized = _portTcpData.WaitReceiveTimeMSec != 0 ? new int?(_portTcpData.WaitReceiveTimeMSecNormalized) : (int?)null;
                        break;
                    case AvailablePartitionTestReportMetricType.AverageResponseTimeReceiveDuration:
                        responseTimeNonNormalized = _portTcpData.WaitTimeMSec != 0 ? new int?(_portTcpData.WaitTimeMSecNormalized) : (int?)null;
                        break;
                    default:
                        responseTimeNonNormalized = null;
                        break;
                }

            // Any null from the switches defers to the base implementation with the same
            // arguments.
            return responseTimeNonNormalized ?? base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
        }

        public override BaseSyntheticNodeRawData CreateRawData()
        {
            // Supplies the raw-data type that pairs with TCP port results.
            return new SyntheticNodePortTcpRawData();
        }

        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            AvailableSyntheticErrorType result = AvailableSyntheticErrorType.None;

            // Code 0 means no error; otherwise the checks run in this order, so a code matching
            // more than one class takes the first match. A page-content code maps to ErrorOther,
            // and any unmatched code maps to ObjectContentUser.
            if (errorCode != 0)
            {
                if (PortTcpData.IsErrorDns(errorCode))
                    result = AvailableSyntheticErrorType.Dns;
                else if (PortTcpData.IsErrorConnection(errorCode))
                    result = AvailableSyntheticErrorType.Connect;
                else if (PortTcpData.IsErrorSsl(errorCode))
                    result = AvailableSyntheticErrorType.Ssl;
                else if (PortTcpData.IsErrorObjectContentSystem(errorCode))
                    result = AvailableSyntheticErrorType.ObjectContentSystem;
                else if (PortTcpData.IsErrorPageContent(errorCode))
                    result = AvailableSyntheticErrorType.ErrorOther;
                else
                    result = AvailableSyntheticErrorType.ObjectContentUser;
            }

            return result;
        }

        // IVersionValidator
        public override void ValidateVersion()
        {
            base.ValidateVersion();

            this.ValidateVersion(nameof(VersionPortTcp), VersionPortTcp, CurrentVersionValuePortTcp);
            // The null-conditional call skips the PortTcpData check if the field is null.
            _portTcpData?.ValidateVersion();
        }

        #endregion

        #region Functions - protected

        // IMonitorContent
        protected override void GetMonitorContent(HtmlWriter writer)
        {
            const MonitorFormat monitorFormat = MonitorFormat.Object;

            base.GetMonitorContent(writer);

            // Adds the PortTcpData as a single object-formatted row after the base rows.
            writer.TableKeyValueRecord(nameof(PortTcp), MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _portTcpData));
        }

        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
        {
            // A page failure needs both an error in the PortTcpData and an alert that does not
            // ignore this error.
            var checkAlertPageFailureOk = _portTcpData.HasError && !IsErrorIgnorable(alertGroupItem);

            if (checkAlertPageFailureOk)
                errorCode = (ushort)_portTcpData.ErrorCode;

            return checkAlertPageFailureOk;
        }

        protected override bool CheckAlertByteLengthPageFailure(FeederAlertGroupItem alertGroupItem)
        {
            var checkAlertByteLengthPageFailureOk = true;

            // Only the RetrieveSizeBytes subtype fails here; every other subtype passes.
            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.RetrieveSizeBytes:
                    // Changes the stored error code as a side effect, so ErrorCode and a later
                    // Write report the too-small length error.
                    _portTcpData.ErrorCode = AvailablePortTcpErrorCode.PortTcpErrorInvalidLengthTooSmall;

                    checkAlertByteLengthPageFailureOk = false;
                    break;
            }

            return checkAlertByteLengthPageFailureOk;
        }

        protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue)
        {
            var checkAlertContentMatchOk = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);

            // Applies only when the base check passed and the alert asks for page-failure
            // treatment; a base failure is returned unchanged.
            if (checkAlertContentMatchOk && alertGroupItem.DoTreatAsPageFailure)
            {
                // Assumed to fail unless the subtype is not one of the three content checks below.
                checkAlertContentMatchOk = false;

                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.ContainsAnyExpected:
                        _portTcpData.ErrorCode = AvailablePortTcpErrorCode.PortTcpErrorContentDoesNotContainAnyExpected;
                        break;
                    case AvailableAlertSubtype.ContainsNoneUnexpected:
                        _portTcpData.ErrorCode = AvailablePortTcpErrorCode.PortTcpErrorContentContainsUnexpected;
                        break;
                    case AvailableAlertSubtype.ContainsAllExpected:
                        _portTcpData.ErrorCode = AvailablePortTcpErrorCode.PortTcpErrorContentDoesNotContainAllExpected;
                        break;
                    default:
                        // Other subtypes keep the passed result and leave the error code
                        // unchanged.
                        checkAlertContentMatchOk = true;
                        break;
                }
            }

            return checkAlertContentMatchOk;
        }

        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex)
        {
            // Same pattern as the content check: a passed base result can become a failure when
            // page-failure treatment is requested.
            var checkAlertAddressOk = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);

            if (checkAlertAddressOk && alertGroupItem.DoTreatAsPageFailure)
            {
                checkAlertAddressOk = false;

                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.NetworkErrorNoResolution:
                        // Only the no-resolution subtype becomes a failure, and it records the
                        // address-not-found error code in the PortTcpData.
                        _portTcpData.ErrorCode = AvailablePortTcpErrorCode.PortTcpErrorAddressNotFound;
                        break;
                    default:
                        // Other subtypes keep the passed result and the current error code.
                        checkAlertAddressOk = true;
                        break;
                }
            }

            return checkAlertAddressOk;
        }

        #endregion
    }
}
