/*
 * Holds the measured timings, byte and item counters, step naming and failure text of one step of
 * a synthetic WebSocket test, and optionally a chain of later steps through the next-step link.
 * Values come in through Update from live test results or through Randomize for generated data.
 * They go out and back in through a versioned binary record, JSON dictionaries and XML nodes, and
 * feed reporting through dimension keys, metric values, measurement aggregation, text macros and
 * an HTML monitor row. The WebSocket version byte controls which fields the binary record carries
 * and which ones Randomize fills, so writers, readers and the generator must stay in step. Every
 * operation that touches the next step recurses into it, so the whole chain is copied, serialized,
 * cached and compared as one value.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion usings

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
    /// <summary>
    /// Extends the shared custom synthetic raw data with WebSocket-specific fields. Each instance
    /// is one transaction step, and the next-step link makes it a singly linked list of steps.
    /// </summary>
    public class SyntheticNodeWebSocketRawData
        : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeWebSocketRawData>, ISyntheticTestRawStepData {

        /// <summary>
        /// Prefix for the randomize keys below, so each parameter key is scoped to this class, for
        /// example "SyntheticNodeWebSocketRawData.BytesSent".
        /// </summary>
        private const String ThisClass = "SyntheticNodeWebSocketRawData";

        #region consts

        /// <summary>
        /// Newest layout of the WebSocket part of the binary record. Each increment adds fields:
        /// above 1 wire and client time, above 2 redirect time, above 3 handshake time, above 4 the
        /// plain step name, above 5 the step index, above 6 the transaction command failure text.
        /// </summary>
        public const Byte CurrentVersionValueWebSocket = 7;

        /// <summary>
        /// Keys under which callers can override the matching default randomize parameters in the
        /// dictionary given to Randomize.
        /// </summary>
        public const String RandomizeVersionWebSocketKey = ThisClass + ".Version";
        public const String RandomizeBytesReceivedKey = ThisClass + ".BytesReceived";
        public const String RandomizeBytesSentKey = ThisClass + ".BytesSent";
        public const String RandomizeClientTimeMSecKey = ThisClass + ".ClientTimeMSec";
        public const String RandomizeConnectTimeMSecKey = ThisClass + ".ConnectTimeMSec";
        public const String RandomizeDnsTimeMSecKey = ThisClass + ".DnsTimeMSec";
        public const String RandomizeErrorCodeKey = ThisClass + ".ErrorCode";
        public const String RandomizeHandshakeTimeMSecKey = ThisClass + ".HandshakeTimeMSec";
        public const String RandomizeHasRedirectionKey = ThisClass + ".HasRedirection";
        public const String RandomizeHasNextStepKey = ThisClass + ".HasNextStep";
        public const String RandomizeIsSecureKey = ThisClass + ".IsSecure";
        public const String RandomizeItemsReceivedKey = ThisClass + ".ItemsReceived";
        public const String RandomizeItemsSentKey = ThisClass + ".ItemsSent";
        public const String RandomizeSendTimeMSecKey = ThisClass + ".SendTimeMSec";
        public const String RandomizeSslTimeMSecKey = ThisClass + ".SslTimeMSec";
        /// <summary>
        /// Hides the inherited constant but keeps the base class key text, so one override entry in
        /// the parameter dictionary drives both this class and its base.
        /// </summary>
        public new const String RandomizeTransactionCommandFailureKey =
            "BaseSyntheticNodeCustomRawData.TransactionCommandFailure";
        public const String RandomizeReceiveTimeMSecKey = ThisClass + ".ReceiveTimeMSec";
        public const String RandomizeRedirectTimeMSecKey = ThisClass + ".RedirectTimeMSec";
        public const String RandomizeWireTimeMSecKey = ThisClass + ".WireTimeMSec";

        /// <summary>
        /// Sub-keys inside the timings, counters and byte-counter groups. The send count and send
        /// size share the text "Send", and the receive pair share "Receive", which works because
        /// counts go into the counters group and sizes into the byte-counters group.
        /// </summary>
        internal const String JsonSubKeyHandshakeTimeMSec = "Handshake";
        internal const String JsonSubKeySendCount = "Send";
        internal const String JsonSubKeyReceiveCount = "Receive";
        internal const String JsonSubKeySendSize = "Send";
        internal const String JsonSubKeyReceiveSize = "Receive";
        internal const String JsonSubKeyTransactionCommandFailure = "TransactionCommandFailure";

        /// <summary>
        /// Single-value parameter, so Randomize produces the current layout version unless the
        /// caller overrides this key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionWebSocket =
            new RandomizeParameter(RandomizeVersionWebSocketKey, CurrentVersionValueWebSocket);

        private static readonly RandomizeParameter RandomizeBytesReceived =
            new RandomizeParameter(RandomizeBytesReceivedKey, 10, 10000);
        private static readonly RandomizeParameter RandomizeBytesSent =
            new RandomizeParameter(RandomizeBytesSentKey, 10, 10000);
        private static readonly RandomizeParameter RandomizeClientTimeMSec =
            new RandomizeParameter(RandomizeClientTimeMSecKey, 0, 1000); // 0 - 1 Seconds
        private static readonly RandomizeParameter RandomizeConnectTimeMSec =
            new RandomizeParameter(RandomizeConnectTimeMSecKey, 0, 2000); // 0 - 2 Seconds
        private static readonly RandomizeParameter RandomizeDnsTimeMSec =
            new RandomizeParameter(RandomizeDnsTimeMSecKey, 0, 3000); // 0 - 3 Seconds
        /// <summary>
        /// Error code choices for Randomize: five of the nine listed values are 0 (no error), and
        /// the rest are 1 to 4, which drive the DNS, connection and SSL failure cascade in
        /// Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode =
            new RandomizeParameter(RandomizeErrorCodeKey, 0, 0, 0, 0, 0, 1, 2, 3, 4);
        private static readonly RandomizeParameter RandomizeHandshakeTimeMSec =
            new RandomizeParameter(RandomizeHandshakeTimeMSecKey, 0, 1000); // 0 - 1 Seconds
        /// <summary>
        /// Boolean-style choices drawn from lists: one 1 among four values for redirection and one
        /// 1 among five for a next step, matching the percentages noted.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasRedirection =
            new RandomizeParameter(RandomizeHasRedirectionKey, 0, 0, 0, 1); // 25%
        private static readonly RandomizeParameter RandomizeHasNextStep =
            new RandomizeParameter(RandomizeHasNextStepKey, 0, 0, 0, 0, 1); // 20%
        /// <summary>
        /// Decides whether a randomized step gets an SSL time at all.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsSecure =
            new BooleanRandomizeParameter(RandomizeIsSecureKey);
        private static readonly RandomizeParameter RandomizeItemsReceived =
            new RandomizeParameter(RandomizeItemsReceivedKey, 0, 5);
        private static readonly RandomizeParameter RandomizeItemsSent =
            new RandomizeParameter(RandomizeItemsSentKey, 0, 5);
        private static readonly RandomizeParameter RandomizeSslTimeMSec =
            new RandomizeParameter(RandomizeSslTimeMSecKey, 0, 3000); // 0 - 3 Seconds
        private static readonly RandomizeParameter RandomizeSendTimeMSec =
            new RandomizeParameter(RandomizeSendTimeMSecKey, 0, 10); // 0 - 10 MSec
        /// <summary>
        /// Generates failure text of 16 to 64 characters in sentence case, used only for layout
        /// version 7 and above.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTransactionCommandFailure =
            new EnglishStringRandomizeParameter(RandomizeTransactionCommandFailureKey, RandomizeStringCase.Sentence, 16, 64);
        private static readonly RandomizeParameter RandomizeRedirectTimeMSec =
            new RandomizeParameter(RandomizeRedirectTimeMSecKey, 0, 1000); // 0 - 1 Seconds
        private static readonly RandomizeParameter RandomizeReceiveTimeMSec =
            new RandomizeParameter(RandomizeReceiveTimeMSecKey, 0, 5000); // 0 - 5 Seconds
        /// <summary>
        /// Wire time never starts at 0, so randomized records always carry a positive wire time and
        /// therefore always write a "Wire" entry in JSON and XML.
        /// </summary>
        private static readonly RandomizeParameter RandomizeWireTimeMSec =
            new RandomizeParameter(RandomizeWireTimeMSecKey, 1000, 10000); // 1 - 10 Seconds

        #endregion consts

        #region fields

        /// <summary>
        /// Starts at the current layout so newly built objects serialize with the newest field set.
        /// </summary>
        private byte _versionWebSocket = CurrentVersionValueWebSocket;

        /// <summary>
        /// Nullable timings and sizes use null for "not measured". Send and receive values are only
        /// kept meaningful while the matching item count is above 0, because the binary writer
        /// skips them when the count is 0.
        /// </summary>
        private Int32? _bytesSent;
        private Int32? _bytesReceived;
        /// <summary>
        /// Client and wire times are plain integers where 0 stands for absent: JSON and XML writers
        /// emit them only when positive.
        /// </summary>
        private Int32 _clientTimeMSec;
        private Int32? _connectTimeMSec;
        private Int32? _dnsTimeMSec;
        private Int32? _handshakeTimeMSec;
        private UInt16 _itemsReceived;
        private UInt16 _itemsSent;
        private Int32? _receiveTimeMSec;
        private Int32? _redirectTimeMSec;
        private Int32? _sendTimeMSec;
        private Int32? _sslTimeMSec;
        private String _stepName;
        private String _transactionCommandFailure;
        private Int32 _wireTimeMSec;

        /// <summary>
        /// 64-bit DJB2 hash of the step name. When present, the binary record stores only the hash
        /// and not the name text; null means no name or a hash of 0.
        /// </summary>
        private UInt64? _hashDJB2StepName;
        /// <summary>
        /// One-based position of this step in its transaction, set by Update; null when Update ran
        /// in whole-transaction mode over a multi-step chain.
        /// </summary>
        private UInt16? _stepNameIndex;

        /// <summary>
        /// Next step in the transaction; null ends the chain.
        /// </summary>
        private SyntheticNodeWebSocketRawData _nextStepRawData;

        #endregion fields

        #region public properties

        public Byte VersionWebSocket {
            get {
                return _versionWebSocket;
            }
            // Private so only Randomize sets the version through it; the value is checked against
            // the newest supported layout. Binary reading assigns the field directly instead.
            private set {
                _versionWebSocket = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueWebSocket);
            }
        }

        public Int32? BytesReceived {
            get {
                return _bytesReceived;
            }
            set {
                _bytesReceived = value;
            }
        }

        public Int32? BytesSent {
            get {
                return _bytesSent;
            }
            set {
                _bytesSent = value;
            }
        }

        /// <summary>
        /// Sum of received and sent bytes, formed by the shared summing helper from the base class.
        /// </summary>
        public Int32? BytesTotal {
            get {
                return GetSummedValue(_bytesReceived, _bytesSent);
            }
        }

        public Int32 ClientTimeMSec {
            get {
                return _clientTimeMSec;
            }
            set {
                _clientTimeMSec = value;
            }
        }

        public Int32? ConnectTimeMSec {
            get {
                return _connectTimeMSec;
            }
            set {
                _connectTimeMSec = value;
            }
        }

        public Int32? DnsTimeMSec {
            get {
                return _dnsTimeMSec;
            }
            set {
                _dnsTimeMSec = value;
            }
        }

        public Int32? HandshakeTimeMSec {
            get {
                return _handshakeTimeMSec;
            }
            set {
                _handshakeTimeMSec = value;
            }
        }

        public UInt16 ItemsReceived {
            get {
                return _itemsReceived;
            }
            set {
                _itemsReceived = value;
            }
        }

        public UInt16 ItemsSent {
            get {
                return _itemsSent;
            }
            set {
                _itemsSent = value;
            }
        }

        /// <summary>
        /// Adds the two counts as Int32 and caps at UInt16.MaxValue before narrowing, for example
        /// 40000 sent plus 30000 received gives 70000, reported as 65535 instead of wrapping.
        /// </summary>
        public UInt16 ItemsTotal {
            get {
                return (UInt16)Math.Min(UInt16.MaxValue, _itemsSent + _itemsReceived);
            }
        }

        /// <summary>
        /// Total step time: DNS, connect, SSL, handshake, send and receive. Redirect, client and
        /// wire times are not part of it. TransactionTime and both total page load properties
        /// report this value.
        /// </summary>
        public Int32? LoadTimeMSec {
            get {
                return GetSummedValue(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec, _handshakeTimeMSec,
                    _sendTimeMSec, _receiveTimeMSec);
            }
        }

        public SyntheticNodeWebSocketRawData NextStep {
            get {
                return _nextStepRawData;
            }
            set {
                _nextStepRawData = value;
            }
        }

        public Int32? ReceiveTimeMSec {
            get {
                return _receiveTimeMSec;
            }
            set {
                _receiveTimeMSec = value;
            }
        }

        public Int32? RedirectTimeMSec {
            get {
                return _redirectTimeMSec;
            }
            set {
                _redirectTimeMSec = value;
            }
        }

        public Int32? SendTimeMSec {
            get {
                return _sendTimeMSec;
            }
            set {
                _sendTimeMSec = value;
            }
        }

        /// <summary>
        /// Like LoadTimeMSec but without DNS time, covering connection setup through the last
        /// receive.
        /// </summary>
        public Int32? ServerResponseTimeMSec {
            get {
                return GetSummedValue(_connectTimeMSec, _sslTimeMSec, _handshakeTimeMSec, _sendTimeMSec, _receiveTimeMSec);
            }
        }

        public Int32? SslTimeMSec {
            get {
                return _sslTimeMSec;
            }
            set {
                _sslTimeMSec = value;
            }
        }

        public String StepName {
            get {
                return _stepName;
            }
            // The stored name is validated, cut to its first 64 characters and hashed with 64-bit
            // DJB2. A hash of 0 counts as failed and is kept as null. A null or empty name clears
            // the hash. The step index is not touched here.
            set {
                _stepName = value;

                if (!String.IsNullOrEmpty(_stepName)) {
                    _stepName = ValidatePathOrStepName(_stepName);

                    if (_stepName.Length > 64) {
                        _stepName = _stepName.Substring(0, 64);
                    }

                    _hashDJB2StepName = HashUtility.DJB2_64(_stepName);

                    // Check for Zero hash value, which is a failure.
                    if (_hashDJB2StepName.Value == 0) {
                        _hashDJB2StepName = null;
                    }
                } else {
                    _hashDJB2StepName = null;
                }
            }
        }

        /// <summary>
        /// Null counters are read as 0 before the utility call, so a step with nothing received
        /// still gets a value from the utility rather than null from here.
        /// </summary>
        public Double? Throughput {
            get {
                return SyntheticUtility.CalculateThroughput(_bytesReceived.GetValueOrDefault(),
                    _receiveTimeMSec.GetValueOrDefault());
            }
        }

        public String TransactionCommandFailure {
            get {
                return _transactionCommandFailure;
            }
            // Failure texts repeat across many records, so non-null values are interned to share
            // one string instance; null stays null.
            set {
                _transactionCommandFailure = value == null ? value : String.Intern(value);
            }
        }

        /// <summary>
        /// Time from the first send through the end of receiving, summed by the base helper.
        /// </summary>
        public Int32? WaitReceiveTimeMSec {
            get {
                return GetSummedValue(_sendTimeMSec, _receiveTimeMSec);
            }
        }

        public Int32 WireTimeMSec {
            get {
                return _wireTimeMSec;
            }
            set {
                _wireTimeMSec = value;
            }
        }

        #endregion public properties

        #region overridden properties

        /// <summary>
        /// Version of the JSON layout written by this class, separate from the binary layout
        /// version.
        /// </summary>
        public override byte JsonVersion {
            get {
                return 1;
            }
        }

        /// <summary>
        /// Exposes the hash computed by the StepName setter, or read from a binary record.
        /// </summary>
        public override UInt64? HashDJB2StepName {
            get {
                return _hashDJB2StepName;
            }
        }

        #endregion overridden properties

        #region interface properties

        /// <summary>
        /// Interface view of the same next-step link as NextStep.
        /// </summary>
        public ISyntheticTestRawStepData NextStepData {
            get {
                return _nextStepRawData;
            }

            // The cast means only null or a SyntheticNodeWebSocketRawData may be assigned; any
            // other implementation throws InvalidCastException.
            set {
                _nextStepRawData = (SyntheticNodeWebSocketRawData)value;
            }
        }

        #endregion interface properties

        #region overridden properties

        /// <summary>
        /// Lets base-class code walk the step chain without knowing this type.
        /// </summary>
        public override BaseSyntheticNodeRawData NextStepObject {
            get {
                return _nextStepRawData;
            }
        }

        /// <summary>
        /// This class's four transaction dimensions come first, followed by every dimension the
        /// base class registers; GetDimensionKey answers the four here and passes the rest to the
        /// base.
        /// </summary>
        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions {
            get {
                var list = new List<AvailableLightCustomReportNonDateKey> {
                    AvailableLightCustomReportNonDateKey.TransactionCommandFailure,
                    AvailableLightCustomReportNonDateKey.TransactionStepNumber,
                    AvailableLightCustomReportNonDateKey.TransactionStepName,
                    AvailableLightCustomReportNonDateKey.TransactionStepName1,
                };
                list.AddRange(base.RegisteredDimensions);
                return list;
            }
        }

        /// <summary>
        /// Nineteen metrics registered here plus the base set. GetMetricValue and
        /// AggregateMeasurement also answer DataTransferSpeed, TotalDataSize and
        /// TotalDownloadedBytes even though they are not in this list.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics {
            get {
                var list = new List<AvailablePartitionTestReportMetricType> {
                    AvailablePartitionTestReportMetricType.BytesReceived,
                    AvailablePartitionTestReportMetricType.BytesSent,
                    AvailablePartitionTestReportMetricType.ClientTime,
                    AvailablePartitionTestReportMetricType.ConnectionTime,
                    AvailablePartitionTestReportMetricType.DNSTime,
                    AvailablePartitionTestReportMetricType.DataRecvSpeed, // Speed
                    AvailablePartitionTestReportMetricType.HandshakeTime,
                    AvailablePartitionTestReportMetricType.ItemsTotal,
                    AvailablePartitionTestReportMetricType.ItemsReceived,
                    AvailablePartitionTestReportMetricType.ItemsSent,
                    AvailablePartitionTestReportMetricType.LoadTime,
                    AvailablePartitionTestReportMetricType.RedirectTime,
                    AvailablePartitionTestReportMetricType.SendTime,
                    AvailablePartitionTestReportMetricType.SSLTime,
                    AvailablePartitionTestReportMetricType.ServerResponseTime,
                    AvailablePartitionTestReportMetricType.Throughput, // Speed
                    AvailablePartitionTestReportMetricType.TransactionTime,
                    AvailablePartitionTestReportMetricType.WaitReceiveTime,
                    AvailablePartitionTestReportMetricType.WireTime,
                };
                list.AddRange(base.RegisteredMetrics);
                return list;
            }
        }

        public override UInt16? StepNameIndex {
            get {
                return _stepNameIndex;
            }
        }

        /// <summary>
        /// Both page load totals are the step load time; this one keeps null when nothing was
        /// measured, while TotalPageLoadTimeMSec turns null into 0.
        /// </summary>
        public override Int32? TotalLoadTimePageMSec {
            get {
                return LoadTimeMSec;
            }
        }

        public override Int32 TotalPageLoadTimeMSec {
            get {
                return LoadTimeMSec.GetValueOrDefault();
            }
        }

        #endregion overridden properties

        #region constructors

        public SyntheticNodeWebSocketRawData() {
        }

        /// <summary>
        /// Deep copy: every field is copied and the next-step chain is cloned recursively, so the
        /// copy and the source never share step objects. The step name is copied as stored rather
        /// than through the setter, so no new validation or hashing takes place.
        /// </summary>
        public SyntheticNodeWebSocketRawData(SyntheticNodeWebSocketRawData copyFrom)
            : base(copyFrom) {
            _versionWebSocket = copyFrom._versionWebSocket;

            _bytesSent = copyFrom._bytesSent;
            _bytesReceived = copyFrom._bytesReceived;
            _clientTimeMSec = copyFrom._clientTimeMSec;
            _connectTimeMSec = copyFrom._connectTimeMSec;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _handshakeTimeMSec = copyFrom._handshakeTimeMSec;
            _hashDJB2StepName = copyFrom._hashDJB2StepName;
            _itemsReceived = copyFrom._itemsReceived;
            _itemsSent = copyFrom._itemsSent;
            _receiveTimeMSec = copyFrom._receiveTimeMSec;
            _redirectTimeMSec = copyFrom._redirectTimeMSec;
            _sendTimeMSec = copyFrom._sendTimeMSec;
            _stepName = copyFrom._stepName;
            _stepNameIndex = copyFrom._stepNameIndex;
            _sslTimeMSec = copyFrom._sslTimeMSec;
            // Goes through the property so the copied text is interned again.
            TransactionCommandFailure = copyFrom._transactionCommandFailure;
            _wireTimeMSec = copyFrom._wireTimeMSec;

            // Each level of the chain calls this constructor for the level below, so a chain of N
            // steps produces N new objects.
            if (copyFrom._nextStepRawData != null) {
                _nextStepRawData = new SyntheticNodeWebSocketRawData(copyFrom._nextStepRawData);
            }
        }

        #endregion constructors

        #region static functions

        /// <summary>
        /// Resolves base parameters at base version 4 first, then layers the WebSocket-specific
        /// version onto that set under the WebSocket version key, so generated data matches the
        /// requested WebSocket layout.
        /// </summary>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version,
            IDictionary<String, RandomizeParameter> parameters) {
            IDictionary<String, RandomizeParameter> finalParameters = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);
            return RandomizeUtility.GetVersionParameters(version, finalParameters, CurrentVersionValueWebSocket,
                RandomizeVersionWebSocketKey);
        }

        #endregion static functions

        #region overridden functions

        public override Object Clone() {
            return new SyntheticNodeWebSocketRawData(this);
        }

        /// <summary>
        /// Factory used by Read and Randomize when a next step is needed; a derived class can
        /// override it to build its own step type.
        /// </summary>
        protected virtual SyntheticNodeWebSocketRawData CreateNextStepRawData() {
            return new SyntheticNodeWebSocketRawData();
        }

        /// <summary>
        /// Field order here defines the binary layout and must match ReadNoEndOfRecord exactly. It
        /// runs base fields, version byte, DNS/connect/SSL times, sent count with optional time and
        /// size, received count with optional time and size, the step name hash, then the
        /// version-gated tail and finally the next step.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer) {
            base.WriteNoEndOfRecord(writer);

            // The version byte written here is what the reader later uses to decide which tail
            // fields follow.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionWebSocket,
                CurrentVersionValueWebSocket));
            BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _connectTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _sslTimeMSec);
            // The count acts as a presence flag: with 0 items sent the send time and size are left
            // out of the record entirely, and the reader sets them to null.
            writer.Write(_itemsSent);
            if (0 < _itemsSent) {
                BinaryFileUtility.WriteNullable(writer, _sendTimeMSec);
                BinaryFileUtility.WriteNullable(writer, _bytesSent);
            }
            writer.Write(_itemsReceived);
            if (0 < _itemsReceived) {
                BinaryFileUtility.WriteNullable(writer, _receiveTimeMSec);
                BinaryFileUtility.WriteNullable(writer, _bytesReceived);
            }
            // The hash goes first; at version 5 and above the name text is written only when this
            // hash is null, so the reader checks the same hash before reading a name.
            BinaryFileUtility.WriteNullable(writer, _hashDJB2StepName);
            // Each nested level adds the fields introduced by that layout version. For example, a
            // version 3 record carries wire, client and redirect times but no handshake time, step
            // name, index or failure text.
            if (_versionWebSocket > 1) {
                writer.Write(_wireTimeMSec);
                writer.Write(_clientTimeMSec);
                if (_versionWebSocket > 2) {
                    BinaryFileUtility.WriteNullable(writer, _redirectTimeMSec);
                    if (_versionWebSocket > 3) {
                        BinaryFileUtility.WriteNullable(writer, _handshakeTimeMSec);
                        if (_versionWebSocket > 4) {
                            if (!_hashDJB2StepName.HasValue) {
                                BinaryFileUtility.WriteVarString1(writer, _stepName);
                            }
                            if (_versionWebSocket > 5) {
                                BinaryFileUtility.WriteNullable(writer, _stepNameIndex);

                                if (VersionWebSocket > 6) {
                                    BinaryFileUtility.WriteVarString1(writer, _transactionCommandFailure);
                                }
                            }
                        }
                    }
                }
            }

            // Writes the next step as a nested object, which recurses down the whole chain.
            BinaryFileUtility.WriteObject(writer, _nextStepRawData);
        }

        /// <summary>
        /// Mirror of WriteNoEndOfRecord and bound to the same field order. Fields that older
        /// layouts do not carry are reset to their defaults, so leftover values from earlier use of
        /// the object never survive a read.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader) {
            base.ReadNoEndOfRecord(reader);

            // Taken as stored without the property's version check, and it decides which tail
            // fields are read below.
            _versionWebSocket = reader.ReadByte();

            BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _connectTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _sslTimeMSec);
            // With a count of 0 no send time or size follows in the stream, so both are cleared
            // rather than read.
            _itemsSent = reader.ReadUInt16();
            if (0 < _itemsSent) {
                BinaryFileUtility.ReadNullable(reader, out _sendTimeMSec);
                BinaryFileUtility.ReadNullable(reader, out _bytesSent);
            } else {
                _sendTimeMSec = null;
                _bytesSent = null;
            }
            _itemsReceived = reader.ReadUInt16();
            if (0 < _itemsReceived) {
                BinaryFileUtility.ReadNullable(reader, out _receiveTimeMSec);
                BinaryFileUtility.ReadNullable(reader, out _bytesReceived);
            } else {
                _receiveTimeMSec = null;
                _bytesReceived = null;
            }
            BinaryFileUtility.ReadNullable(reader, out _hashDJB2StepName);
            // Defaults for fields that only newer layouts carry; the version-gated block below
            // overwrites them when present.
            _clientTimeMSec = 0;
            _handshakeTimeMSec = null;
            _redirectTimeMSec = null;
            _wireTimeMSec = 0;
            _stepName = null;
            _stepNameIndex = null;
            _transactionCommandFailure = null;

            if (_versionWebSocket > 1) {
                _wireTimeMSec = reader.ReadInt32();
                _clientTimeMSec = reader.ReadInt32();
                if (_versionWebSocket > 2) {
                    BinaryFileUtility.ReadNullable(reader, out _redirectTimeMSec);
                    if (_versionWebSocket > 3) {
                        BinaryFileUtility.ReadNullable(reader, out _handshakeTimeMSec);
                        if (_versionWebSocket > 4) {
                            // Same rule as the writer: the name text is only in the stream when no
                            // hash was stored.
                            if (!_hashDJB2StepName.HasValue) {
                                BinaryFileUtility.ReadVarString1(reader, ref _stepName);
                            }
                            if (_versionWebSocket > 5) {
                                BinaryFileUtility.ReadNullable(reader, out _stepNameIndex);

                                if (_versionWebSocket > 6) {
                                    // Read into a local and then assigned through the property so
                                    // the failure text gets interned.
                                    String strValue = String.Empty;
                                    BinaryFileUtility.ReadVarString1(reader, ref strValue);
                                    TransactionCommandFailure = strValue;
                                }
                            }
                        }
                    }
                }
            }

            // Reads the nested next step, if one was written, closing the recursion started by the
            // writer.
            BinaryFileUtility.ReadObject(reader, ref _nextStepRawData, false);
        }

        /// <summary>
        /// Adds this step's values to the JSON dictionary built by the base. Timings go under the
        /// timings group, item counts under counters and byte sizes under byte counters, each as a
        /// sub-key. Null or zero values are left out rather than written.
        /// </summary>
        public override void Write(IDictionary<String, JsonObject> dictionary) {
            base.Write(dictionary);

            IDictionary<String, JsonObject> timings =
                JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
            if (_dnsTimeMSec != null) {
                timings["Dns"] = new JsonObject(_dnsTimeMSec.Value);
            }
            if (_connectTimeMSec != null) {
                timings["Connect"] = new JsonObject(_connectTimeMSec.Value);
            }
            if (_sslTimeMSec != null) {
                timings["Ssl"] = new JsonObject(_sslTimeMSec.Value);
            }
            if (_handshakeTimeMSec.HasValue) {
                timings[JsonSubKeyHandshakeTimeMSec] = new JsonObject(_handshakeTimeMSec.Value);
            }
            // Zero wire or client time is treated as absent and not written.
            if (0 < _wireTimeMSec) {
                timings["Wire"] = new JsonObject(_wireTimeMSec);
            }
            if (0 < _clientTimeMSec) {
                timings["Client"] = new JsonObject(_clientTimeMSec);
            }
            if (_redirectTimeMSec != null) {
                timings["Redirect"] = new JsonObject(_redirectTimeMSec.Value);
            }
            // The counters and byte-counter groups are created only when at least one item was
            // sent or received, so a step without traffic produces neither group.
            if (0 < _itemsSent || 0 < _itemsReceived) {
                IDictionary<String, JsonObject> byteCounters =
                    JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
                IDictionary<String, JsonObject> counters =
                    JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyCounters);

                if (0 < _itemsSent) {
                    counters[JsonSubKeySendCount] = new JsonObject(_itemsSent);
                    if (_sendTimeMSec != null) {
                        timings["Send"] = new JsonObject(_sendTimeMSec.Value);
                    }
                    if (_bytesSent != null) {
                        byteCounters[JsonSubKeySendSize] = new JsonObject(_bytesSent.Value);
                    }
                }
                if (0 < _itemsReceived) {
                    counters[JsonSubKeyReceiveCount] = new JsonObject(_itemsReceived);
                    if (_receiveTimeMSec != null) {
                        // Receive time is stored under the timing key "Load", and Read maps "Load"
                        // back to the receive time.
                        timings["Load"] = new JsonObject(_receiveTimeMSec.Value);
                    }
                    if (_bytesReceived != null) {
                        byteCounters[JsonSubKeyReceiveSize] = new JsonObject(_bytesReceived.Value);
                    }
                }
            }

            // Failure text sits at the top level of the step dictionary, not inside a group; null
            // and empty text are both left out.
            if (!String.IsNullOrEmpty(_transactionCommandFailure)) {
                dictionary[JsonSubKeyTransactionCommandFailure] = new JsonObject(_transactionCommandFailure);
            }

            // The next step is written as a nested JSON object under "NextStep", recursing down
            // the chain.
            if (_nextStepRawData != null) {
                JsonObject jsonChildObject;
                _nextStepRawData.Write(out jsonChildObject);
                dictionary["NextStep"] = jsonChildObject;
            }
        }

        /// <summary>
        /// Reads only keys that are present and hold integers; a missing key or non-integer value
        /// leaves that field as it was. Timings and sizes pass through ValidateInt with the full
        /// Int32 bounds and counts through ValidateUShort with 0 to UInt16.MaxValue bounds.
        /// </summary>
        public override void Read(IDictionary<String, JsonObject> dictionary) {
            base.Read(dictionary);

            JsonObject jsonValue;

            IDictionary<String, JsonObject> timings =
                JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
            // A record without a timings group keeps every timing field unchanged.
            if (timings != null) {
                if (timings.TryGetValue("Dns", out jsonValue) && jsonValue.IsInteger) {
                    _dnsTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject, Int32.MaxValue, Int32.MinValue);
                }
                if (timings.TryGetValue("Connect", out jsonValue) && jsonValue.IsInteger) {
                    _connectTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject, Int32.MaxValue, Int32.MinValue);
                }
                if (timings.TryGetValue("Ssl", out jsonValue) && jsonValue.IsInteger) {
                    _sslTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject, Int32.MaxValue, Int32.MinValue);
                }
                if (timings.TryGetValue(JsonSubKeyHandshakeTimeMSec, out jsonValue) && jsonValue.IsInteger) {
                    _handshakeTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject, Int32.MaxValue, Int32.MinValue);
                }
                if (timings.TryGetValue("Send", out jsonValue) && jsonValue.IsInteger) {
                    _sendTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject, Int32.MaxValue, Int32.MinValue);
                }
                if (timings.TryGetValue("Load", out jsonValue) && jsonValue.IsInteger) {
                    _receiveTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject, Int32.MaxValue, Int32.MinValue);
                }
                if (timings.TryGetValue("Wire", out jsonValue) && jsonValue.IsInteger) {
                    _wireTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject, Int32.MaxValue, Int32.MinValue);
                }
                if (timings.TryGetValue("Client", out jsonValue) && jsonValue.IsInteger) {
                    _clientTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject, Int32.MaxValue, Int32.MinValue);
                }
                if (timings.TryGetValue("Redirect", out jsonValue) && jsonValue.IsInteger) {
                    _redirectTimeMSec = MathUtility.ValidateInt(jsonValue.IntegerObject, Int32.MaxValue, Int32.MinValue);
                }
            }

            IDictionary<String, JsonObject> byteCounters =
                JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
            if (byteCounters != null) {
                if (byteCounters.TryGetValue(JsonSubKeySendSize, out jsonValue) && jsonValue.IsInteger) {
                    _bytesSent = MathUtility.ValidateInt(jsonValue.IntegerObject, Int32.MaxValue, Int32.MinValue);
                }
                if (byteCounters.TryGetValue(JsonSubKeyReceiveSize, out jsonValue) && jsonValue.IsInteger) {
                    _bytesReceived = MathUtility.ValidateInt(jsonValue.IntegerObject, Int32.MaxValue, Int32.MinValue);
                }
            }

            IDictionary<String, JsonObject> counters =
                JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyCounters);
            if (counters != null) {
                if (counters.TryGetValue(JsonSubKeySendCount, out jsonValue) && jsonValue.IsInteger) {
                    // Counts are read independently of send and receive values, so a dictionary
                    // with a size but no count still fills the size.
                    _itemsSent = MathUtility.ValidateUShort(jsonValue.IntegerObject, UInt16.MaxValue, 0);
                }
                if (counters.TryGetValue(JsonSubKeyReceiveCount, out jsonValue) && jsonValue.IsInteger) {
                    _itemsReceived = MathUtility.ValidateUShort(jsonValue.IntegerObject, UInt16.MaxValue, 0);
                }
            }

            // Assigned through the property so the text is interned.
            if (dictionary.TryGetValue(JsonSubKeyTransactionCommandFailure, out jsonValue) && jsonValue.IsString) {
                TransactionCommandFailure = jsonValue.StringObject;
            }

            // A new step object is created from the factory and filled from the nested JSON,
            // replacing any earlier chain.
            if (dictionary.TryGetValue("NextStep", out jsonValue)) {
                _nextStepRawData = CreateNextStepRawData();
                _nextStepRawData.Read(jsonValue);
            }
        }

        /// <summary>
        /// XML form of the JSON writer with the same group and key names and the same skip rules:
        /// null timings, non-positive client and wire times, groups without items and empty failure
        /// text are not written.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document) {
            base.Write(parent, document);

            XmlNode timings = parent.GetXmlNodeForWriting(document, JsonKeyTimings);
            if (_dnsTimeMSec != null) {
                timings.GetXmlNodeForWritingValue(document, "Dns", _dnsTimeMSec.Value);
            }
            if (_connectTimeMSec != null) {
                timings.GetXmlNodeForWritingValue(document, "Connect", _connectTimeMSec.Value);
            }
            if (_sslTimeMSec != null) {
                timings.GetXmlNodeForWritingValue(document, "Ssl", _sslTimeMSec.Value);
            }
            if (_handshakeTimeMSec != null) {
                timings.GetXmlNodeForWritingValue(document, JsonSubKeyHandshakeTimeMSec, _handshakeTimeMSec.Value);
            }
            if (0 < _wireTimeMSec) {
                timings.GetXmlNodeForWritingValue(document, "Wire", _wireTimeMSec);
            }
            if (0 < _clientTimeMSec) {
                timings.GetXmlNodeForWritingValue(document, "Client", _clientTimeMSec);
            }
            if (_redirectTimeMSec != null) {
                timings.GetXmlNodeForWritingValue(document, "Redirect", _redirectTimeMSec.Value);
            }
            if (0 < _itemsSent || 0 < _itemsReceived) {
                XmlNode byteCounters = parent.GetXmlNodeForWriting(document, JsonKeyByteCounters);
                XmlNode counters = parent.GetXmlNodeForWriting(document, JsonKeyCounters);

                if (0 < _itemsSent) {
                    counters.GetXmlNodeForWritingValue(document, JsonSubKeySendCount, _itemsSent);
                    if (_sendTimeMSec != null) {
                        timings.GetXmlNodeForWritingValue(document, "Send", _sendTimeMSec.Value);
                    }
                    if (_bytesSent != null) {
                        byteCounters.GetXmlNodeForWritingValue(document, JsonSubKeySendSize, _bytesSent.Value);
                    }
                }
                if (0 < _itemsReceived) {
                    counters.GetXmlNodeForWritingValue(document, JsonSubKeyReceiveCount, _itemsReceived);
                    if (_receiveTimeMSec != null) {
                        timings.GetXmlNodeForWritingValue(document, "Load", _receiveTimeMSec.Value);
                    }
                    if (_bytesReceived != null) {
                        byteCounters.GetXmlNodeForWritingValue(document, JsonSubKeyReceiveSize, _bytesReceived.Value);
                    }
                }
            }

            if (!String.IsNullOrEmpty(_transactionCommandFailure)) {
                parent.GetXmlNodeForWritingValue(document, JsonSubKeyTransactionCommandFailure, _transactionCommandFailure);
            }

            if (_nextStepRawData != null) {
                XmlNode child = parent.GetXmlNodeForWriting(document, "NextStep");
                _nextStepRawData.Write(child, document);
            }
        }

        /// <summary>
        /// Reads each child node that exists and leaves fields for missing nodes unchanged. The
        /// failure text is read before the counters here, which has no effect on the result because
        /// the fields are independent.
        /// </summary>
        public override void Read(XmlNode parent) {
            base.Read(parent);

            XmlNode node, timings = parent.GetXmlNodeForReading(JsonKeyTimings);
            if (timings != null) {
                node = timings.GetXmlNodeForReading("Dns");
                if (node != null) {
                    _dnsTimeMSec = node.GetXmlNodeInt();
                }
                node = timings.GetXmlNodeForReading("Connect");
                if (node != null) {
                    _connectTimeMSec = node.GetXmlNodeInt();
                }
                node = timings.GetXmlNodeForReading("Ssl");
                if (node != null) {
                    _sslTimeMSec = node.GetXmlNodeInt();
                }
                node = timings.GetXmlNodeForReading(JsonSubKeyHandshakeTimeMSec);
                if (node != null) {
                    _handshakeTimeMSec = node.GetXmlNodeInt();
                }
                node = timings.GetXmlNodeForReading("Send");
                if (node != null) {
                    _sendTimeMSec = node.GetXmlNodeInt();
                }
                node = timings.GetXmlNodeForReading("Load");
                if (node != null) {
                    _receiveTimeMSec = node.GetXmlNodeInt();
                }
                node = timings.GetXmlNodeForReading("Wire");
                if (node != null) {
                    _wireTimeMSec = node.GetXmlNodeInt();
                }
                node = timings.GetXmlNodeForReading("Client");
                if (node != null) {
                    _clientTimeMSec = node.GetXmlNodeInt();
                }
                node = timings.GetXmlNodeForReading("Redirect");
                if (node != null) {
                    _redirectTimeMSec = node.GetXmlNodeInt();
                }
            }

            // Assigned through the property so the text read from XML is interned.
            node = parent.GetXmlNodeForReading(JsonSubKeyTransactionCommandFailure);
            if (node != null) {
                TransactionCommandFailure = node.GetXmlNodeString();
            }

            XmlNode byteCounters = parent.GetXmlNodeForReading(JsonKeyByteCounters);
            if (byteCounters != null) {

                node = byteCounters.GetXmlNodeForReading(JsonSubKeySendSize);
                if (node != null) {
                    _bytesSent = node.GetXmlNodeInt();
                }
                node = byteCounters.GetXmlNodeForReading(JsonSubKeyReceiveSize);
                if (node != null) {
                    _bytesReceived = node.GetXmlNodeInt();
                }
            }

            XmlNode counters = parent.GetXmlNodeForReading(JsonKeyCounters);
            if (counters != null) {

                node = counters.GetXmlNodeForReading(JsonSubKeySendCount);
                if (node != null) {
                    _itemsSent = node.GetXmlNodeUShort();
                }
                node = counters.GetXmlNodeForReading(JsonSubKeyReceiveCount);
                if (node != null) {
                    _itemsReceived = node.GetXmlNodeUShort();
                }
            }

            // Builds a fresh next step through the factory and reads it from the nested node, so
            // the chain is rebuilt recursively.
            node = parent.GetXmlNodeForReading("NextStep");
            if (node != null) {
                _nextStepRawData = CreateNextStepRawData();
                _nextStepRawData.Read(node);
            }
        }

        /// <summary>
        /// Any other subtype of the base raw data is never equal to a WebSocket record.
        /// </summary>
        public override Boolean Equals(BaseSyntheticNodeRawData other) {
            Boolean rc;

            SyntheticNodeWebSocketRawData webSocketOther = other as SyntheticNodeWebSocketRawData;

            if (webSocketOther != null) {
                rc = Equals(webSocketOther);
            } else {
                rc = false;
            }
            return rc;
        }

        #endregion overridden functions

        #region IEquatable<SyntheticNodeWebSocketRawData> Members

        /// <summary>
        /// Compares base data, all timings, counts, sizes, failure text and the whole next-step
        /// chain recursively.
        /// </summary>
        public Boolean Equals(SyntheticNodeWebSocketRawData other) {
            Boolean rc;
            // Version bytes are compared only when both sides were read from binary. Step names
            // are compared only when this side was read from binary, has no hash and is version 5
            // or above, which is the only case where the name text itself was stored; otherwise
            // the hash compared by the base stands in for it.
            if (base.Equals(other)
                && (!IsReadFromBinary || !other.IsReadFromBinary
                 || _versionWebSocket.Equals(other._versionWebSocket))
                && ObjectUtility.Equals(_dnsTimeMSec, other._dnsTimeMSec)
                && ObjectUtility.Equals(_connectTimeMSec, other._connectTimeMSec)
                && ObjectUtility.Equals(_sslTimeMSec, other._sslTimeMSec)
                && ObjectUtility.Equals(_handshakeTimeMSec, other._handshakeTimeMSec)
                && ObjectUtility.Equals(_sendTimeMSec, other._sendTimeMSec)
                && ObjectUtility.Equals(_receiveTimeMSec, other._receiveTimeMSec)
                && ObjectUtility.Equals(_redirectTimeMSec, other._redirectTimeMSec)
                && _clientTimeMSec.Equals(other._clientTimeMSec)
                && _wireTimeMSec.Equals(other._wireTimeMSec)
                && ObjectUtility.Equals(_bytesSent, other._bytesSent)
                && ObjectUtility.Equals(_bytesReceived, other._bytesReceived)
                && _itemsSent.Equals(other._itemsSent)
                && _itemsReceived.Equals(other._itemsReceived)
                && ObjectUtility.Equals(_nextStepRawData, other._nextStepRawData)
                && ObjectUtility.Equals(_transactionCommandFailure, other._transactionCommandFailure)
                && (!IsReadFromBinary || _hashDJB2StepName.HasValue || _versionWebSocket <= 4
                 || String.Equals(_stepName, other._stepName))) {
                rc = true;
            } else {
                rc = false;
            }
            return rc;
        }

        #endregion IEquatable<SyntheticNodeWebSocketRawData> Members

        #region overridden functions

        /// <summary>
        /// Generates a plausible step for test data. The error code picks how far the connection
        /// got: a DNS error stops after DNS time, a connection error after connect time, an SSL
        /// error after the optional SSL time, and only then are handshake, send and receive values
        /// drawn. Fields that are not reached keep whatever value they already had.
        /// </summary>
        public override void Randomize(IDictionary<String, RandomizeParameter> parameters) {
            base.Randomize(parameters);

            // The version is drawn first because later steps here use it to decide which fields to
            // fill.
            VersionWebSocket = RandomizeUtility.RandomByte(parameters, RandomizeVersionWebSocket);
            AvailableWebSocketErrorCode errorCode =
                (AvailableWebSocketErrorCode)(Byte)RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);
            // The error code is stored only when the base layout version is above 1; it still
            // drives the failure cascade below either way.
            if (Version > 1) {
                ErrorCode = (Int32)errorCode;
            }
            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
            // For example, with error code 0 none of the failure checks trigger and every stage
            // through receive is filled.
            if (!WebSocketData.IsErrorDns((Int32)errorCode)) {
                _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
                if (!WebSocketData.IsErrorConnection((Int32)errorCode)) {
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeIsSecure)) {
                        _sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
                    }
                    if (!WebSocketData.IsErrorSsl((Int32)errorCode)) {
                        // Handshake time exists only from layout version 4 on, matching the binary
                        // writer.
                        if (_versionWebSocket > 3) {
                            _handshakeTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeHandshakeTimeMSec);
                        }
                        // Send time and size are drawn only when at least one item was sent,
                        // keeping the rule the binary writer relies on; the same holds for receive
                        // below.
                        _itemsSent = RandomizeUtility.RandomByte(parameters, RandomizeItemsSent);
                        if (0 < _itemsSent) {
                            _sendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSendTimeMSec);
                            _bytesSent = RandomizeUtility.RandomInt(parameters, RandomizeBytesSent);
                        }
                        _itemsReceived = RandomizeUtility.RandomByte(parameters, RandomizeItemsReceived);
                        if (0 < _itemsReceived) {
                            _receiveTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeReceiveTimeMSec);
                            _bytesReceived = RandomizeUtility.RandomInt(parameters, RandomizeBytesReceived);
                        }
                    }
                }
            }
            // Wire, client, redirect and failure text follow the same version gates as the binary
            // layout so the generated record round-trips at its own version.
            if (_versionWebSocket > 1) {
                _wireTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWireTimeMSec);
                _clientTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeClientTimeMSec);
                if (_versionWebSocket > 2) {
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasRedirection)) {
                        _redirectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeRedirectTimeMSec);
                    }
                    if (_versionWebSocket > 6) {
                        TransactionCommandFailure = RandomizeUtility.RandomString(parameters, RandomizeTransactionCommandFailure);
                    }
                }
            }
            // A next step is added only after an error-free step and then by chance, and it is
            // randomized with the same parameters, so chain length varies and stops at the first
            // failing step.
            _nextStepRawData = null;
            if (errorCode == AvailableWebSocketErrorCode.NoError
                && RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextStep)) {
                _nextStepRawData = CreateNextStepRawData();
                _nextStepRawData.Randomize(parameters);
            }
        }

        /// <summary>
        /// Resets measurements and the next-step link; the version, step name, hash and step index
        /// are left as they are.
        /// </summary>
        public override void Clear() {
            base.Clear();

            _bytesReceived = null;
            _bytesSent = null;
            _clientTimeMSec = 0;
            _connectTimeMSec = null;
            _dnsTimeMSec = null;
            _handshakeTimeMSec = null;
            _itemsReceived = 0;
            _itemsSent = 0;
            _receiveTimeMSec = null;
            _redirectTimeMSec = null;
            _sendTimeMSec = null;
            _sslTimeMSec = null;
            _transactionCommandFailure = null;
            _wireTimeMSec = 0;

            _nextStepRawData = null;
        }

        /// <summary>
        /// Adds one WebSocket test result into this record. Times and counters are summed onto
        /// existing values, so repeated calls accumulate. With useTransactionValue true it also
        /// recurses through the result's later steps, folding the whole transaction into this one
        /// record. Results of any other type are ignored.
        /// </summary>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, Boolean useTransactionValue) {
            SyntheticNodeWebSocketTestResultsData wsData = data as SyntheticNodeWebSocketTestResultsData;
            if (wsData == null) {
                return;
            }

            base.Update(data, useTransactionValue);

            var ws = wsData.WebSocket;

            bool hasRedirection = ws.HasRedirection;

            // Per-step mode takes the override text when set and otherwise the step's own failure;
            // transaction mode takes the failure from any step. In transaction mode each recursive
            // call overwrites this, so the text from the last visited step remains.
            TransactionCommandFailure = !useTransactionValue
                                        ? wsData.TransactionCommandFailureOverride
                                       ?? wsData.TransactionCommandFailure
                                        : wsData.TransactionCommandFailureAny;

            // Only per-step records carry a step name; transaction totals clear both name and
            // hash.
            if (!useTransactionValue) {
                StepName = wsData.StepName;
            } else {
                _stepName = null;
                _hashDJB2StepName = null;
            }

            Int32? time;

            // Null times are treated as 0 before adding, for example a stored 120 plus a new 30
            // gives 150, while a stored null plus 30 gives 30.
            time = ws.DnsTimeMSecNormalizedFull;
            if (time.HasValue) {
                _dnsTimeMSec = (_dnsTimeMSec ?? 0) + time;
            }

            // Each later stage counts only if the earlier stage did not fail, unless a redirection
            // occurred, in which case all stages count.
            if (hasRedirection || !ws.HasDnsFailure) {
                time = ws.ConnectTimeMSecNormalizedFull;
                if (time.HasValue) {
                    _connectTimeMSec = (_connectTimeMSec ?? 0) + time;
                }

                if (hasRedirection || !ws.HasConnectionFailure) {
                    time = ws.SslTimeMSecNormalizedFull;
                    if (time.HasValue) {
                        _sslTimeMSec = (_sslTimeMSec ?? 0) + time;
                    }
                    time = ws.HandshakeTimeMSecNormalizedFull;
                    if (time.HasValue) {
                        _handshakeTimeMSec = (_handshakeTimeMSec ?? 0) + time;
                    }
                    if (hasRedirection || !ws.HasSslFailure) {
                        // Send and receive figures come from the final redirection target rather
                        // than from the first request.
                        WebSocketData webSocketPart = ws.FinalRedirection;

                        // Counts are added before the checks, so send and receive values
                        // accumulate only once the running count is above 0.
                        _itemsSent = (UInt16)(_itemsSent + webSocketPart.CountItemsSent);
                        if (0 < _itemsSent) {
                            _sendTimeMSec = (_sendTimeMSec ?? 0) + webSocketPart.SendTimeMSecNormalized.GetValueOrDefault();
                            _bytesSent = (_bytesSent ?? 0) + webSocketPart.BytesSent;
                        }
                        _itemsReceived = (UInt16)(_itemsReceived + webSocketPart.CountItemsReceived);
                        if (0 < _itemsReceived) {
                            _receiveTimeMSec = (_receiveTimeMSec ?? 0) + webSocketPart.ReceiveTimeMSecNormalized.GetValueOrDefault();
                            _bytesReceived = (_bytesReceived ?? 0) + webSocketPart.BytesReceived;
                        }
                    }
                }
            }
            // The transaction error flag only gets set here, never cleared, so one failing step
            // marks the accumulated record.
            if (ws.HasTransactionFailure) {
                HasErrorTransaction = true;
            }

            // Client and wire time are derived on demand when the result does not have them yet,
            // before they are added.
            if (wsData.WireTimeMSec == 0) {
                wsData.CalculateClientWireTime(false);
            }
            _clientTimeMSec += wsData.ClientTimeMSec;
            _wireTimeMSec += wsData.WireTimeMSec;
            // Redirect time is assigned rather than added, so with several updates the last
            // redirected result wins.
            if (hasRedirection) {
                _redirectTimeMSec = ws.ReceiveTimeMSecNormalizedFull;
            }

            // Transaction mode walks the result's following steps by recursion; each call adds its
            // values on top of those already gathered.
            if (useTransactionValue) {
                SyntheticNodeWebSocketTestResultsData subPart = wsData.NextStep;
                if (subPart != null) {
                    Update(subPart, true);
                }
            }

            // The index is null in transaction mode whenever a later step exists. Otherwise it is
            // FirstStep.CountTransactionSteps minus this result's CountTransactionSteps plus 1,
            // for example 3 minus 1 plus 1 gives 3. In a recursive chain the outer call runs last
            // and sets null.
            _stepNameIndex = (useTransactionValue && wsData.NextStep != null)
                             ? (UInt16?)null
                             : (UInt16)(wsData.FirstStep.CountTransactionSteps - wsData.CountTransactionSteps + 1);
        }

        /// <summary>
        ///     Retrieves a dimension key.
        /// </summary>
        /// <returns>The dimension key.</returns>
        public override object GetDimensionKey(FeederAlertGroupItemFilter filter,
            FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject) {
            Object dimensionKey = null;

            // Handles the four transaction dimensions registered by this class and hands any other
            // filter type to the base.
            switch (filter.FilterType) {
                case AvailableLightCustomReportNonDateKey.TransactionCommandFailure: {
                    dimensionKey = _transactionCommandFailure;
                    break;
                }
                // Text filters ask the delegate and fall back to an empty string; other filters
                // use the stored index, and a missing index counts as step 1.
                case AvailableLightCustomReportNonDateKey.TransactionStepNumber: {
                    if (filter.IsFilterTextBased) {
                        dimensionKey = delGenerateObject(this, filter) ?? String.Empty;
                    } else {
                        dimensionKey = _stepNameIndex ?? (UInt16)1;
                    }
                    break;
                }
                // Falls back in order: stored name, delegate result, a default name built from the
                // index, then an empty string.
                case AvailableLightCustomReportNonDateKey.TransactionStepName: {
                    dimensionKey = _stepName ?? delGenerateObject(this, filter)
                                 ?? (_stepNameIndex.HasValue
                                         ? DataViewDimensionHelper.CreateDefaultTransactionStepName(_stepNameIndex.Value)
                                         : String.Empty);
                    break;
                }
                // The combined name-and-index form is used directly only when both are present;
                // otherwise the delegate is tried, then an index-only form, then an empty string
                // when there is no index.
                case AvailableLightCustomReportNonDateKey.TransactionStepName1: {
                    Boolean hasIndex = _stepNameIndex.HasValue;
                    if (_stepNameIndex.HasValue && !String.IsNullOrEmpty(_stepName)) {
                        dimensionKey = DataViewDimensionHelper.GetTransactionStepNameWithIndex(_stepNameIndex.Value, _stepName);
                    } else {
                        dimensionKey = delGenerateObject(this, filter)
                                     ?? (!hasIndex
                                             ? String.Empty
                                             : DataViewDimensionHelper.GetTransactionStepNameWithIndex(_stepNameIndex.Value, null));
                    }
                    break;
                }
                default: {
                    dimensionKey = base.GetDimensionKey(filter, delGenerateObject);
                    break;
                }
            }
            return dimensionKey;
        }


        /// <summary>
        /// Returns the value behind each registered metric; nullable fields convert to a null
        /// Double when not measured.
        /// </summary>
        public override Double? GetMetricValue(AvailablePartitionTestReportMetricType metricType,
                                               ReportAggregationHelperData helperData) {
            Double? value = null;
            switch (metricType) {
                case AvailablePartitionTestReportMetricType.BytesReceived: {
                    value = _bytesReceived;
                    break;
                }
                case AvailablePartitionTestReportMetricType.BytesSent: {
                    value = _bytesSent;
                    break;
                }
                case AvailablePartitionTestReportMetricType.ClientTime: {
                    value = _clientTimeMSec;
                    break;
                }
                case AvailablePartitionTestReportMetricType.ConnectionTime: {
                    value = _connectTimeMSec;
                    break;
                }
                case AvailablePartitionTestReportMetricType.DNSTime: {
                    value = _dnsTimeMSec;
                    break;
                }
                // All four size and speed metrics report the raw received byte count here.
                case AvailablePartitionTestReportMetricType.DataRecvSpeed:
                case AvailablePartitionTestReportMetricType.DataTransferSpeed:
                case AvailablePartitionTestReportMetricType.TotalDataSize:
                case AvailablePartitionTestReportMetricType.TotalDownloadedBytes: {
                    value = _bytesReceived;
                    break;
                }
                case AvailablePartitionTestReportMetricType.HandshakeTime: {
                    value = _handshakeTimeMSec;
                    break;
                }
                case AvailablePartitionTestReportMetricType.ItemsTotal: {
                    value = ItemsTotal;
                    break;
                }
                case AvailablePartitionTestReportMetricType.ItemsReceived: {
                    value = _itemsReceived;
                    break;
                }
                case AvailablePartitionTestReportMetricType.ItemsSent: {
                    value = _itemsSent;
                    break;
                }
                // LoadTime reports only the receive time, while TransactionTime below reports the
                // full summed step time.
                case AvailablePartitionTestReportMetricType.LoadTime: {
                    value = _receiveTimeMSec;
                    break;
                }
                case AvailablePartitionTestReportMetricType.RedirectTime: {
                    value = _redirectTimeMSec;
                    break;
                }
                case AvailablePartitionTestReportMetricType.SendTime: {
                    value = _sendTimeMSec;
                    break;
                }
                case AvailablePartitionTestReportMetricType.SSLTime: {
                    value = _sslTimeMSec;
                    break;
                }
                case AvailablePartitionTestReportMetricType.ServerResponseTime: {
                    value = ServerResponseTimeMSec;
                    break;
                }
                case AvailablePartitionTestReportMetricType.Throughput: {
                    value = Throughput;
                    break;
                }
                case AvailablePartitionTestReportMetricType.TransactionTime: {
                    value = LoadTimeMSec;
                    break;
                }
                case AvailablePartitionTestReportMetricType.WaitReceiveTime: {
                    value = WaitReceiveTimeMSec;
                    break;
                }
                case AvailablePartitionTestReportMetricType.WireTime: {
                    value = _wireTimeMSec;
                    break;
                }
                default: {
                    value = base.GetMetricValue(metricType, helperData);
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// Nullable values go through the base helper, whose result is passed back; plain integer
        /// values are always aggregated and return true.
        /// </summary>
        public override Boolean AggregateMeasurement(IMeasurement measurement,
                                             AvailablePartitionTestReportMetricType metricType,
                                             ReportAggregationHelperData helperData) {
            Boolean rc = false;
            switch (metricType) {
                case AvailablePartitionTestReportMetricType.BytesReceived: {
                    rc = AggregateMeasurement(measurement, _bytesReceived);
                    break;
                }
                case AvailablePartitionTestReportMetricType.BytesSent: {
                    rc = AggregateMeasurement(measurement, _bytesSent);
                    break;
                }
                // Client time, wire time and item counts are never null, so they are aggregated
                // even when 0.
                case AvailablePartitionTestReportMetricType.ClientTime: {
                    measurement.Aggregate(_clientTimeMSec);
                    rc = true;
                    break;
                }
                case AvailablePartitionTestReportMetricType.ConnectionTime: {
                    rc = AggregateMeasurement(measurement, _connectTimeMSec);
                    break;
                }
                case AvailablePartitionTestReportMetricType.DNSTime: {
                    rc = AggregateMeasurement(measurement, _dnsTimeMSec);
                    break;
                }
                case AvailablePartitionTestReportMetricType.DataRecvSpeed:
                case AvailablePartitionTestReportMetricType.DataTransferSpeed:
                case AvailablePartitionTestReportMetricType.TotalDataSize:
                case AvailablePartitionTestReportMetricType.TotalDownloadedBytes: {
                    rc = AggregateMeasurement(measurement, _bytesReceived);
                    break;
                }
                case AvailablePartitionTestReportMetricType.HandshakeTime: {
                    rc = AggregateMeasurement(measurement, _handshakeTimeMSec);
                    break;
                }
                case AvailablePartitionTestReportMetricType.ItemsTotal: {
                    measurement.Aggregate(ItemsTotal);
                    rc = true;
                    break;
                }
                case AvailablePartitionTestReportMetricType.ItemsReceived: {
                    measurement.Aggregate(_itemsReceived);
                    rc = true;
                    break;
                }
                case AvailablePartitionTestReportMetricType.ItemsSent: {
                    measurement.Aggregate(_itemsSent);
                    rc = true;
                    break;
                }
                case AvailablePartitionTestReportMetricType.LoadTime: {
                    rc = AggregateMeasurement(measurement, _receiveTimeMSec);
                    break;
                }
                case AvailablePartitionTestReportMetricType.RedirectTime: {
                    rc = AggregateMeasurement(measurement, _redirectTimeMSec);
                    break;
                }
                case AvailablePartitionTestReportMetricType.SendTime: {
                    rc = AggregateMeasurement(measurement, _sendTimeMSec);
                    break;
                }
                case AvailablePartitionTestReportMetricType.SSLTime: {
                    rc = AggregateMeasurement(measurement, _sslTimeMSec);
                    break;
                }
                case AvailablePartitionTestReportMetricType.ServerResponseTime: {
                    rc = AggregateMeasurement(measurement, ServerResponseTimeMSec);
                    break;
                }
                case AvailablePartitionTestReportMetricType.Throughput: {
                    rc = AggregateMeasurement(measurement, Throughput);
                    break;
                }
                case AvailablePartitionTestReportMetricType.TransactionTime: {
                    rc = AggregateMeasurement(measurement, LoadTimeMSec);
                    break;
                }
                case AvailablePartitionTestReportMetricType.WaitReceiveTime: {
                    rc = AggregateMeasurement(measurement, WaitReceiveTimeMSec);
                    break;
                }
                case AvailablePartitionTestReportMetricType.WireTime: {
                    measurement.Aggregate(_wireTimeMSec);
                    rc = true;
                    break;
                }
                default: {
                    rc = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
                }
            }
            return rc;
        }

        /// <summary>
        /// Answers text macro keywords case-insensitively. Known keywords always yield a string,
        /// empty when the value is null, so the method returns true for them. Unknown keywords
        /// return true only if the base sets a result.
        /// </summary>
        public override Boolean HandleMacros(String keyword, String[] parameters, out String result) {
            result = null;

            // The keyword is lowercased before matching, and the base also receives the lowercased
            // form.
            keyword = keyword.ToLowerInvariant();
            switch (keyword) {
                case "bytereceive": {
                    result = _bytesReceived.HasValue ? _bytesReceived.Value.ToString() : String.Empty;
                    break;
                }
                case "bytesend": {
                    result = _bytesSent.HasValue ? _bytesSent.Value.ToString() : String.Empty;
                    break;
                }
                case "counterreceive": {
                    result = _itemsReceived.ToString();
                    break;
                }
                case "countersend": {
                    result = _itemsSent.ToString();
                    break;
                }
                case "stepname": {
                    result = !String.IsNullOrEmpty(_stepName) ? _stepName : String.Empty;
                    break;
                }
                case "timingclient": {
                    result = _clientTimeMSec.ToString();
                    break;
                }
                case "timingconnect": {
                    result = _connectTimeMSec.HasValue ? _connectTimeMSec.Value.ToString() : String.Empty;
                    break;
                }
                case "timingdns": {
                    result = _dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString() : String.Empty;
                    break;
                }
                case "timinghandshake": {
                    result = _handshakeTimeMSec.HasValue ? _handshakeTimeMSec.Value.ToString() : String.Empty;
                    break;
                }
                case "timingload": {
                    result = _receiveTimeMSec.HasValue ? _receiveTimeMSec.Value.ToString() : String.Empty;
                    break;
                }
                case "timingredirect": {
                    result = _redirectTimeMSec.HasValue ? _redirectTimeMSec.Value.ToString() : String.Empty;
                    break;
                }
                case "timingsend": {
                    result = _sendTimeMSec.HasValue ? _sendTimeMSec.Value.ToString() : String.Empty;
                    break;
                }
                case "timingssl": {
                    result = _sslTimeMSec.HasValue ? _sslTimeMSec.Value.ToString() : String.Empty;
                    break;
                }
                case "timingwire": {
                    result = _wireTimeMSec.ToString();
                    break;
                }
                default: {
                    base.HandleMacros(keyword, parameters, out result);
                    break;
                }
            }

            // Success means some handler produced text, including an empty string for an
            // unmeasured value.
            return result != null;
        }


        /// <summary>
        /// Finds the raw data of the step at a given position in the chain. Index 0 returns this
        /// record after adjusting its error code against the next step.
        /// </summary>
        public override BaseSyntheticNodeRawData GetTransactionStepRawData(UInt16 transactionStepIndex,
            BaseSyntheticNodeRawData prevData = null) {
            SyntheticNodeWebSocketRawData data = this;
            // Index 0 stands for the transaction as a whole, so this head record is returned after
            // the timeout adjustment.
            if (transactionStepIndex == 0) {
                AdjustErrorCodeForTimeoutErrorInTransaction(_nextStepRawData);
            } else if (_nextStepRawData != null) {
                while (0 < transactionStepIndex && data != null) {
                    data = data._nextStepRawData;
                    --transactionStepIndex;
                }
            } else {
                // A single-step record answers index 1 with itself and any higher index with null.
                if (1 < transactionStepIndex) {
                    data = null;
                }
            }
            return data;
        }

        /// <summary>
        /// Shrinks the record for caching by dropping name text that the hash already stands for,
        /// then does the same down the chain.
        /// </summary>
        public override void PrepareForCache() {
            base.PrepareForCache();

            if (_hashDJB2StepName.HasValue) {
                _stepName = null;
            }

            if (_nextStepRawData != null) {
                _nextStepRawData.PrepareForCache();
            }
        }

        #endregion overridden functions

        #region public functions

        /// <summary>
        /// Clearing the hash makes the binary writer store the name text itself, at layout version
        /// 5 and above.
        /// </summary>
        public void ForceStepNameSerialization() {
            _hashDJB2StepName = null;
        }

        #endregion public functions

        #region overridden functions

        /// <summary>
        /// Column headers for the monitor table, appended after the base headers; their order must
        /// match the cells written by GetMonitorContentAdditional.
        /// </summary>
        protected override String GetMonitorHeaderAdditional(MonitorFormat format) {
            HtmlWriter writer = new HtmlWriter();
            writer.Append(base.GetMonitorHeaderAdditional(format));

            writer
                .Th("DNS<br/>Time").Th("Connect<br/>Time").Th("SSL<br/>Time").Th("Redirect<br/>Time")
                .Th("Handshake<br/>" + "Time")
                .Th("Send<br/>Items").Th("Send<br/>Time").Th("Send<br/>Size")
                .Th("Receive<br/>Items").Th("Receive<br/>Time").Th("Receive<br/>Size")
                .Th("Client<br/>Time").Th("Wire<br/>Timne")
                .Th("Transaction<br/>Command<br/>Failure");

            return writer.ToString();
        }

        /// <summary>
        /// One row of cells in the same order as the headers; null or zero-count values show as a
        /// non-breaking space, and numbers use thousands separators, right-aligned.
        /// </summary>
        protected override String GetMonitorContentAdditional(MonitorFormat format) {
            HtmlWriter writer = new HtmlWriter();
            writer.Append(base.GetMonitorContentAdditional(format));
            
            writer
                .Td(_dnsTimeMSec.HasValue
                    ? _dnsTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture)
                    : "&nbsp;", "right")
                .Td(_connectTimeMSec.HasValue
                    ? _connectTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture)
                    : "&nbsp;", "right")
                .Td(_sslTimeMSec.HasValue
                    ? _sslTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture)
                    : "&nbsp;", "right")
                .Td(_redirectTimeMSec.HasValue
                    ? _redirectTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture)
                    : "&nbsp;", "right")
                .Td(_handshakeTimeMSec.HasValue
                    ? _handshakeTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture)
                    : "&nbsp;", "right")
                .Td(0 < _itemsSent ? _itemsSent.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;", "right")
                .Td(_sendTimeMSec.HasValue
                    ? _sendTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture)
                    : "&nbsp;", "right")
                .Td(_bytesSent.HasValue
                    ? _bytesSent.Value.ToString("n0", CultureInfo.InvariantCulture)
                    : "&nbsp;", "right")
                .Td(0 < _itemsReceived
                    ? _itemsReceived.ToString("n0", CultureInfo.InvariantCulture)
                    : "&nbsp;", "right")
                .Td(_receiveTimeMSec.HasValue
                    ? _receiveTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture)
                    : "&nbsp;", "right")
                .Td(_bytesReceived.HasValue
                    ? _bytesReceived.Value.ToString("n0", CultureInfo.InvariantCulture)
                    : "&nbsp;", "right")
                .Td(_clientTimeMSec.ToString("n0"), "right")
                .Td(_wireTimeMSec.ToString("n0"), "right")
                .Td(_transactionCommandFailure);

            return writer.ToString();
        }

        #endregion overridden functions
    }

}
