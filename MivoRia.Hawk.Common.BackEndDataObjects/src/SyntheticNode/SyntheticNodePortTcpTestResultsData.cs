/*
 * Presents a TCP port test result through the synthetic-node test result base by wrapping one
 * PortTcpData record and forwarding timings, sizes, address, content and failure flags to it.
 * Binary Write and Read put the base's fields first, then a version byte, then the PortTcpData
 * payload, so the two methods must keep the same order. Alert checks pick a normalized timing by
 * metric type or alert subtype and fall back to the base when none applies. Some checks also write
 * an error code into the shared PortTcpData, which later ErrorCode reads see, so a check can
 * change the result's own state.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
    /// <summary>
    /// Stores the TCP port test results for synthetic node.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SyntheticNodePortTcpTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData, IEquatable<SyntheticNodePortTcpTestResultsData> {
        /// <summary>
        /// Parameter under RandomizeVersionPortTcpKey with value 1, which Randomize uses to draw
        /// the version byte; it can refer to the const declared below because consts are fixed at
        /// compile time.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionPortTcp = new RandomizeParameter(RandomizeVersionPortTcpKey, 1);

        /// <summary>
        /// Version stamped by Write and checked by the VersionPortTcp setter and ValidateVersion.
        /// </summary>
        public const byte CurrentVersionValuePortTcp = 1;
        /// <summary>
        /// Key shared by the static randomize parameter and GetVersionParameters, so both read the
        /// same entry.
        /// </summary>
        public const string RandomizeVersionPortTcpKey = "SyntheticNodePortTcpTestResultsData.Version";

        /// <summary>
        /// Field initializers give a current version and an empty PortTcpData, so no member sees a
        /// null payload.
        /// </summary>
        public SyntheticNodePortTcpTestResultsData() {
        }

        public SyntheticNodePortTcpTestResultsData(bool isFrameworkData) : base(isFrameworkData) {
        }

        /// <summary>
        /// Clone relies on this copy. A new PortTcpData is built from the source's, so the copy and
        /// the original never hold the same payload instance.
        /// </summary>
        public SyntheticNodePortTcpTestResultsData(SyntheticNodePortTcpTestResultsData copyFrom) : base(copyFrom) {
            _versionPortTcp = copyFrom._versionPortTcp;
            _portTcpData = new PortTcpData(copyFrom._portTcpData);
        }

        /// <summary>
        /// The given payload is stored by reference, not copied. A null argument is dropped by the
        /// PortTcp setter and leaves the empty record from the field initializer.
        /// </summary>
        public SyntheticNodePortTcpTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, PortTcpData portTcpData) : base(copyFrom, true, false) {
            PortTcp = portTcpData;
        }

        private byte _versionPortTcp = CurrentVersionValuePortTcp;
        private PortTcpData _portTcpData = new PortTcpData();

        [DataMember]
        public PortTcpData PortTcp {
            get => _portTcpData;
            // Null is ignored so the payload is never replaced by null here; every forwarding
            // member dereferences _portTcpData without a check.
            set {
                if (value != null) {
                    _portTcpData = value;
                }
            }
        }

        /// <summary>
        /// Raw wait time, unlike ResponseTimeMSecWait, which returns the normalized value.
        /// </summary>
        public int ResponseTimeMSecWaitNotNormalized => _portTcpData.WaitTimeMSec;

        public byte VersionPortTcp {
            get => _versionPortTcp;
            // Only Randomize calls this setter, so randomized versions pass through
            // ValidateVersionForReading against CurrentVersionValuePortTcp.
            private set => _versionPortTcp = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValuePortTcp);
        }

        /// <summary>
        /// Sets the field directly with no validation, so tests can store versions the checked
        /// setter would not accept.
        /// </summary>
        public byte VersionPortTcpForUnitTest {
            get => _versionPortTcp;
            set => _versionPortTcp = value;
        }

        public override IPAddress Address => _portTcpData.Address;
        /// <summary>
        /// A zero wait-receive time makes the page length 0 whatever was received; for example
        /// ReceiveSize 512 with WaitReceiveTimeMSec 0 gives 0, and with 30 it gives 512.
        /// </summary>
        public override long? ByteLengthPage => _portTcpData.WaitReceiveTimeMSec == 0 ? 0 : _portTcpData.ReceiveSize;
        public override int? ByteLengthSend => _portTcpData.SendSize;
        /// <summary>
        /// A null page length counts as 0 bytes.
        /// </summary>
        public override long ByteLengthTotalPageWithoutLoadCheck => ByteLengthPage.GetValueOrDefault();
        public override object ContentData => _portTcpData.ReceiveData;
        public override int ErrorCode => (int) _portTcpData.ErrorCode;

        public override bool HasConnectionFailure => _portTcpData.HasConnectionFailure;

        public override bool HasDnsFailure => _portTcpData.HasDnsFailure;

        public override bool HasError => _portTcpData.HasError;

        public override bool HasObjectContentSystemFailure => _portTcpData.HasObjectContentSystemFailure;

        public override bool HasPageContentFailure => _portTcpData.HasPageContentFailure;

        public bool HasReceiveFailure => _portTcpData.HasReceiveFailure;

        public bool HasSendFailure => _portTcpData.HasSendFailure;

        public override bool HasSslFailure => _portTcpData.HasSslFailure;
        public override string Host => _portTcpData.Host;

        /// <summary>
        /// Uses HostAddress, whereas Host returns the Host field.
        /// </summary>
        public override string Name => _portTcpData.HostAddress;
        /// <summary>
        /// Apdex reuses the normalized load time.
        /// </summary>
        public override int ResponseTimeMSecApdex => ResponseTimeMSecLoad;
        public override int ResponseTimeMSecConnect => _portTcpData.ConnectTimeMSecNormalized;
        public override int ResponseTimeMSecDns => _portTcpData.DnsTimeMSecNormalized;
        public override int ResponseTimeMSecFirstByte => _portTcpData.FirstByteTimeMSecNormalized;
        public override int ResponseTimeMSecLoad => _portTcpData.LoadTimeMSecNormalized;
        public override int ResponseTimeMSecSend => _portTcpData.SendTimeMSecNormalized;
        /// <summary>
        /// A missing SSL time becomes 0, so connections without SSL report zero.
        /// </summary>
        public override int ResponseTimeMSecSsl => _portTcpData.SslTimeMSecNormalized ?? 0;
        public override int ResponseTimeMSecReceive => _portTcpData.ReceiveTimeMSecNormalized;
        public override int ResponseTimeMSecWait => _portTcpData.WaitTimeMSecNormalized;
        public override int ResponseTimeMSecWaitReceive => _portTcpData.WaitReceiveTimeMSecNormalized;

        /// <summary>
        /// First gets the base class's parameters for its version 2, then adds this class's version
        /// entry under RandomizeVersionPortTcpKey using the requested version and
        /// CurrentVersionValuePortTcp.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            IDictionary<string, RandomizeParameter> copiedParameters = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(2, parameters);
            return RandomizeUtility.GetVersionParameters(version, copiedParameters, CurrentVersionValuePortTcp, RandomizeVersionPortTcpKey);
        }

        public override object Clone() {
            return new SyntheticNodePortTcpTestResultsData(this);
        }

        /// <summary>
        /// Order must match Read: base fields, then the version byte, then the payload. The version
        /// field is passed by ref, so ValidateVersionForWriting can change the stored value before
        /// it is written.
        /// </summary>
        public override void Write(BinaryWriter writer) {
            base.Write(writer);
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionPortTcp, CurrentVersionValuePortTcp));
            _portTcpData.Write(writer);
        }

        /// <summary>
        /// Reads in the same order as Write. The version byte is stored raw, without the setter's
        /// check; ValidateVersion compares it later. The payload is read into the existing
        /// PortTcpData instance.
        /// </summary>
        public override void Read(BinaryReader reader) {
            base.Read(reader);
            _versionPortTcp = reader.ReadByte();
            ((BaseVersionedData) _portTcpData).Read(reader);
        }

        /// <summary>
        /// Clears the payload in place and keeps the same instance.
        /// </summary>
        public override void Clear() {
            base.Clear();
            _portTcpData.Clear();
        }

        /// <summary>
        /// Any result that is not a TCP port result, including null, compares unequal.
        /// </summary>
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other) {
            var portTcpObj = other as SyntheticNodePortTcpTestResultsData;
            if (portTcpObj == null) {
                return false;
            }

            return Equals(portTcpObj);
        }

        /// <summary>
        /// Equal only when the base fields, the version byte and the payload all match.
        /// </summary>
        public bool Equals(SyntheticNodePortTcpTestResultsData other) {
            bool result = base.Equals(other) && _versionPortTcp.Equals(other._versionPortTcp) && _portTcpData.Equals(other._portTcpData);

            return result;
        }

        /// <summary>
        /// Goes through the private setter so the drawn version is checked, then randomizes the
        /// payload with the same parameters.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            base.Randomize(parameters);

            VersionPortTcp = RandomizeUtility.RandomByte(parameters, RandomizeVersionPortTcp);
            _portTcpData.Randomize(parameters);
        }

        /// <summary>
        /// A result with an error gives null at once, without asking the base. Otherwise the metric
        /// type id is used when present, else the alert subtype. A raw time of 0 counts as not
        /// measured and leaves the result null. For example, ConnectTimeMSec 0 for
        /// PortTcpConnectTime returns the base's value, while 120 returns the normalized connect
        /// time.
        /// </summary>
        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue) {
            if (HasError) {
                return null;
            }

            int? result = null;

            // With no metric type the alert subtype decides which timing is read; unmatched
            // subtypes leave the result null.
            if (alertGroupItem.MetricTypeId == null) {
                switch ((AvailableAlertSubtype) alertGroupItem.AlertSubtypeId) {
                    case AvailableAlertSubtype.PortTcpConnectTime:
                        if (_portTcpData.ConnectTimeMSec != 0) {
                            result = _portTcpData.ConnectTimeMSecNormalized;
                        }

                        break;
                    case AvailableAlertSubtype.PortTcpDnsTime:
                        if (_portTcpData.DnsTimeMSec != 0) {
                            result = _portTcpData.DnsTimeMSecNormalized;
                        }

                        break;
                    // Global time maps to the combined wait-and-receive timing.
                    case AvailableAlertSubtype.PortTcpGlobalTime:
                        if (_portTcpData.WaitReceiveTimeMSec != 0) {
                            result = _portTcpData.WaitReceiveTimeMSecNormalized;
                        }

                        break;
                    case AvailableAlertSubtype.PortTcpReceiveTime:
                        if (_portTcpData.ReceiveTimeMSec != 0) {
                            result = _portTcpData.ReceiveTimeMSecNormalized;
                        }

                        break;
                    case AvailableAlertSubtype.PortTcpSendTime:
                        if (_portTcpData.SendTimeMSec != 0) {
                            result = _portTcpData.SendTimeMSecNormalized;
                        }

                        break;
                    case AvailableAlertSubtype.PortTcpServerResponseTime:
                        if (_portTcpData.ServerResponseTimeMSec != 0) {
                            result = _portTcpData.ServerResponseTimeMSecNormalized;
                        }

                        break;
                    // SSL time is nullable, so only null means not measured; a measured 0 is
                    // returned.
                    case AvailableAlertSubtype.PortTcpSslTime:
                        if (_portTcpData.SslTimeMSec != null) {
                            result = _portTcpData.SslTimeMSecNormalized;
                        }

                        break;
                    case AvailableAlertSubtype.PortTcpTimeToFirstByte:
                        if (_portTcpData.FirstByteTimeMSec != 0) {
                            result = _portTcpData.FirstByteTimeMSecNormalized;
                        }

                        break;
                    case AvailableAlertSubtype.PortTcpTotalTimeToReceive:
                        if (_portTcpData.LoadTimeMSec != 0) {
                            result = _portTcpData.LoadTimeMSecNormalized;
                        }

                        break;
                    case AvailableAlertSubtype.PortTcpWaitTime:
                        if (_portTcpData.WaitTimeMSec != 0) {
                            result = _portTcpData.WaitTimeMSecNormalized;
                        }

                        break;
                }
            } else {
                // Partition report metric types map to the same timings as the matching alert
                // subtypes.
                switch ((AvailablePartitionTestReportMetricType) alertGroupItem.MetricTypeId) {
                    case AvailablePartitionTestReportMetricType.TcpConnectionTime:
                        if (_portTcpData.ConnectTimeMSec != 0) {
                            result = _portTcpData.ConnectTimeMSecNormalized;
                        }

                        break;
                    case AvailablePartitionTestReportMetricType.TcpDnsLookUpTime:
                        if (_portTcpData.DnsTimeMSec != 0) {
                            result = _portTcpData.DnsTimeMSecNormalized;
                        }

                        break;
                    case AvailablePartitionTestReportMetricType.TcpReceiveTime:
                        if (_portTcpData.ReceiveTimeMSec != 0) {
                            result = _portTcpData.ReceiveTimeMSecNormalized;
                        }

                        break;
                    case AvailablePartitionTestReportMetricType.TcpSendTime:
                        if (_portTcpData.SendTimeMSec != 0) {
                            result = _portTcpData.SendTimeMSecNormalized;
                        }

                        break;
                    case AvailablePartitionTestReportMetricType.TcpServerResponseTime:
                        if (_portTcpData.ServerResponseTimeMSec != 0) {
                            result = _portTcpData.ServerResponseTimeMSecNormalized;
                        }

                        break;
                    case AvailablePartitionTestReportMetricType.TcpSslTime:
                        if (_portTcpData.SslTimeMSec != null) {
                            result = _portTcpData.SslTimeMSecNormalized;
                        }

                        break;
                    case AvailablePartitionTestReportMetricType.TcpTimeToFirstByte:
                        if (_portTcpData.FirstByteTimeMSec != 0) {
                            result = _portTcpData.FirstByteTimeMSecNormalized;
                        }

                        break;
                    case AvailablePartitionTestReportMetricType.TcpTotalTimeToReceive:
                        if (_portTcpData.LoadTimeMSec != 0) {
                            result = _portTcpData.LoadTimeMSecNormalized;
                        }

                        break;
                    case AvailablePartitionTestReportMetricType.TcpGlobalTime:
                        if (_portTcpData.WaitReceiveTimeMSec != 0) {
                            result = _portTcpData.WaitReceiveTimeMSecNormalized;
                        }

                        break;
                    case AvailablePartitionTestReportMetricType.TcpWaitTime:
                        if (_portTcpData.WaitTimeMSec != 0) {
                            result = _portTcpData.WaitTimeMSecNormalized;
                        }

                        break;
                }
            }

            // Null from either switch falls back to the base implementation.
            return result ?? base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
        }

        public override BaseSyntheticNodeRawData CreateRawData() {
            return new SyntheticNodePortTcpRawData();
        }

        /// <summary>
        /// Classifies the errorCode argument, not this result's own code. The predicates are tried
        /// in order and the first match wins; the None code gives None, and a code matching no
        /// predicate gives System.
        /// </summary>
        public override AvailableSyntheticErrorType GetErrorType(int errorCode) {
            AvailableSyntheticErrorType result = AvailableSyntheticErrorType.None;
            if (errorCode != (int) AvailablePortTcpErrorCode.None) {
                if (PortTcpData.IsErrorDns(errorCode)) {
                    result = AvailableSyntheticErrorType.Dns;
                } else if (PortTcpData.IsErrorConnection(errorCode)) {
                    result = AvailableSyntheticErrorType.Connection;
                } else if (PortTcpData.IsErrorSsl(errorCode)) {
                    result = AvailableSyntheticErrorType.Ssl;
                } else if (PortTcpData.IsErrorObjectContentSystem(errorCode)) {
                    result = AvailableSyntheticErrorType.ShellException;
                } else if (PortTcpData.IsErrorPageContent(errorCode)) {
                    result = AvailableSyntheticErrorType.QueryContentCheckFailure;
                } else {
                    result = AvailableSyntheticErrorType.System;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the base, then this class's version, then the payload's own versions.
        /// </summary>
        public override void ValidateVersion() {
            base.ValidateVersion();

            BinaryFileUtility.ValidateVersion(this, "VersionPortTcp", VersionPortTcp, CurrentVersionValuePortTcp);
            _portTcpData?.ValidateVersion();
        }

        /// <summary>
        /// Adds a PortTcp row after the base's rows, showing the payload in the object-type-only
        /// monitor format.
        /// </summary>
        protected override void GetMonitorContent(HtmlWriter writer) {
            const MonitorFormat monitorFormat = MonitorFormat.ObjectTypeOnly;

            base.GetMonitorContent(writer);
            writer.TableKeyValueRecord("PortTcp", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _portTcpData));
        }

        /// <summary>
        /// Reports a page failure when the payload has an error and the alert does not ignore it.
        /// Only errorCode is set, cast to ushort; the other ref values stay unchanged.
        /// </summary>
        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName) {
            bool result = _portTcpData.HasError && !IsErrorIgnorable(alertGroupItem);
            if (result) {
                errorCode = (ushort) _portTcpData.ErrorCode;
            }

            return result;
        }

        /// <summary>
        /// Only PageContentTooSmallBytes fails here, and it also stores PageContentTooSmall in the
        /// payload, so ErrorCode changes as a side effect. Every other subtype returns true.
        /// </summary>
        protected override bool CheckAlertByteLengthPageFailure(FeederAlertGroupItem alertGroupItem) {
            bool result = true;
            switch ((AvailableAlertSubtype) alertGroupItem.AlertSubtypeId) {
                case AvailableAlertSubtype.PageContentTooSmallBytes: {
                    _portTcpData.ErrorCode = AvailablePortTcpErrorCode.PageContentTooSmall;
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// When the base returns true and the alert is treated as a page failure, the three
        /// page-content subtypes return false and store the matching error code in the payload.
        /// Other subtypes return true, and a false result from the base is passed through
        /// unchanged.
        /// </summary>
        protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue) {
            bool result = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
            if (result && alertGroupItem.DoTreatAsPageFailure) {
                result = false;

                switch ((AvailableAlertSubtype) alertGroupItem.AlertSubtypeId) {
                    case AvailableAlertSubtype.PageContentContainsString: {
                        _portTcpData.ErrorCode = AvailablePortTcpErrorCode.PageContentContainsString;
                        break;
                    }

                    case AvailableAlertSubtype.PageContentDoesNotContainString: {
                        _portTcpData.ErrorCode = AvailablePortTcpErrorCode.PageContentDoesNotContainString;
                        break;
                    }

                    case AvailableAlertSubtype.PageContentXPathExists: {
                        _portTcpData.ErrorCode = AvailablePortTcpErrorCode.PageContentXPathExists;
                        break;
                    }

                    default: {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// When the base returns true and the alert is treated as a page failure, only
        /// AddressNotConnected returns false and stores its error code in the payload. Every other
        /// subtype returns true.
        /// </summary>
        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex) {
            bool result = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
            if (result && alertGroupItem.DoTreatAsPageFailure) {
                result = false;

                switch ((AvailableAlertSubtype) alertGroupItem.AlertSubtypeId) {
                    case AvailableAlertSubtype.AddressNotConnected: {
                        _portTcpData.ErrorCode = AvailablePortTcpErrorCode.AddressNotConnected;
                        break;
                    }

                    default: {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }
    }
}
