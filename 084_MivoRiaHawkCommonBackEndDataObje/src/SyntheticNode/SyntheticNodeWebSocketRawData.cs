/*
 * Records one WebSocket synthetic test step and can link to the step after it, so a transaction
 * forms a singly linked chain of these objects. The stored values are DNS, connect, SSL,
 * handshake, send and receive timings, byte and item counters, client and wire time, the step name
 * with its hash, the step index and a transaction failure text. Update fills an instance by adding
 * values from a WebSocket test-results object. The binary, JSON and XML writer and reader pairs
 * persist it, and each one recurses into the next step. The binary layout is gated by
 * _versionWebSocket, so the writer and the reader must keep the same field order for every
 * version. Derived sums feed GetMetricValue, AggregateMeasurement and HandleMacros.
 */
#region Imported Namespaces

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.CommonDataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

#endregion Imported Namespaces

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// One step of a WebSocket transaction. NextStep points to the following step, and copying,
    /// equality, serialization, randomizing and PrepareForCache all walk that link recursively.
    /// </summary>
    public class SyntheticNodeWebSocketRawData : BaseSyntheticNodeCustomRawData,
                                                 IEquatable<SyntheticNodeWebSocketRawData>,
                                                 Hawk.Common.BackEndDataObjects.Common.ISyntheticTestRawStepData,
                                                 Hawk.Common.BackEndDataObjects.Common.ISyntheticTestRawData
    {
        #region Constants

        /// <summary>
        /// Highest binary layout this class writes and reads. Each level above 1 adds a nested
        /// block in WriteNoEndOfRecord, ReadNoEndOfRecord and Randomize. Raising it means adding
        /// the new fields at the innermost level of all three, in the same order.
        /// </summary>
        public const byte CurrentVersionValueWebSocket = 7;

        /// <summary>
        /// Prefix for the randomize keys below, so that each key reads as the class name followed
        /// by the field name.
        /// </summary>
        private const string ThisClass = "SyntheticNodeWebSocketRawData";

        /// <summary>
        /// Each key names the matching RandomizeParameter declared below. The version key is also
        /// passed to RandomizeUtility.GetVersionParameters to select the layout that randomized
        /// data uses.
        /// </summary>
        public const string RandomizeVersionWebSocketKey = ThisClass + ".Version";
        public const string RandomizeBytesReceivedKey = ThisClass + ".BytesReceived";
        public const string RandomizeBytesSentKey = ThisClass + ".BytesSent";
        public const string RandomizeClientTimeMSecKey = ThisClass + ".ClientTimeMSec";
        public const string RandomizeConnectTimeMSecKey = ThisClass + ".ConnectTimeMSec";
        public const string RandomizeDnsTimeMSecKey = ThisClass + ".DnsTimeMSec";
        public const string RandomizeErrorCodeKey = ThisClass + ".ErrorCode";
        public const string RandomizeHandshakeTimeMSecKey = ThisClass + ".HandshakeTimeMSec";
        public const string RandomizeHasRedirectionKey = ThisClass + ".HasRedirection";
        public const string RandomizeHasNextStepKey = ThisClass + ".HasNextStep";
        public const string RandomizeIsSecureKey = ThisClass + ".IsSecure";
        public const string RandomizeItemsReceivedKey = ThisClass + ".ItemsReceived";
        public const string RandomizeItemsSentKey = ThisClass + ".ItemsSent";
        public const string RandomizeSendTimeMSecKey = ThisClass + ".SendTimeMSec";
        public const string RandomizeSslTimeMSecKey = ThisClass + ".SslTimeMSec";
        /// <summary>
        /// Unlike its neighbours, this key is not built from ThisClass: its text is the base class
        /// name followed by TransactionCommandFailure.
        /// </summary>
        public const string RandomizeTransactionCommandFailureKey = "BaseSyntheticNodeCustomRawData.TransactionCommandFailure";
        public const string RandomizeReceiveTimeMSecKey = ThisClass + ".ReceiveTimeMSec";
        public const string RandomizeRedirectTimeMSecKey = ThisClass + ".RedirectTimeMSec";
        public const string RandomizeWireTimeMSecKey = ThisClass + ".WireTimeMSec";

        /// <summary>
        /// Key for the handshake entry inside the timings dictionary. The JSON and XML writers and
        /// readers share it, so changing it changes both formats.
        /// </summary>
        internal const string JsonSubKeyHandshakeTimeMSec = "Handshake";

        /// <summary>
        /// The count and size keys below share the same text ("Send" or "Receive"). They never
        /// collide because counts go into the JsonKeyCounters container and sizes go into the
        /// JsonKeyByteCounters container.
        /// </summary>
        internal const string JsonSubKeySendCount = "Send";
        internal const string JsonSubKeyReceiveCount = "Receive";
        internal const string JsonSubKeySendSize = "Send";
        internal const string JsonSubKeyReceiveSize = "Receive";
        /// <summary>
        /// Top-level key for the failure text, in both JSON and XML. It is written only when the
        /// text is not empty.
        /// </summary>
        internal const string JsonSubKeyTransactionCommandFailure = "TransactionCommandFailure";

        /// <summary>
        /// Pinned to the current layout version. Randomize draws the version first through this
        /// parameter, and every later branch depends on that value.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionWebSocket = new RandomizeParameter(RandomizeVersionWebSocketKey, CurrentVersionValueWebSocket);
        /// <summary>
        /// The numeric arguments are handed to RandomizeParameter as given. The time and byte
        /// parameters are drawn with RandomInt in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBytesReceived = new RandomizeParameter(RandomizeBytesReceivedKey, 10, 10000);
        private static readonly RandomizeParameter RandomizeBytesSent = new RandomizeParameter(RandomizeBytesSentKey, 10, 10000);
        private static readonly RandomizeParameter RandomizeClientTimeMSec = new RandomizeParameter(RandomizeClientTimeMSecKey, 0, 1000);
        private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 0, 2000);
        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 0, 3000);
        /// <summary>
        /// Drawn with RandomUShort, then cast to byte and to AvailableWebSocketErrorCode. Every
        /// listed value must therefore fit in a byte and map to a member of that enum.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, 0, 0, 0, 0, 0, 1, 2, 3, 4);
        private static readonly RandomizeParameter RandomizeHandshakeTimeMSec = new RandomizeParameter(RandomizeHandshakeTimeMSecKey, 0, 1000);
        /// <summary>
        /// Read with RandomBoolean in Randomize. When the draw is true, a redirect time is
        /// generated, which only happens at version 3 or above.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasRedirection = new RandomizeParameter(RandomizeHasRedirectionKey, 0, 0, 0, 1);
        /// <summary>
        /// Read with RandomBoolean after the error-code draw. A next step is created only when the
        /// drawn code is NoError and this draw is true.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasNextStep = new RandomizeParameter(RandomizeHasNextStepKey, 0, 0, 0, 0, 1);
        /// <summary>
        /// Decides whether an SSL time is generated once connection has not failed.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsSecure = new BooleanRandomizeParameter(RandomizeIsSecureKey);
        /// <summary>
        /// Item counts are drawn with RandomByte and stored in ushort fields, so these arguments
        /// must fit in a byte.
        /// </summary>
        private static readonly RandomizeParameter RandomizeItemsReceived = new RandomizeParameter(RandomizeItemsReceivedKey, 0, 5);
        private static readonly RandomizeParameter RandomizeItemsSent = new RandomizeParameter(RandomizeItemsSentKey, 0, 5);
        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(RandomizeSslTimeMSecKey, 0, 3000);
        private static readonly RandomizeParameter RandomizeSendTimeMSec = new RandomizeParameter(RandomizeSendTimeMSecKey, 0, 10);
        /// <summary>
        /// Produces the random failure text, mixed case, with the two numeric arguments given. It
        /// is used only at version 7 or above.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTransactionCommandFailure = new EnglishStringRandomizeParameter(RandomizeTransactionCommandFailureKey, RandomizeStringCase.MixedCase, 16, 64);
        private static readonly RandomizeParameter RandomizeRedirectTimeMSec = new RandomizeParameter(RandomizeRedirectTimeMSecKey, 0, 1000);
        private static readonly RandomizeParameter RandomizeReceiveTimeMSec = new RandomizeParameter(RandomizeReceiveTimeMSecKey, 0, 5000);
        private static readonly RandomizeParameter RandomizeWireTimeMSec = new RandomizeParameter(RandomizeWireTimeMSecKey, 1000, 10000);

        #endregion Constants

        #region Member Variables

        /// <summary>
        /// Layout version of this instance. ReadNoEndOfRecord overwrites it with the stored byte,
        /// and Randomize replaces it with a drawn value. Every versioned branch in the writer,
        /// reader, Randomize and Equals tests this field.
        /// </summary>
        private byte _versionWebSocket = CurrentVersionValueWebSocket;
        /// <summary>
        /// Nullable timings and byte counts use null for "not measured". Update turns null into 0
        /// before adding, and the JSON, XML and monitor output skip null values.
        /// </summary>
        private int? _bytesSent;
        private int? _bytesReceived;
        /// <summary>
        /// Non-nullable, so it is always part of the binary layout at version 2 or above. JSON and
        /// XML omit it when it is zero.
        /// </summary>
        private int _clientTimeMSec;
        private int? _connectTimeMSec;
        private int? _dnsTimeMSec;
        private int? _handshakeTimeMSec;
        /// <summary>
        /// When the item count is zero, the matching time and byte count are neither written in
        /// binary nor read back; the reader sets them to null.
        /// </summary>
        private ushort _itemsReceived;
        private ushort _itemsSent;
        private int? _receiveTimeMSec;
        private int? _redirectTimeMSec;
        private int? _sendTimeMSec;
        private int? _sslTimeMSec;
        /// <summary>
        /// Plain step name. The binary writer emits it only when _hashDJB2StepName is null, and
        /// PrepareForCache discards it whenever a hash exists.
        /// </summary>
        private string _stepName;
        private string _transactionCommandFailure;
        private int _wireTimeMSec;
        /// <summary>
        /// 64-bit DJB2 hash of the truncated step name. It is null when the name is empty or the
        /// hash comes out as zero, and that null is what makes the binary writer store the name
        /// text.
        /// </summary>
        private ulong? _hashDJB2StepName;
        /// <summary>
        /// One-based position of this step within its transaction, computed in Update. It stays
        /// null for a step built from a whole transaction that has further steps.
        /// </summary>
        private ushort? _stepNameIndex;

        /// <summary>
        /// Next step in the chain, or null for the last step. This object owns it: Clone and the
        /// copy constructor duplicate it, and Clear and Randomize replace it.
        /// </summary>
        private SyntheticNodeWebSocketRawData _nextStepRawData;

        #endregion Member Variables

        #region Constructors

        /// <summary>
        /// Leaves every field at its default, with the version set to the current layout.
        /// </summary>
        public SyntheticNodeWebSocketRawData()
        {
        }

        /// <summary>
        /// Deep copy. Every field is copied, and the next step is copied recursively, so a chain of
        /// n steps produces n nested constructor calls and shares no step objects with the source.
        /// </summary>
        public SyntheticNodeWebSocketRawData(SyntheticNodeWebSocketRawData copyFrom) : base(copyFrom)
        {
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
            // Goes through the property so the copied text is interned in the same way as text
            // read from storage.
            TransactionCommandFailure = copyFrom._transactionCommandFailure;
            _wireTimeMSec = copyFrom._wireTimeMSec;

            // Recursive copy of the tail. The new chain is independent of copyFrom's chain.
            if (copyFrom._nextStepRawData != null) _nextStepRawData = new SyntheticNodeWebSocketRawData(copyFrom._nextStepRawData);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Layout version. The private setter checks the value with ValidateVersionForReading
        /// against CurrentVersionValueWebSocket; only Randomize uses that setter.
        /// </summary>
        public byte VersionWebSocket
        {
            get { return _versionWebSocket; }

            private set { _versionWebSocket = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueWebSocket); }
        }

        public int? BytesReceived
        {
            get { return _bytesReceived; }
            set { _bytesReceived = value; }
        }

        public int? BytesSent
        {
            get { return _bytesSent; }
            set { _bytesSent = value; }
        }

        /// <summary>
        /// Combines both byte counts through GetSummedValue, the same helper used by the other
        /// derived sums in this class.
        /// </summary>
        public int? BytesTotal { get { return GetSummedValue(_bytesReceived, _bytesSent); } }

        public int ClientTimeMSec
        {
            get { return _clientTimeMSec; }
            set { _clientTimeMSec = value; }
        }

        public int? ConnectTimeMSec
        {
            get { return _connectTimeMSec; }
            set { _connectTimeMSec = value; }
        }

        public int? DnsTimeMSec
        {
            get { return _dnsTimeMSec; }
            set { _dnsTimeMSec = value; }
        }

        public int? HandshakeTimeMSec
        {
            get { return _handshakeTimeMSec; }
            set { _handshakeTimeMSec = value; }
        }

        public ushort ItemsReceived
        {
            get { return _itemsReceived; }
            set { _itemsReceived = value; }
        }

        public ushort ItemsSent
        {
            get { return _itemsSent; }
            set { _itemsSent = value; }
        }

        /// <summary>
        /// The two ushorts are added as int, so the sum cannot wrap before the clamp. For example,
        /// 40000 sent plus 30000 received gives 70000, which Math.Min reduces to 65535.
        /// </summary>
        public ushort ItemsTotal { get { return (ushort)Math.Min(ushort.MaxValue, _itemsSent + _itemsReceived); } }

        /// <summary>
        /// Sum of DNS, connect, SSL, handshake, send and receive times. Redirect, client and wire
        /// times are left out. It backs TotalLoadTimePageMSec, TotalPageLoadTimeMSec and the
        /// LoadTime metric.
        /// </summary>
        public int? LoadTimeMSec { get { return GetSummedValue(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec, _handshakeTimeMSec, _sendTimeMSec, _receiveTimeMSec); } }

        public SyntheticNodeWebSocketRawData NextStep
        {
            get { return _nextStepRawData; }
            set { _nextStepRawData = value; }
        }

        public int? ReceiveTimeMSec
        {
            get { return _receiveTimeMSec; }
            set { _receiveTimeMSec = value; }
        }

        public int? RedirectTimeMSec
        {
            get { return _redirectTimeMSec; }
            set { _redirectTimeMSec = value; }
        }

        public int? SendTimeMSec
        {
            get { return _sendTimeMSec; }
            set { _sendTimeMSec = value; }
        }

        /// <summary>
        /// Same stages as LoadTimeMSec without DNS. It is reported as the ResponseTime metric.
        /// </summary>
        public int? ServerResponseTimeMSec { get { return GetSummedValue(_connectTimeMSec, _sslTimeMSec, _handshakeTimeMSec, _sendTimeMSec, _receiveTimeMSec); } }

        public int? SslTimeMSec
        {
            get { return _sslTimeMSec; }
            set { _sslTimeMSec = value; }
        }

        /// <summary>
        /// The setter cleans the name, truncates it and recomputes the hash. Assigning null or an
        /// empty string clears the hash, so the name and the hash always describe the same text.
        /// </summary>
        public string StepName
        {
            get { return _stepName; }

            set
            {
                _stepName = value;

                if (!string.IsNullOrEmpty(_stepName))
                {
                    // The name is checked and cleaned first; truncation and hashing then work on
                    // the cleaned value.
                    _stepName = ValidatePathOrStepName(_stepName);
                    // Keeps at most the first 64 characters. An 80-character name is cut to 64
                    // before hashing, so two names that differ only after position 64 get the same
                    // hash.
                    if (64 < _stepName.Length) _stepName = _stepName.Substring(0, 64);

                    _hashDJB2StepName = HashUtility.DJB2_64(_stepName);
                    // A zero hash is stored as no hash. This makes the binary writer at version 5
                    // and above store the full name text instead.
                    if (_hashDJB2StepName.Value == 0) _hashDJB2StepName = null;
                }
                else
                {
                    _hashDJB2StepName = null;
                }
            }
        }

        /// <summary>
        /// Missing byte or receive values are treated as 0 before the throughput calculation. The
        /// result is reported as the Speed metric.
        /// </summary>
        public double? Throughput => Hawk.Common.Interfaces.DataObjects.SyntheticUtility.CalculateThroughput(_bytesReceived ?? 0, _receiveTimeMSec ?? 0);

        public string TransactionCommandFailure
        {
            get { return _transactionCommandFailure; }
            // Interning makes repeated failure texts share one string instance; null is stored
            // unchanged. The copy constructor and every reader assign through this setter.
            set { _transactionCommandFailure = (value != null) ? string.Intern(value) : value; }
        }

        /// <summary>
        /// Send time plus receive time. It is reported as the ThinkTime metric.
        /// </summary>
        public int? WaitReceiveTimeMSec => GetSummedValue(_sendTimeMSec, _receiveTimeMSec);

        public int WireTimeMSec
        {
            get { return _wireTimeMSec; }
            set { _wireTimeMSec = value; }
        }

        #endregion Properties

        #region Override Properties

        /// <summary>
        /// The JSON format version is fixed at 1, independent of _versionWebSocket.
        /// </summary>
        public override byte JsonVersion { get { return 1; } }

        public override ulong? HashDJB2StepName { get { return _hashDJB2StepName; } }

        #endregion Override Properties

        #region Implementation Properties of ISyntheticTestRawStepData

        /// <summary>
        /// Interface view of the next-step link. The setter uses a direct cast, so assigning any
        /// other implementation throws InvalidCastException; null is accepted.
        /// </summary>
        public MivoRia.Hawk.Common.BackEndDataObjects.Common.ISyntheticTestRawStepData NextStepData
        {
            get => _nextStepRawData;
            set => _nextStepRawData = (SyntheticNodeWebSocketRawData)value;
        }

        #endregion Implementation Properties of ISyntheticTestRawStepData

        #region Override Overridden Properties

        /// <summary>
        /// Exposes the same next-step link as a base type, for code that walks steps without
        /// knowing their concrete type.
        /// </summary>
        public override BaseSyntheticNodeRawData NextStepObject { get { return _nextStepRawData; } }

        #endregion Override Overridden Properties

        #region Registration Properties

        /// <summary>
        /// Builds a new list on each access, with this class's four dimensions first and the base
        /// dimensions after them. Each of the four has its own case in GetDimensionKey.
        /// </summary>
        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                List<AvailableLightCustomReportNonDateKey> list = new List<AvailableLightCustomReportNonDateKey>();
                list.Add(AvailableLightCustomReportNonDateKey.TransactionCommandFailureReason);
                list.Add(AvailableLightCustomReportNonDateKey.WebTransactionStepIndex);
                list.Add(AvailableLightCustomReportNonDateKey.WebTransactionStepName);
                list.Add(AvailableLightCustomReportNonDateKey.WebTransactionStepStepNameIndexFull);
                list.AddRange(base.RegisteredDimensions);

                return list;
            }
        }

        /// <summary>
        /// Each metric listed here has a case in both GetMetricValue and AggregateMeasurement, and
        /// Errors is passed through to the base in both. Adding a metric here needs matching cases
        /// in both switches.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> list = new List<AvailablePartitionTestReportMetricType>();
                list.Add(AvailablePartitionTestReportMetricType.BytesReceived);
                list.Add(AvailablePartitionTestReportMetricType.BytesSent);
                list.Add(AvailablePartitionTestReportMetricType.ClientTime);
                list.Add(AvailablePartitionTestReportMetricType.ConnectTime);
                list.Add(AvailablePartitionTestReportMetricType.DnsTime);
                list.Add(AvailablePartitionTestReportMetricType.Errors);
                list.Add(AvailablePartitionTestReportMetricType.HandshakeTime);
                list.Add(AvailablePartitionTestReportMetricType.Items);
                list.Add(AvailablePartitionTestReportMetricType.ItemsReceived);
                list.Add(AvailablePartitionTestReportMetricType.ItemsSent);
                list.Add(AvailablePartitionTestReportMetricType.ReceiveTime);
                list.Add(AvailablePartitionTestReportMetricType.RedirectTime);
                list.Add(AvailablePartitionTestReportMetricType.SendTime);
                list.Add(AvailablePartitionTestReportMetricType.SslTime);
                list.Add(AvailablePartitionTestReportMetricType.ResponseTime);
                list.Add(AvailablePartitionTestReportMetricType.Speed);
                list.Add(AvailablePartitionTestReportMetricType.LoadTime);
                list.Add(AvailablePartitionTestReportMetricType.ThinkTime);
                list.Add(AvailablePartitionTestReportMetricType.WireTime);
                list.AddRange(base.RegisteredMetrics);

                return list;
            }
        }

        #endregion Registration Properties

        #region Overridden Step Properties

        /// <summary>
        /// Step index as computed by Update. It is null when Update summed a whole multi-step
        /// transaction.
        /// </summary>
        public override ushort? StepNameIndex { get { return _stepNameIndex; } }
        public override int? TotalLoadTimePageMSec { get { return LoadTimeMSec; } }
        /// <summary>
        /// Same value as TotalLoadTimePageMSec, except that a missing load time is reported as 0.
        /// </summary>
        public override int TotalPageLoadTimeMSec { get { return LoadTimeMSec ?? 0; } }

        #endregion Overridden Step Properties

        #region Static Methods

        /// <summary>
        /// Resolves the randomize parameters for a given WebSocket layout. It first lets the base
        /// class resolve its own parameters with its version fixed at 4, then layers this class's
        /// version key on top of that result.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> alreadyExisted = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);

            return RandomizeUtility.GetVersionParameters(version, alreadyExisted, CurrentVersionValueWebSocket, RandomizeVersionWebSocketKey);
        }

        #endregion Static Methods

        #region Methods

        /// <summary>
        /// Deep clone through the copy constructor, which includes the whole chain of next steps.
        /// </summary>
        public override object Clone() { return new SyntheticNodeWebSocketRawData(this); }

        /// <summary>
        /// Factory for the next step that the JSON and XML readers and Randomize create. A subclass
        /// can override it so that its chains are built from its own type. The binary reader uses
        /// BinaryFileUtility.ReadObject instead.
        /// </summary>
        protected virtual SyntheticNodeWebSocketRawData CreateNextStepRawData() { return new SyntheticNodeWebSocketRawData(); }

        #endregion Methods

        #region Methods of IBinaryWriter

        /// <summary>
        /// Writes the base record, then this class's version byte, the version-1 fields, and nested
        /// blocks that each require a higher version, then the next step. ReadNoEndOfRecord must
        /// consume exactly the same sequence, or every later field and record is misread.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // VERSION 1.

            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionWebSocket, CurrentVersionValueWebSocket));

            // Stage timings are written as nullable values, so a null is preserved through a round
            // trip.
            BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _connectTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _sslTimeMSec);

            // The count is always written. The send time and byte count follow only when the count
            // is above zero, and the reader applies the same test to decide whether to read them.
            writer.Write(_itemsSent);
            if (0 < _itemsSent)
            {
                BinaryFileUtility.WriteNullable(writer, _sendTimeMSec);
                BinaryFileUtility.WriteNullable(writer, _bytesSent);
            }

            writer.Write(_itemsReceived);
            if (0 < _itemsReceived)
            {
                BinaryFileUtility.WriteNullable(writer, _receiveTimeMSec);
                BinaryFileUtility.WriteNullable(writer, _bytesReceived);
            }

            // The hash is written inside the version-1 block. The reader therefore knows whether a
            // hash exists before it reaches the version-5 step name.
            BinaryFileUtility.WriteNullable(writer, _hashDJB2StepName);

            // Each nested test adds one version's fields. For example, version 3 writes wire time,
            // client time and redirect time, then jumps straight to the next step object.
            if (1 < _versionWebSocket)
            {
                // VERSION 2.

                writer.Write(_wireTimeMSec);
                writer.Write(_clientTimeMSec);

                if (2 < _versionWebSocket)
                {
                    // VERSION 3.

                    BinaryFileUtility.WriteNullable(writer, _redirectTimeMSec);

                    if (3 < _versionWebSocket)
                    {
                        // VERSION 4.

                        BinaryFileUtility.WriteNullable(writer, _handshakeTimeMSec);

                        // From version 5 on, the name text is written only when there is no hash.
                        // ForceStepNameSerialization clears the hash so that the text is always
                        // stored.
                        if (4 < _versionWebSocket)
                        {
                            // VERSION 5.

                            if (!_hashDJB2StepName.HasValue) BinaryFileUtility.WriteVarString1(writer, _stepName);

                            if (5 < _versionWebSocket)
                            {
                                // VERSION 6.

                                BinaryFileUtility.WriteNullable(writer, _stepNameIndex);

                                // Uses the property, which returns the same field that the other
                                // tests read. Version 7 adds the failure text.
                                if (6 < VersionWebSocket)
                                {
                                    // VERSION 7.

                                    BinaryFileUtility.WriteVarString1(writer, _transactionCommandFailure);
                                }
                            }
                        }
                    }
                }
            }

            // NEXT STEP OBJECT.

            BinaryFileUtility.WriteObject(writer, _nextStepRawData);
        }

        /// <summary>
        /// Mirrors WriteNoEndOfRecord field by field. The version byte is taken as stored without
        /// validation, and it decides which nested blocks are read.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            // VERSION 1.

            _versionWebSocket = reader.ReadByte();

            BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _connectTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _sslTimeMSec);

            // Zero items means the writer stored no send time or size, so both are set to null
            // rather than keeping earlier values.
            _itemsSent = reader.ReadUInt16();
            if (0 < _itemsSent)
            {
                BinaryFileUtility.ReadNullable(reader, out _sendTimeMSec);
                BinaryFileUtility.ReadNullable(reader, out _bytesSent);
            }
            else
            {
                _sendTimeMSec = null;
                _bytesSent = null;
            }

            _itemsReceived = reader.ReadUInt16();
            if (0 < _itemsReceived)
            {
                BinaryFileUtility.ReadNullable(reader, out _receiveTimeMSec);
                BinaryFileUtility.ReadNullable(reader, out _bytesReceived);
            }
            else
            {
                _receiveTimeMSec = null;
                _bytesReceived = null;
            }

            BinaryFileUtility.ReadNullable(reader, out _hashDJB2StepName);

            // Fields that exist only in later layouts are reset before the version checks. An
            // older record read into a reused instance therefore ends up with defaults instead of
            // stale values.
            _clientTimeMSec = 0;
            _handshakeTimeMSec = null;
            _redirectTimeMSec = null;
            _wireTimeMSec = 0;
            _stepName = null;
            _stepNameIndex = null;
            _transactionCommandFailure = null;

            // Same nesting as the writer. A version-4 record reads wire, client, redirect and
            // handshake values and leaves the step name, index and failure text at their reset
            // values.
            if (1 < _versionWebSocket)
            {
                // VERSION 2.

                _wireTimeMSec = reader.ReadInt32();
                _clientTimeMSec = reader.ReadInt32();

                if (2 < _versionWebSocket)
                {
                    // VERSION 3.

                    BinaryFileUtility.ReadNullable(reader, out _redirectTimeMSec);

                    if (3 < _versionWebSocket)
                    {
                        // VERSION 4.

                        BinaryFileUtility.ReadNullable(reader, out _handshakeTimeMSec);

                        if (4 < _versionWebSocket)
                        {
                            // VERSION 5.

                            if (!_hashDJB2StepName.HasValue) BinaryFileUtility.ReadVarString1(reader, ref _stepName);

                            // The hash was read in the version-1 block, so the name text is read
                            // only for records written without a hash, exactly as the writer
                            // decided.
                            if (5 < _versionWebSocket)
                            {
                                // VERSION 6.

                                BinaryFileUtility.ReadNullable(reader, out _stepNameIndex);

                                if (6 < _versionWebSocket)
                                {
                                    // VERSION 7.

                                    string string1 = string.Empty;
                                    BinaryFileUtility.ReadVarString1(reader, ref string1);
                                    TransactionCommandFailure = string1;
                                }
                            }
                        }
                    }
                }
            }

            // NEXT STEP OBJECT.

            BinaryFileUtility.ReadObject(reader, ref _nextStepRawData, false);
        }

        #endregion Methods of IBinaryWriter

        #region Methods of IJsonWriter

        /// <summary>
        /// Adds this step to the base JSON. Timings go into the JsonKeyTimings container. Byte and
        /// item containers are created only when some items exist. The failure text sits at the top
        /// level, and the next step is nested under "NextStep" as a full object.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);

            IDictionary<string, JsonObject> dictionaryTimings = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
            if (_dnsTimeMSec.HasValue) dictionaryTimings["Dns"] = new JsonObject(_dnsTimeMSec.Value);
            if (_connectTimeMSec.HasValue) dictionaryTimings["Connect"] = new JsonObject(_connectTimeMSec.Value);
            if (_sslTimeMSec.HasValue) dictionaryTimings["Ssl"] = new JsonObject(_sslTimeMSec.Value);
            if (_handshakeTimeMSec.HasValue) dictionaryTimings[JsonSubKeyHandshakeTimeMSec] = new JsonObject(_handshakeTimeMSec.Value);
            // Zero wire and client times are omitted. When reading, a missing key leaves the
            // target field unchanged.
            if (0 < _wireTimeMSec) dictionaryTimings["Wire"] = new JsonObject(_wireTimeMSec);
            if (0 < _clientTimeMSec) dictionaryTimings["Client"] = new JsonObject(_clientTimeMSec);
            if (_redirectTimeMSec.HasValue) dictionaryTimings["Redirect"] = new JsonObject(_redirectTimeMSec.Value);

            // The byte and counter containers are created only when at least one item was sent or
            // received, so a step with no items writes neither container.
            if ((0 < _itemsSent) || (0 < _itemsReceived))
            {
                IDictionary<string, JsonObject> dictionaryBytes = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
                IDictionary<string, JsonObject> dictionaryItems = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyCounters);

                if (0 < _itemsSent)
                {
                    dictionaryItems[JsonSubKeySendCount] = new JsonObject(_itemsSent);

                    if (_sendTimeMSec.HasValue) dictionaryTimings["Send"] = new JsonObject(_sendTimeMSec.Value);
                    if (_bytesSent.HasValue) dictionaryBytes[JsonSubKeySendSize] = new JsonObject(_bytesSent.Value);
                }

                if (0 < _itemsReceived)
                {
                    dictionaryItems[JsonSubKeyReceiveCount] = new JsonObject(_itemsReceived);

                    // Receive time is stored under "Load", not "Receive". The JSON and XML readers
                    // use the same key.
                    if (_receiveTimeMSec.HasValue) dictionaryTimings["Load"] = new JsonObject(_receiveTimeMSec.Value);
                    if (_bytesReceived.HasValue) dictionaryBytes[JsonSubKeyReceiveSize] = new JsonObject(_bytesReceived.Value);
                }
            }

            if (!string.IsNullOrEmpty(_transactionCommandFailure)) dictionary[JsonSubKeyTransactionCommandFailure] = new JsonObject(_transactionCommandFailure);

            // The next step writes itself into its own JsonObject, which nests the whole remaining
            // chain under this step.
            if (_nextStepRawData != null)
            {
                _nextStepRawData.Write(out JsonObject jsonObject);
                dictionary["NextStep"] = jsonObject;
            }
        }

        #endregion Methods of IJsonWriter

        #region Methods of IJsonReader

        /// <summary>
        /// Each field is assigned only when its key is present and holds an integer. An absent key
        /// leaves the current value, so reading into an instance that was not cleared keeps its
        /// earlier values.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);

            JsonObject jsonObject;

            IDictionary<string, JsonObject> dictionaryTimings = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
            if (dictionaryTimings != null)
            {
                if (dictionaryTimings.TryGetValue("Dns", out jsonObject) && jsonObject.IsInteger) _dnsTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
                if (dictionaryTimings.TryGetValue("Connect", out jsonObject) && jsonObject.IsInteger) _connectTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
                if (dictionaryTimings.TryGetValue("Ssl", out jsonObject) && jsonObject.IsInteger) _sslTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
                if (dictionaryTimings.TryGetValue(JsonSubKeyHandshakeTimeMSec, out jsonObject) && jsonObject.IsInteger) _handshakeTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
                if (dictionaryTimings.TryGetValue("Send", out jsonObject) && jsonObject.IsInteger) _sendTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
                if (dictionaryTimings.TryGetValue("Load", out jsonObject) && jsonObject.IsInteger) _receiveTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
                if (dictionaryTimings.TryGetValue("Wire", out jsonObject) && jsonObject.IsInteger) _wireTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
                if (dictionaryTimings.TryGetValue("Client", out jsonObject) && jsonObject.IsInteger) _clientTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
                if (dictionaryTimings.TryGetValue("Redirect", out jsonObject) && jsonObject.IsInteger) _redirectTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
            }

            IDictionary<string, JsonObject> dictionaryBytes = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
            if (dictionaryBytes != null)
            {
                if (dictionaryBytes.TryGetValue(JsonSubKeySendSize, out jsonObject) && jsonObject.IsInteger) _bytesSent = MathUtility.ValidateInt(jsonObject.IntegerObject);
                if (dictionaryBytes.TryGetValue(JsonSubKeyReceiveSize, out jsonObject) && jsonObject.IsInteger) _bytesReceived = MathUtility.ValidateInt(jsonObject.IntegerObject);
            }

            IDictionary<string, JsonObject> dictionaryItems = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyCounters);
            if (dictionaryItems != null)
            {
                // Item counts are checked against the ushort range with ValidateUShort, using
                // ushort.MaxValue and 0 as arguments, before they are stored.
                if (dictionaryItems.TryGetValue(JsonSubKeySendCount, out jsonObject) && jsonObject.IsInteger) _itemsSent = MathUtility.ValidateUShort(jsonObject.IntegerObject, ushort.MaxValue, 0);
                if (dictionaryItems.TryGetValue(JsonSubKeyReceiveCount, out jsonObject) && jsonObject.IsInteger) _itemsReceived = MathUtility.ValidateUShort(jsonObject.IntegerObject, ushort.MaxValue, 0);
            }

            // The text is stored only when the value is a JSON string; it goes through the
            // property so it is interned.
            if (dictionary.TryGetValue(JsonSubKeyTransactionCommandFailure, out jsonObject) && jsonObject.IsString) TransactionCommandFailure = jsonObject.StringObject;

            // A new next step is always created from the factory, which replaces any existing
            // chain instead of merging into it.
            if (dictionary.TryGetValue("NextStep", out jsonObject))
            {
                _nextStepRawData = CreateNextStepRawData();
                _nextStepRawData.Read(jsonObject);
            }
        }

        #endregion Methods of IJsonReader

        #region Methods of IXmlWriter

        /// <summary>
        /// XML counterpart of the JSON writer. It uses the same container names and the same
        /// element names, including "Load" for receive time, and the same tests for omitting
        /// values.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);

            XmlNode xmlNodeTimings = parent.GetXmlNodeForWriting(document, JsonKeyTimings);
            if (_dnsTimeMSec.HasValue) xmlNodeTimings.GetXmlNodeForWritingValue(document, "Dns", _dnsTimeMSec.Value);
            if (_connectTimeMSec.HasValue) xmlNodeTimings.GetXmlNodeForWritingValue(document, "Connect", _connectTimeMSec.Value);
            if (_sslTimeMSec.HasValue) xmlNodeTimings.GetXmlNodeForWritingValue(document, "Ssl", _sslTimeMSec.Value);
            if (_handshakeTimeMSec.HasValue) xmlNodeTimings.GetXmlNodeForWritingValue(document, JsonSubKeyHandshakeTimeMSec, _handshakeTimeMSec.Value);
            if (0 < _wireTimeMSec) xmlNodeTimings.GetXmlNodeForWritingValue(document, "Wire", _wireTimeMSec);
            if (0 < _clientTimeMSec) xmlNodeTimings.GetXmlNodeForWritingValue(document, "Client", _clientTimeMSec);
            if (_redirectTimeMSec.HasValue) xmlNodeTimings.GetXmlNodeForWritingValue(document, "Redirect", _redirectTimeMSec.Value);

            // As in JSON, the byte and count nodes are created only when items exist. Send and
            // receive timings are added to the timings node that was created earlier.
            if ((0 < _itemsSent) || (0 < _itemsReceived))
            {
                XmlNode xmlNodeBytes = parent.GetXmlNodeForWriting(document, JsonKeyByteCounters);
                XmlNode xmlNodeCounts = parent.GetXmlNodeForWriting(document, JsonKeyCounters);

                if (0 < _itemsSent)
                {
                    xmlNodeCounts.GetXmlNodeForWritingValue(document, "Send", _itemsSent);

                    if (_sendTimeMSec.HasValue) xmlNodeTimings.GetXmlNodeForWritingValue(document, "Send", _sendTimeMSec.Value);
                    if (_bytesSent.HasValue) xmlNodeBytes.GetXmlNodeForWritingValue(document, "Send", _bytesSent.Value);
                }

                if (0 < _itemsReceived)
                {
                    xmlNodeCounts.GetXmlNodeForWritingValue(document, "Receive", _itemsReceived);

                    if (_receiveTimeMSec.HasValue) xmlNodeTimings.GetXmlNodeForWritingValue(document, "Load", _receiveTimeMSec.Value);
                    if (_bytesReceived.HasValue) xmlNodeBytes.GetXmlNodeForWritingValue(document, "Receive", _bytesReceived.Value);
                }
            }

            if (!string.IsNullOrEmpty(_transactionCommandFailure)) parent.GetXmlNodeForWritingValue(document, JsonSubKeyTransactionCommandFailure, _transactionCommandFailure);

            // The next step is written into a child "NextStep" node, which nests the rest of the
            // chain recursively.
            if (_nextStepRawData != null)
            {
                XmlNode xmlNode = parent.GetXmlNodeForWriting(document, "NextStep");
                _nextStepRawData.Write(xmlNode, document);
            }
        }

        #endregion Methods of IXmlWriter

        #region Methods of IXmlReader

        /// <summary>
        /// XML counterpart of the JSON reader. Each field changes only when its element exists;
        /// elements are found by name, so their order in the document does not matter.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            base.Read(parent);

            XmlNode xmlNode;

            XmlNode xmlNodeTimings = parent.GetXmlNodeForReading(JsonKeyTimings);
            if (xmlNodeTimings != null)
            {
                xmlNode = xmlNodeTimings.GetXmlNodeForReading("Dns");
                if (xmlNode != null) _dnsTimeMSec = xmlNode.GetXmlNodeInt();

                xmlNode = xmlNodeTimings.GetXmlNodeForReading("Connect");
                if (xmlNode != null) _connectTimeMSec = xmlNode.GetXmlNodeInt();

                xmlNode = xmlNodeTimings.GetXmlNodeForReading("Ssl");
                if (xmlNode != null) _sslTimeMSec = xmlNode.GetXmlNodeInt();

                xmlNode = xmlNodeTimings.GetXmlNodeForReading(JsonSubKeyHandshakeTimeMSec);
                if (xmlNode != null) _handshakeTimeMSec = xmlNode.GetXmlNodeInt();

                xmlNode = xmlNodeTimings.GetXmlNodeForReading("Send");
                if (xmlNode != null) _sendTimeMSec = xmlNode.GetXmlNodeInt();

                xmlNode = xmlNodeTimings.GetXmlNodeForReading("Load");
                if (xmlNode != null) _receiveTimeMSec = xmlNode.GetXmlNodeInt();

                xmlNode = xmlNodeTimings.GetXmlNodeForReading("Wire");
                if (xmlNode != null) _wireTimeMSec = xmlNode.GetXmlNodeInt();

                xmlNode = xmlNodeTimings.GetXmlNodeForReading("Client");
                if (xmlNode != null) _clientTimeMSec = xmlNode.GetXmlNodeInt();

                xmlNode = xmlNodeTimings.GetXmlNodeForReading("Redirect");
                if (xmlNode != null) _redirectTimeMSec = xmlNode.GetXmlNodeInt();
            }

            // The failure text is read from a top-level element through the property, so it is
            // interned.
            xmlNode = parent.GetXmlNodeForReading(JsonSubKeyTransactionCommandFailure);
            if (xmlNode != null) TransactionCommandFailure = xmlNode.GetXmlNodeString();

            XmlNode xmlNodeBytes = parent.GetXmlNodeForReading(JsonKeyByteCounters);
            if (xmlNodeBytes != null)
            {
                xmlNode = xmlNodeBytes.GetXmlNodeForReading("Send");
                if (xmlNode != null) _bytesSent = xmlNode.GetXmlNodeInt();

                xmlNode = xmlNodeBytes.GetXmlNodeForReading("Receive");
                if (xmlNode != null) _bytesReceived = xmlNode.GetXmlNodeInt();
            }

            XmlNode xmlNodeCounts = parent.GetXmlNodeForReading(JsonKeyCounters);
            if (xmlNodeCounts != null)
            {
                xmlNode = xmlNodeCounts.GetXmlNodeForReading("Send");
                if (xmlNode != null) _itemsSent = xmlNode.GetXmlNodeUShort();

                xmlNode = xmlNodeCounts.GetXmlNodeForReading("Receive");
                if (xmlNode != null) _itemsReceived = xmlNode.GetXmlNodeUShort();
            }

            // As in JSON, the next step is rebuilt from the factory whenever a "NextStep" node
            // exists.
            XmlNode xmlNodeNext = parent.GetXmlNodeForReading("NextStep");
            if (xmlNodeNext != null)
            {
                _nextStepRawData = CreateNextStepRawData();
                _nextStepRawData.Read(xmlNodeNext);
            }
        }

        #endregion Methods of IXmlReader

        #region Overridden Method of IEquatable

        /// <summary>
        /// Compares against the base type. Any other concrete type is unequal; a matching type goes
        /// to the typed overload.
        /// </summary>
        public override bool Equals(BaseSyntheticNodeRawData other) { return (other is SyntheticNodeWebSocketRawData test) && Equals(test); }

        #endregion Overridden Method of IEquatable

        #region Implementation Method of IEquatable

        /// <summary>
        /// Field-by-field equality, including the next step. The version is compared only when both
        /// objects were read from binary. _stepNameIndex does not take part.
        /// </summary>
        public bool Equals(SyntheticNodeWebSocketRawData other)
        {
            // The step name is compared only when this object was read from binary at version 5 or
            // above without a hash. In every other case, the last term is true.
            return
                base.Equals(other) &&

                (!IsReadFromBinary ||
                 !other.IsReadFromBinary ||
                 _versionWebSocket.Equals(other._versionWebSocket)) &&

                ObjectUtility.Equals<int>(_dnsTimeMSec, other._dnsTimeMSec) &&
                ObjectUtility.Equals<int>(_connectTimeMSec, other._connectTimeMSec) &&
                ObjectUtility.Equals<int>(_sslTimeMSec, other._sslTimeMSec) &&
                ObjectUtility.Equals<int>(_handshakeTimeMSec, other._handshakeTimeMSec) &&
                ObjectUtility.Equals<int>(_sendTimeMSec, other._sendTimeMSec) &&
                ObjectUtility.Equals<int>(_receiveTimeMSec, other._receiveTimeMSec) &&
                ObjectUtility.Equals<int>(_redirectTimeMSec, other._redirectTimeMSec) &&
                _clientTimeMSec.Equals(other._clientTimeMSec) &&
                _wireTimeMSec.Equals(other._wireTimeMSec) &&

                ObjectUtility.Equals<int>(_bytesSent, other._bytesSent) &&
                ObjectUtility.Equals<int>(_bytesReceived, other._bytesReceived) &&

                _itemsSent.Equals(other._itemsSent) &&
                _itemsReceived.Equals(other._itemsReceived) &&

                ObjectUtility.Equals<SyntheticNodeWebSocketRawData>(_nextStepRawData, other._nextStepRawData) &&
                ObjectUtility.Equals<string>(_transactionCommandFailure, other._transactionCommandFailure) &&

                // VERSION 5.
                ((!IsReadFromBinary || _hashDJB2StepName.HasValue || (_versionWebSocket <= 4)) || string.Equals(_stepName, other._stepName));
        }

        #endregion Implementation Method of IEquatable

        #region Overridden Method of IRandomize

        /// <summary>
        /// Fills the object with random data. The version is drawn first because every later branch
        /// tests it. Timings then stop at the stage where the drawn error code fails, and fields
        /// beyond that stage are not assigned here.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            VersionWebSocket = RandomizeUtility.RandomByte(parameters, RandomizeVersionWebSocket);

            // The error code is drawn once and reused for all stage checks. It is assigned to
            // ErrorCode only when the base Version is above 1.
            AvailableWebSocketErrorCode errorCode = (AvailableWebSocketErrorCode)(byte)RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);
            if (1 < Version) ErrorCode = (int)errorCode;

            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
            // A DNS time is always drawn. The connect time and everything after it are drawn only
            // when the code is not a DNS error, and each later stage is guarded by the next error
            // test.
            if (!WebSocketData.IsErrorDns((int)errorCode))
            {
                _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
                if (!WebSocketData.IsErrorConnection((int)errorCode))
                {
                    // The SSL time is drawn only when the IsSecure draw is true. A non-SSL error
                    // code still lets the following stages run.
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeIsSecure)) _sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
                    if (!WebSocketData.IsErrorSsl((int)errorCode))
                    {
                        // The handshake time is generated only for layouts of version 4 or above,
                        // which are the only layouts that store it.
                        if (3 < _versionWebSocket) _handshakeTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeHandshakeTimeMSec);

                        // When the count is zero, the send time and bytes are not drawn, which
                        // matches the rule that the binary format skips them.
                        _itemsSent = RandomizeUtility.RandomByte(parameters, RandomizeItemsSent);
                        if (0 < _itemsSent)
                        {
                            _sendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSendTimeMSec);
                            _bytesSent = RandomizeUtility.RandomInt(parameters, RandomizeBytesSent);
                        }

                        _itemsReceived = RandomizeUtility.RandomByte(parameters, RandomizeItemsReceived);
                        if (0 < _itemsReceived)
                        {
                            _receiveTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeReceiveTimeMSec);
                            _bytesReceived = RandomizeUtility.RandomInt(parameters, RandomizeBytesReceived);
                        }
                    }
                }
            }

            // The same version nesting as the writer. Wire and client times need version 2,
            // redirection needs version 3, and the failure text needs version 7.
            if (1 < _versionWebSocket)
            {
                // VERSION 2.

                _wireTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWireTimeMSec);
                _clientTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeClientTimeMSec);

                if (2 < _versionWebSocket)
                {
                    // VERSION 3.

                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasRedirection)) _redirectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeRedirectTimeMSec);

                    if (6 < _versionWebSocket)
                    {
                        // VERSION 7.

                        TransactionCommandFailure = RandomizeUtility.RandomString(parameters, RandomizeTransactionCommandFailure);
                    }
                }
            }

            // The old chain is always dropped. A new next step is added only on NoError when the
            // HasNextStep draw succeeds. It is randomized with the same parameters, so the chain
            // grows until a draw fails.
            _nextStepRawData = null;

            if ((errorCode == AvailableWebSocketErrorCode.NoError) &&
                RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextStep))
            {
                _nextStepRawData = CreateNextStepRawData();
                _nextStepRawData.Randomize(parameters);
            }
        }

        #endregion Overridden Method of IRandomize

        #region Methods

        /// <summary>
        /// Resets the measurements and drops the chain. The version, step name, hash and step index
        /// are not touched here.
        /// </summary>
        public override void Clear()
        {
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
        /// Adds one test result into this object. Results of any other type are ignored. With
        /// useTransactionValue, the whole transaction is summed into this object by recursing
        /// through test.NextStep, and the step name is cleared. Without it, only this step is
        /// added, and its name is taken over.
        /// </summary>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            if (!(data is SyntheticNodeWebSocketTestResultsData test)) return;

            base.Update(data, useTransactionValue);

            WebSocketData primary = test.WebSocket;
            bool hasRedirection = primary.HasRedirection;

            // For a transaction, the failure from any step is used. For a single step, an override
            // wins over the step's own value.
            TransactionCommandFailure = useTransactionValue ? test.TransactionCommandFailureAny : (test.TransactionCommandFailureOverride ?? test.TransactionCommandFailure);

            // The setter validates, truncates and hashes the name. A transaction summary holds no
            // name and no hash.
            if (!useTransactionValue) StepName = test.StepName;
            else
            {
                _stepName = null;
                _hashDJB2StepName = null;
            }

            int? thisValue = primary.DnsTimeMSecNormalizedFull;
            // Values are added to what is already stored, with null treated as 0. For example, DNS
            // times of 20 and 35 from two steps give 55.
            if (thisValue.HasValue) _dnsTimeMSec = (_dnsTimeMSec ?? 0) + thisValue.Value;

            // Each later stage is added only if no earlier stage failed. A redirection bypasses
            // all three failure checks.
            if (hasRedirection || !primary.HasDnsFailure)
            {
                thisValue = primary.ConnectTimeMSecNormalizedFull;
                if (thisValue.HasValue) _connectTimeMSec = (_connectTimeMSec ?? 0) + thisValue.Value;

                if (hasRedirection || !primary.HasConnectionFailure)
                {
                    thisValue = primary.SslTimeMSecNormalizedFull;
                    if (thisValue.HasValue) _sslTimeMSec = (_sslTimeMSec ?? 0) + thisValue.Value;

                    thisValue = primary.HandshakeTimeMSecNormalizedFull;
                    if (thisValue.HasValue) _handshakeTimeMSec = (_handshakeTimeMSec ?? 0) + thisValue.Value;

                    if (hasRedirection || !primary.HasSslFailure)
                    {
                        // Counters and send or receive timings come from the final redirection
                        // target, not from the first request.
                        WebSocketData final = primary.FinalRedirection;

                        _itemsSent += final.CountItemsSent;
                        // Send time and bytes are added only once at least one item exists, which
                        // keeps the rule that a zero count has no send data.
                        if (0 < _itemsSent)
                        {
                            _sendTimeMSec = (_sendTimeMSec ?? 0) + (final.SendTimeMSecNormalized ?? 0);
                            _bytesSent = (_bytesSent ?? 0) + final.BytesSent;
                        }

                        _itemsReceived += final.CountItemsReceived;
                        if (0 < _itemsReceived)
                        {
                            _receiveTimeMSec = (_receiveTimeMSec ?? 0) + (final.ReceiveTimeMSecNormalized ?? 0);
                            _bytesReceived = (_bytesReceived ?? 0) + final.BytesReceived;
                        }
                    }
                }
            }

            if (primary.HasTransactionFailure) HasErrorTransaction = true;

            // Computes client and wire time on the test object itself when its wire time is still
            // zero, before both are added here.
            if (test.WireTimeMSec == 0) test.CalculateClientWireTime(false);

            _clientTimeMSec += test.ClientTimeMSec;
            _wireTimeMSec += test.WireTimeMSec;

            // The redirect time is assigned, not added, so only the last step with a redirection
            // counts in a transaction sum.
            if (hasRedirection) _redirectTimeMSec = primary.ReceiveTimeMSecNormalizedFull;

            // Recursion continues down the results chain. Each call adds that step's values into
            // this same object.
            if (useTransactionValue)
            {
                SyntheticNodeWebSocketTestResultsData next = test.NextStep;
                if (next != null) Update(next, true);
            }

            // For a transaction summary with further steps, the index is null. Otherwise, if
            // FirstStep reports 3 and this step reports 1, the index is 3 - 1 + 1 = 3.
            _stepNameIndex = (useTransactionValue && (test.NextStep != null)) ? null : (ushort?)(test.FirstStep.CountTransactionSteps - test.CountTransactionSteps + 1);
        }

        /// <summary>
        /// Resolves this class's four dimensions and passes every other filter type to the base.
        /// The delegate supplies a value when this object has none of its own.
        /// </summary>
        public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object objKey = null;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.TransactionCommandFailureReason:
                    objKey = _transactionCommandFailure;
                    break;

                case AvailableLightCustomReportNonDateKey.WebTransactionStepIndex:
                    if (!filter.IsFilterTextBased)
                    {
                        // For numeric filters, a missing index counts as step 1. Text filters use
                        // the delegate's result, or an empty string.
                        objKey = _stepNameIndex ?? 1;
                    }
                    else
                    {
                        objKey = delGenerateObject(this, filter) ?? string.Empty;
                    }
                    break;

                case AvailableLightCustomReportNonDateKey.WebTransactionStepName:
                    // The fallback order is the stored name, then the delegate, then a default
                    // name built from the index, and finally an empty string.
                    objKey = _stepName ?? delGenerateObject(this, filter) ?? (_stepNameIndex.HasValue ? DataViewDimensionHelper.CreateDefaultTransactionStepName(_stepNameIndex.Value) : string.Empty);
                    break;

                case AvailableLightCustomReportNonDateKey.WebTransactionStepStepNameIndexFull:
                    // The combined key is built directly only when both the index and the name
                    // exist. Otherwise the delegate is tried before a key that carries the index
                    // alone.
                    bool hasIndex = _stepNameIndex.HasValue;
                    if (_stepNameIndex.HasValue && !string.IsNullOrEmpty(_stepName))
                    {
                        objKey = DataViewDimensionHelper.GetTransactionStepNameWithIndex(_stepNameIndex.Value, _stepName);
                    }
                    else
                    {
                        objKey = delGenerateObject(this, filter) ?? (hasIndex ? DataViewDimensionHelper.GetTransactionStepNameWithIndex(_stepNameIndex.Value, null) : string.Empty);
                    }
                    break;

                default:
                    objKey = base.GetDimensionKey(filter, delGenerateObject);
                    break;
            }

            return objKey;
        }

        /// <summary>
        /// Maps each registered metric to a stored or derived value. A null field gives a null
        /// result, and integer values convert to double.
        /// </summary>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? dblMetricValue = null;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.BytesReceived:
                    dblMetricValue = _bytesReceived;
                    break;

                case AvailablePartitionTestReportMetricType.BytesSent:
                    dblMetricValue = _bytesSent;
                    break;

                case AvailablePartitionTestReportMetricType.ClientTime:
                    dblMetricValue = _clientTimeMSec;
                    break;

                case AvailablePartitionTestReportMetricType.ConnectTime:
                    dblMetricValue = _connectTimeMSec;
                    break;

                case AvailablePartitionTestReportMetricType.DnsTime:
                    dblMetricValue = _dnsTimeMSec;
                    break;

                // These four metric types share one branch and are handled by the base class.
                case AvailablePartitionTestReportMetricType.Error:
                case AvailablePartitionTestReportMetricType.Errors:
                case AvailablePartitionTestReportMetricType.Timeout:
                case AvailablePartitionTestReportMetricType.Abort:
                    dblMetricValue = base.GetMetricValue(metricType, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.HandshakeTime:
                    dblMetricValue = _handshakeTimeMSec;
                    break;

                case AvailablePartitionTestReportMetricType.Items:
                    dblMetricValue = ItemsTotal;
                    break;

                case AvailablePartitionTestReportMetricType.ItemsReceived:
                    dblMetricValue = _itemsReceived;
                    break;

                case AvailablePartitionTestReportMetricType.ItemsSent:
                    dblMetricValue = _itemsSent;
                    break;

                case AvailablePartitionTestReportMetricType.ReceiveTime:
                    dblMetricValue = _receiveTimeMSec;
                    break;

                case AvailablePartitionTestReportMetricType.RedirectTime:
                    dblMetricValue = _redirectTimeMSec;
                    break;

                case AvailablePartitionTestReportMetricType.SendTime:
                    dblMetricValue = _sendTimeMSec;
                    break;

                case AvailablePartitionTestReportMetricType.SslTime:
                    dblMetricValue = _sslTimeMSec;
                    break;

                case AvailablePartitionTestReportMetricType.ResponseTime:
                    dblMetricValue = ServerResponseTimeMSec;
                    break;

                case AvailablePartitionTestReportMetricType.Speed:
                    dblMetricValue = Throughput;
                    break;

                case AvailablePartitionTestReportMetricType.LoadTime:
                    dblMetricValue = LoadTimeMSec;
                    break;

                case AvailablePartitionTestReportMetricType.ThinkTime:
                    dblMetricValue = WaitReceiveTimeMSec;
                    break;

                case AvailablePartitionTestReportMetricType.WireTime:
                    dblMetricValue = _wireTimeMSec;
                    break;

                default:
                    dblMetricValue = base.GetMetricValue(metricType, helperData);
                    break;
            }

            return dblMetricValue;
        }

        /// <summary>
        /// Nullable values go through the AggregateMeasurement overload, which decides from the
        /// value what to aggregate and what to return. ClientTime, Items, ItemsReceived, ItemsSent
        /// and WireTime are non-nullable, so they are always aggregated, zeros included, and return
        /// true.
        /// </summary>
        public override bool AggregateMeasurement(Hawk.Common.BackEndDataObjects.Measurements.IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool boolRet = false;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.BytesReceived:
                    boolRet = AggregateMeasurement(measurement, _bytesReceived);
                    break;

                case AvailablePartitionTestReportMetricType.BytesSent:
                    boolRet = AggregateMeasurement(measurement, _bytesSent);
                    break;

                case AvailablePartitionTestReportMetricType.ClientTime:
                    measurement.Aggregate(_clientTimeMSec);
                    boolRet = true;
                    break;

                case AvailablePartitionTestReportMetricType.ConnectTime:
                    boolRet = AggregateMeasurement(measurement, _connectTimeMSec);
                    break;

                case AvailablePartitionTestReportMetricType.DnsTime:
                    boolRet = AggregateMeasurement(measurement, _dnsTimeMSec);
                    break;

                // These four metric types share one branch and are aggregated by the base class.
                case AvailablePartitionTestReportMetricType.Error:
                case AvailablePartitionTestReportMetricType.Errors:
                case AvailablePartitionTestReportMetricType.Timeout:
                case AvailablePartitionTestReportMetricType.Abort:
                    boolRet = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;

                case AvailablePartitionTestReportMetricType.HandshakeTime:
                    boolRet = AggregateMeasurement(measurement, _handshakeTimeMSec);
                    break;

                case AvailablePartitionTestReportMetricType.Items:
                    measurement.Aggregate(ItemsTotal);
                    boolRet = true;
                    break;

                case AvailablePartitionTestReportMetricType.ItemsReceived:
                    measurement.Aggregate(_itemsReceived);
                    boolRet = true;
                    break;

                case AvailablePartitionTestReportMetricType.ItemsSent:
                    measurement.Aggregate(_itemsSent);
                    boolRet = true;
                    break;

                case AvailablePartitionTestReportMetricType.ReceiveTime:
                    boolRet = AggregateMeasurement(measurement, _receiveTimeMSec);
                    break;

                case AvailablePartitionTestReportMetricType.RedirectTime:
                    boolRet = AggregateMeasurement(measurement, _redirectTimeMSec);
                    break;

                case AvailablePartitionTestReportMetricType.SendTime:
                    boolRet = AggregateMeasurement(measurement, _sendTimeMSec);
                    break;

                case AvailablePartitionTestReportMetricType.SslTime:
                    boolRet = AggregateMeasurement(measurement, _sslTimeMSec);
                    break;

                case AvailablePartitionTestReportMetricType.ResponseTime:
                    boolRet = AggregateMeasurement(measurement, ServerResponseTimeMSec);
                    break;

                case AvailablePartitionTestReportMetricType.Speed:
                    boolRet = AggregateMeasurement(measurement, Throughput);
                    break;

                case AvailablePartitionTestReportMetricType.LoadTime:
                    boolRet = AggregateMeasurement(measurement, LoadTimeMSec);
                    break;

                case AvailablePartitionTestReportMetricType.ThinkTime:
                    boolRet = AggregateMeasurement(measurement, WaitReceiveTimeMSec);
                    break;

                case AvailablePartitionTestReportMetricType.WireTime:
                    measurement.Aggregate(_wireTimeMSec);
                    boolRet = true;
                    break;

                default:
                    boolRet = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }

            return boolRet;
        }

        /// <summary>
        /// Case-insensitive macro lookup. A known keyword with a null value yields an empty string,
        /// so it still counts as handled. Unknown keywords go to the base. The return value is true
        /// whenever a result string was produced, for example "TimingDns" with no DNS time returns
        /// an empty string and true.
        /// </summary>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;
            // Lowering the keyword with the invariant culture before the switch lets the keywords
            // match in any case, independent of the current culture.
            keyword = keyword.ToLowerInvariant();

            switch (keyword)
            {
                case "bytereceive":
                    result = _bytesReceived?.ToString() ?? string.Empty;
                    break;

                case "bytesend":
                    result = _bytesSent?.ToString() ?? string.Empty;
                    break;

                case "counterreceive":
                    result = _itemsReceived.ToString();
                    break;

                case "countersend":
                    result = _itemsSent.ToString();
                    break;

                case "stepname":
                    result = (string.IsNullOrEmpty(_stepName)) ? string.Empty : _stepName;
                    break;

                case "timingclient":
                    result = _clientTimeMSec.ToString();
                    break;

                case "timingconnect":
                    result = _connectTimeMSec?.ToString() ?? string.Empty;
                    break;

                case "timingdns":
                    result = _dnsTimeMSec?.ToString() ?? string.Empty;
                    break;

                case "timinghandshake":
                    result = _handshakeTimeMSec?.ToString() ?? string.Empty;
                    break;

                case "timingload":
                    result = _receiveTimeMSec?.ToString() ?? string.Empty;
                    break;

                case "timingredirect":
                    result = _redirectTimeMSec?.ToString() ?? string.Empty;
                    break;

                case "timingsend":
                    result = _sendTimeMSec?.ToString() ?? string.Empty;
                    break;

                case "timingssl":
                    result = _sslTimeMSec?.ToString() ?? string.Empty;
                    break;

                case "timingwire":
                    result = _wireTimeMSec.ToString();
                    break;

                default:
                    base.HandleMacros(keyword, parameters, out result);
                    break;
            }

            return result != null;
        }

        /// <summary>
        /// Index 0 returns this step after the error code is adjusted against the next step. Any
        /// other index walks that many links. With the chain A, B, C, index 2 returns C and index 5
        /// returns null.
        /// </summary>
        public override BaseSyntheticNodeRawData GetTransactionStepRawData(ushort transactionStepIndex, BaseSyntheticNodeRawData prevData = null)
        {
            SyntheticNodeWebSocketRawData result = this;

            if (transactionStepIndex == 0)
            {
                AdjustErrorCodeForTimeoutErrorInTransaction(_nextStepRawData);
            }
            else
            {
                // Without a next step, index 1 still returns this object and index 2 or more
                // returns null. With a chain, walking past its end stops at null.
                if (_nextStepRawData != null)
                {
                    while ((0 < transactionStepIndex) &&
                           (result != null))
                    {
                        result = result._nextStepRawData;
                        transactionStepIndex--;
                    }
                }
                else if (1 < transactionStepIndex)
                {
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Reduces memory before caching. The name text is dropped when its hash exists, and the
        /// same is applied to every step in the chain.
        /// </summary>
        public override void PrepareForCache()
        {
            base.PrepareForCache();

            if (_hashDJB2StepName.HasValue) _stepName = null;

            _nextStepRawData?.PrepareForCache();
        }

        #endregion Methods

        #region Methods of ISyntheticTestRawStepData

        /// <summary>
        /// Clears the hash so that the binary writer stores the name text at version 5 and above,
        /// and so that Equals compares names. The next StepName assignment computes the hash again.
        /// </summary>
        public void ForceStepNameSerialization() { _hashDJB2StepName = null; }

        #endregion Methods of ISyntheticTestRawStepData

        #region Overridden Methods

        /// <summary>
        /// Column headers for the monitor table. Their order must match the cells that
        /// GetMonitorContentAdditional emits, after the base columns.
        /// </summary>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.Append(base.GetMonitorHeaderAdditional(format));

            writer.
                Th("DNS<br/>Time").
                Th("Connect<br/>Time").
                Th("SSL<br/>Time").
                Th("Redirect<br/>Time").
                Th("Handshake<br/>Time").
                Th("Send<br/>Items").
                Th("Send<br/>Time").
                Th("Send<br/>Size").
                Th("Receive<br/>Items").
                Th("Receive<br/>Time").
                Th("Receive<br/>Size").
                Th("Client<br/>Time").
                Th("Wire<br/>Timne").
                Th("Transaction<br/>Command<br/>Failure");

            return writer.ToString();
        }

        /// <summary>
        /// One cell per header column, in the same order. Missing values become a non-breaking
        /// space to keep the columns aligned. Most numbers use the invariant culture, while client
        /// and wire times format with the current culture.
        /// </summary>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.Append(base.GetMonitorContentAdditional(format));

            writer.
                Td((_dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;"), "right").
                Td((_connectTimeMSec.HasValue ? _connectTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;"), "right").
                Td((_sslTimeMSec.HasValue ? _sslTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;"), "right").
                Td((_redirectTimeMSec.HasValue ? _redirectTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;"), "right").
                Td((_handshakeTimeMSec.HasValue ? _handshakeTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;"), "right").
                Td((0 < _itemsSent ? _itemsSent.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;"), "right").
                Td((_sendTimeMSec.HasValue ? _sendTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;"), "right").
                Td((_bytesSent.HasValue ? _bytesSent.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;"), "right").
                Td((0 < _itemsReceived ? _itemsReceived.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;"), "right").
                Td((_receiveTimeMSec.HasValue ? _receiveTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;"), "right").
                Td((_bytesReceived.HasValue ? _bytesReceived.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;"), "right").
                Td(_clientTimeMSec.ToString("n0"), "right").
                Td(_wireTimeMSec.ToString("n0"), "right").
                Td(_transactionCommandFailure);

            return writer.ToString();
        }

        #endregion Overridden Methods
    }
}
