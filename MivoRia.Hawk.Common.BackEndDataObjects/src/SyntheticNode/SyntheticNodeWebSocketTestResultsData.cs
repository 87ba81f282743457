using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
    /// <summary>
    /// Contains the recorded results of a WebSocket test step run by a synthetic node. The steps
    /// of a transaction are chained through NextStep; the *Transaction members sum or pick from
    /// this step to the end of the chain.
    /// </summary>
    [Serializable, DataContract]
    public class SyntheticNodeWebSocketTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData, ITestResultsStepData, IEquatable<SyntheticNodeWebSocketTestResultsData> {
        public const byte CurrentVersionValueWebSocket = 1;
        public const string ClassName = "SyntheticNodeWebSocketTestResultsData";
        public const string RandomizeVersionWebSocketKey = ClassName + ".Version";
        public const string RandomizeHasNextStepKey = ClassName + ".HasNextStep";

        private const string JsonKeyVersionWebSocket = "VWS";
        private const string JsonKeyWebSocketData = "WS";
        private const string JsonKeyStepName = "SN";
        private const string JsonKeyTransactionCommandFailure = "TCF";
        private const string JsonKeyClientTimeMSec = "CT";
        private const string JsonKeyWireTimeMSec = "WT";
        private const string JsonKeyNextStep = "NS";

        /// <summary>
        /// Longest chain read from JSON or randomized.
        /// </summary>
        private const int MaxTransactionSteps = 64;

        static readonly RandomizeParameter RandomizeVersionWebSocket = new RandomizeParameter(RandomizeVersionWebSocketKey, CurrentVersionValueWebSocket);
        static readonly RandomizeParameter RandomizeHasNextStep = new RandomizeParameter(RandomizeHasNextStepKey, 0, 0, 0, 0, 1);

        byte _versionWebSocket = CurrentVersionValueWebSocket;
        WebSocketData _webSocketData = new WebSocketData();
        string _stepName;
        string _transactionCommandFailure;
        string _transactionCommandFailureOverride;
        int _clientTimeMSec;
        int _wireTimeMSec;
        /// <summary>
        /// Back link set only by the NextStep setter; it is what FirstStep, PreviousStep and
        /// TransactionStepIndex walk.
        /// </summary>
        SyntheticNodeWebSocketTestResultsData _nextStep;
        SyntheticNodeWebSocketTestResultsData _prevStep;
        // A nested step is read before its back link is set, so Read adds this depth to the
        // chain length it checks.
        [ThreadStatic]
        static int _readDepth;

        #region Constructors

        public SyntheticNodeWebSocketTestResultsData() {
        }

        public SyntheticNodeWebSocketTestResultsData(bool applySyntheticNodeMachineName)
            : base(applySyntheticNodeMachineName) {
        }

        /// <summary>
        /// Deep copy: the WebSocket data and every following step are copied; the copy heads its
        /// own chain.
        /// </summary>
        public SyntheticNodeWebSocketTestResultsData(SyntheticNodeWebSocketTestResultsData copyFrom)
            : base(copyFrom) {
            _versionWebSocket = copyFrom._versionWebSocket;
            _webSocketData = new WebSocketData(copyFrom._webSocketData);
            _stepName = copyFrom._stepName;
            _transactionCommandFailure = copyFrom._transactionCommandFailure;
            _clientTimeMSec = copyFrom._clientTimeMSec;
            _wireTimeMSec = copyFrom._wireTimeMSec;
            // Assigned through NextStep so the copied next step links back to this copy, not to
            // the source chain.
            NextStep = copyFrom._nextStep == null ? null : new SyntheticNodeWebSocketTestResultsData(copyFrom._nextStep);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// This step and the steps after it.
        /// </summary>
        public byte CountTransactionSteps => (byte)(1 + (_nextStep?.CountTransactionSteps ?? 0));

        /// <summary>
        /// Walks back links recursively up to the step that has no previous step.
        /// </summary>
        public SyntheticNodeWebSocketTestResultsData FirstStep => _prevStep != null ? _prevStep.FirstStep : this;

        public SyntheticNodeWebSocketTestResultsData PreviousStep => _prevStep;

        /// <summary>
        /// Setting keeps the back links of both directions consistent; a step never links to itself.
        /// </summary>
        [DataMember]
        public SyntheticNodeWebSocketTestResultsData NextStep {
            get => _nextStep;
            set {
                if (value != this) {
                    // The old next step loses its back link and becomes the head of its own chain.
                    if (_nextStep != null)
                        _nextStep._prevStep = null;
                    _nextStep = value;
                    if (_nextStep != null)
                        _nextStep._prevStep = this;
                }
            }
        }

        public ITestResultsStepData NextStepData => _nextStep;

        /// <summary>
        /// Null is ignored, so the data is never null.
        /// </summary>
        [DataMember]
        public WebSocketData WebSocket {
            get => _webSocketData;
            set {
                if (value != null)
                    _webSocketData = value;
            }
        }

        public string StepName {
            get => _stepName;
            set => ConfigParameter.SetMember(ref _stepName, PrepareStepName(value), 64, ClassName + ".StepName");
        }

        [IgnoreDataMember]
        public string TransactionCommandFailure {
            get => _transactionCommandFailure;
            set => ConfigParameter.SetMember(ref _transactionCommandFailure, value, 1024, ClassName + ".TransactionCommandFailure");
        }

        /// <summary>
        /// The override when set, else this step's failure, else the first later step's.
        /// </summary>
        [DataMember]
        public string TransactionCommandFailureAny {
            get {
                if (!string.IsNullOrEmpty(_transactionCommandFailureOverride))
                    return _transactionCommandFailureOverride;
                // Recursion means the first step along the chain with an override or a non-empty
                // failure wins.
                return string.IsNullOrEmpty(_transactionCommandFailure) ? _nextStep?.TransactionCommandFailureAny : _transactionCommandFailure;
            }
            // The empty setter lets the data contract serializer treat the property as a member;
            // incoming values are dropped because the value is always derived.
            set {
            }
        }

        [IgnoreDataMember]
        public string TransactionCommandFailureOverride {
            get => _transactionCommandFailureOverride;
            set => _transactionCommandFailureOverride = value;
        }

        /// <summary>
        /// 0 for the head; counted by walking back links, so it costs one hop per earlier step.
        /// </summary>
        public byte TransactionStepIndex {
            get {
                byte stepIndex = 0;
                for (var prevStep = _prevStep; prevStep != null; prevStep = prevStep._prevStep)
                    stepIndex++;
                return stepIndex;
            }
        }

        /// <summary>
        /// Time spent by the client (total minus wire time), set by CalculateClientWireTime.
        /// </summary>
        public int ClientTimeMSec => _clientTimeMSec;

        /// <summary>
        /// Time on the wire (the WebSocket timings), set by CalculateClientWireTime.
        /// </summary>
        public int WireTimeMSec => _wireTimeMSec;

        public byte VersionWebSocket {
            get => _versionWebSocket;
            private set => _versionWebSocket = ValidateVersionForReading(value, CurrentVersionValueWebSocket);
        }

        public override IPAddress Address => _webSocketData.Address;

        public override long? ByteLengthPage => _webSocketData.BytesReceived;

        /// <summary>
        /// Example: this step null and the rest 500 gives 500; this step 200 and the rest null
        /// gives 200; null everywhere stays null.
        /// </summary>
        public override long? ByteLengthPageTransaction => SumTransaction(ByteLengthPage, _nextStep?.ByteLengthPageTransaction);

        public override int? ByteLengthSend => _webSocketData.BytesSent;

        /// <summary>
        /// Summed as long, then narrowed back to int.
        /// </summary>
        public override int? ByteLengthSendTransaction => (int?)SumTransaction(ByteLengthSend, _nextStep?.ByteLengthSendTransaction);

        public override long ByteLengthTotalPageWithoutLoadCheck => ByteLengthPage.GetValueOrDefault();

        public override int DictionaryCapacity => 47;

        public override int ErrorCode => (int)_webSocketData.ErrorCodeAny;

        /// <summary>
        /// The first non-zero error code from this step on.
        /// </summary>
        public override int ErrorCodeTransaction => ErrorCode != 0 || _nextStep == null ? ErrorCode : _nextStep.ErrorCodeTransaction;

        public override bool HasConnectionFailure => WebSocketData.IsErrorConnection(ErrorCode);

        public override bool HasDnsFailure => WebSocketData.IsErrorDns(ErrorCode);

        public override bool HasError => _webSocketData.HasError;

        public override bool HasErrorTransaction => ErrorCodeTransaction != 0;

        public override bool HasPageContentFailure => WebSocketData.IsErrorPageContent(ErrorCode);

        public override bool HasSslFailure => WebSocketData.IsErrorSsl(ErrorCode);

        public override bool HasTimeoutFailure => WebSocketData.IsErrorTimeout(ErrorCode);

        public override bool HasTransactionFailure => WebSocketData.IsErrorTransaction(ErrorCode);

        public override string Host => _webSocketData.Host;

        public override string Name => _webSocketData.Name;

        public override int ResponseTimeMSecConnect => _webSocketData.ConnectTimeMSecNormalized.GetValueOrDefault();

        public override int ResponseTimeMSecDns => _webSocketData.DnsTimeMSecNormalized.GetValueOrDefault();

        public override int ResponseTimeMSecSsl => _webSocketData.SslTimeMSecNormalized.GetValueOrDefault();

        public override int ResponseTimeMSecSend => _webSocketData.SendTimeMSecNormalized.GetValueOrDefault();

        public override int ResponseTimeMSecLoad => _webSocketData.ReceiveTimeMSecNormalized.GetValueOrDefault();

        public override int TotalTimeMSecTransaction => TotalTimeMSec + (_nextStep?.TotalTimeMSecTransaction ?? 0);

        public override int TotalTimeMSecTransactionLogable => TotalTimeMSecTransaction;

        #endregion Properties

        #region Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            IDictionary<string, RandomizeParameter> newParameters = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(2, parameters);
            return RandomizeUtility.GetVersionParameters(version, newParameters, CurrentVersionValueWebSocket, RandomizeVersionWebSocketKey);
        }

        /// <summary>
        /// Splits the step's total time into wire time (the WebSocket timings) and client time;
        /// with useTransactionValue the following steps are calculated too.
        /// </summary>
        public void CalculateClientWireTime(bool useTransactionValue) {
            // Both parts are clamped at 0. Example: total 300 with wire 350 gives wire 350 and
            // client 0.
            _wireTimeMSec = Math.Max(0, _webSocketData.SpanMSecFromTimings);
            _clientTimeMSec = Math.Max(0, TotalTimeMSec - _wireTimeMSec);
            // Without the flag only this step is recalculated, and later steps keep their old
            // values.
            if (useTransactionValue)
                _nextStep?.CalculateClientWireTime(true);
        }

        public override object Clone() {
            // The clone is a deep copy of this step and the steps after it, with no previous step.
            return new SyntheticNodeWebSocketTestResultsData(this);
        }

        public override BaseSyntheticNodeRawData CreateRawData() {
            return new SyntheticNodeWebSocketRawData();
        }

        public override AvailableSyntheticErrorType GetErrorType(int errorCode) {
            if (errorCode == 0)
                return AvailableSyntheticErrorType.Ok;
            if (WebSocketData.IsErrorDns(errorCode))
                return AvailableSyntheticErrorType.Dns;
            if (WebSocketData.IsErrorConnection(errorCode))
                return AvailableSyntheticErrorType.Connection;
            if (WebSocketData.IsErrorSsl(errorCode))
                return AvailableSyntheticErrorType.Ssl;
            if (WebSocketData.IsErrorTimeout(errorCode))
                return AvailableSyntheticErrorType.Timeout;
            if (WebSocketData.IsErrorPageContent(errorCode))
                return AvailableSyntheticErrorType.PageContent;
            return AvailableSyntheticErrorType.Transaction;
        }

        public override void Write(BinaryWriter writer) {
            // The version byte goes before the BSON body so Read can set Version before it parses,
            // because the format argument depends on the version.
            byte versionLocal = Version;
            writer.Write(versionLocal);
            this.WriteBson(writer, true, versionLocal > 1 ? (byte)4 : (byte)3);
        }

        public override void Read(BinaryReader reader) {
            Version = reader.ReadByte();
            this.ReadBson(reader, true);
        }

        public override void Write(IDictionary<string, JsonObject> writer) {
            base.Write(writer);
            new JsonSerializationBuilder(writer)
                .AddEntry(JsonKeyVersionWebSocket, _versionWebSocket, (byte)1)
                .AddEntry(JsonKeyWebSocketData, JsonObject.ConvertObjectToJsonObject(_webSocketData))
                .AddEntry(JsonKeyStepName, _stepName)
                .AddEntry(JsonKeyTransactionCommandFailure, _transactionCommandFailure)
                .AddEntry(JsonKeyClientTimeMSec, _clientTimeMSec)
                .AddEntry(JsonKeyWireTimeMSec, _wireTimeMSec);
            // The key is left out at the end of the chain, and Read treats its absence as the last
            // step.
            if (_nextStep != null)
                new JsonSerializationBuilder(writer).AddEntry(JsonKeyNextStep, _nextStep);
        }

        /// <summary>
        /// Chains longer than 64 steps are refused.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader) {
            base.Read(reader);
            var deserializer = new JsonDeserializer(reader);
            _versionWebSocket = deserializer.GetByte(JsonKeyVersionWebSocket, 1);
            WebSocketData webSocketData = deserializer.Get<WebSocketData>(JsonKeyWebSocketData, null);
            // Missing data clears the existing instance instead of storing null, so WebSocket is
            // never null.
            if (webSocketData != null)
                _webSocketData = webSocketData;
            else
                _webSocketData.Clear();
            // Set through the properties so their length limits apply to read values.
            StepName = deserializer.GetString(JsonKeyStepName, null);
            TransactionCommandFailure = deserializer.GetString(JsonKeyTransactionCommandFailure, null);
            _clientTimeMSec = deserializer.GetInt(JsonKeyClientTimeMSec);
            _wireTimeMSec = deserializer.GetInt(JsonKeyWireTimeMSec);
            // Detaches any chain left from earlier use of this instance before the new one is
            // read.
            NextStep = null;
            if (reader.TryGetValue(JsonKeyNextStep, out JsonObject jsonObject)) {
                // A nested step has no back link yet, so FirstStep is itself and the count is 1;
                // _readDepth adds its ancestors. Example: the step at depth 63, the 64th, is
                // refused a next step.
                if (FirstStep.CountTransactionSteps + _readDepth >= MaxTransactionSteps)
                    throw new InvalidDataException("Too many transaction steps");
                _readDepth++;
                // The finally block restores the depth even when a nested read throws.
                try {
                    NextStep = deserializer.DeserializeObject<SyntheticNodeWebSocketTestResultsData>(jsonObject);
                } finally {
                    _readDepth--;
                }
            }
        }

        public override void Clear() {
            base.Clear();
            _webSocketData.Clear();
            _stepName = null;
            _transactionCommandFailure = null;
            _clientTimeMSec = 0;
            _wireTimeMSec = 0;
            _nextStep = null;
        }

        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other) {
            return other is SyntheticNodeWebSocketTestResultsData data && Equals(data);
        }

        public bool Equals(SyntheticNodeWebSocketTestResultsData other) {
            // Compares the rest of the chain recursively; back links and
            // TransactionCommandFailureOverride take no part.
            return base.Equals(other)
                && _versionWebSocket.Equals(other._versionWebSocket)
                && _webSocketData.Equals(other._webSocketData)
                && ObjectUtility.Equals(_stepName, other._stepName)
                && ObjectUtility.Equals(_transactionCommandFailure, other._transactionCommandFailure)
                && _clientTimeMSec == other._clientTimeMSec
                && _wireTimeMSec == other._wireTimeMSec
                && ObjectUtility.Equals(_nextStep, other._nextStep);
        }

        /// <summary>
        /// A next step is only added after a step without error.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            base.Randomize(parameters);
            VersionWebSocket = RandomizeUtility.RandomByte(parameters, RandomizeVersionWebSocket);
            _webSocketData.Randomize(parameters);
            if (!_webSocketData.HasError && RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextStep) && FirstStep.CountTransactionSteps < MaxTransactionSteps) {
                // Only steps followed by another step get a name, numbered from 1: the head
                // becomes "step-#1".
                StepName = string.Format(CultureInfo.InvariantCulture, "step-#{0}", TransactionStepIndex + 1);
                NextStep = RandomizeUtility.RandomizeObject<SyntheticNodeWebSocketTestResultsData>(parameters);
            }
        }

        public override void ValidateVersion() {
            base.ValidateVersion();
            BinaryFileUtility.ValidateVersion(this, "VersionWebSocket", VersionWebSocket, CurrentVersionValueWebSocket);
            _webSocketData?.ValidateVersion();
            _nextStep?.ValidateVersion();
        }

        protected override void GetMonitorContent(HtmlWriter writer) {
            const MonitorFormat monitorFormat = MonitorFormat.HtmlWithTextValue;
            base.GetMonitorContent(writer);
            writer.TableKeyValueRecord("WebSocket", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _webSocketData));
            if (_stepName != null)
                writer.TableKeyValueRecord("Step-Name", _stepName);
            // Uses the chain-wide failure, so a later step's failure also shows on each earlier
            // step.
            if (!string.IsNullOrEmpty(TransactionCommandFailureAny))
                writer.TableKeyValueRecord("Transaction-Command-Failure", TransactionCommandFailureAny);
            if (_nextStep != null)
                writer.TableKeyValueRecord("Next-Step", _nextStep.GetMonitorContent(monitorFormat));
        }

        /// <summary>
        /// Null on this step counts as 0 only when a later step has a value.
        /// </summary>
        private static long? SumTransaction(long? value, long? next) {
            return next.HasValue ? value.GetValueOrDefault() + next.Value : value;
        }

        #endregion Methods
    }
}
