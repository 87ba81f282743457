/*
 * Holds the measured results of one MQTT test step and links steps into a doubly linked chain that
 * forms a transaction, with each node wrapping an MqttData instance. Per-step properties read
 * timings, sizes and error flags from the wrapped MqttData, while the matching "Transaction"
 * properties recurse forward through the next-step link to sum values or pick the first failure
 * across the rest of the chain. The NextStep setter maintains the back link, and FirstStep,
 * TransactionStepIndex and the 64-step cap all rely on that link. Instances are deep-copied,
 * compared, cleared, randomized for tests and written as nested JSON, and binary Write/Read wrap a
 * BSON form after a leading version byte. Alert checks pick the MQTT timing that matches an alert
 * subtype or metric, and can turn content or server matches into error codes on the wrapped data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
    /// <summary>
    /// Contains the recorded results of an MQTT test step run by
    /// a synthetic node (synthetic).
    /// </summary>
    [Serializable, DataContract]
    public class SyntheticNodeMqttTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData, ITestResultsStepData, IEquatable<SyntheticNodeMqttTestResultsData> {
        /// <summary>
        /// MQTT-layer format version; new instances start at it, and VersionMqtt and
        /// ValidateVersion check values against it.
        /// </summary>
        public const byte CurrentVersionValueMqtt = 3;
        public const string ClassName = "SyntheticNodeMqttTestResultsData";
        /// <summary>
        /// Every key is ClassName plus a suffix, e.g. "SyntheticNodeMqttTestResultsData.Version";
        /// GetVersionParameters uses the version key, and the TransactionCommandFailure setter
        /// passes its key to SetMember.
        /// </summary>
        public const string RandomizeVersionMqttKey = ClassName + ".Version";
        public const string RandomizeCountTransactionVerifyFailuresKey = ClassName + ".CountTransactionVerifyFailures";
        public const string RandomizeHasNextStepKey = ClassName + ".HasNextStep";
        public const string RandomizeHasStepNameKey = ClassName + ".HasStepName";
        public const string RandomizeHasTransactionCommandFailureKey = ClassName + ".HasTransactionCommandFailure";
        public const string RandomizeStepNameIndexKey = ClassName + ".StepNameIndex";
        public const string RandomizeTransactionCommandFailureKey = ClassName + ".TransactionCommandFailure";
        public const string RandomizeTransactionVerifyFailureKey = ClassName + ".TransactionVerifyFailure";

        /// <summary>
        /// JSON Write and Read of this class both use these constants, so changing one means data
        /// written earlier no longer reads back under that key.
        /// </summary>
        private const string JsonKeyVersionMqtt = "VMQ";
        private const string JsonKeyMqttData = "MQ";
        private const string JsonKeyStepName = "SN";
        private const string JsonKeyTransactionCommandFaliure = "TCF";
        private const string JsonKeyTransactionVerifyFailures = "TVF";
        private const string JsonKeyNextStep = "NS";

        /// <summary>
        /// Verify failure messages for this step only; null when there are none, and held to 3
        /// entries when filled through AddTransactionVerifyFailure.
        /// </summary>
        private List<string> _listTransactionVerifyFailures;
        private string _stepName;
        private string _transactionCommandFailure;

        // Linked list:
        private SyntheticNodeMqttTestResultsData _nextStep;

        /// <summary>
        /// When non-empty, TransactionCommandFailureAny returns this value without searching the
        /// chain; it is not copied, serialized, compared or reset by Clear.
        /// </summary>
        private string _transactionCommandFailureOverride;

        #region Properties

        /// <summary>
        /// Counts this step plus every following step, recursively; for a chain A-&gt;B-&gt;C it
        /// gives 3 on A and 1 on C. Earlier steps are not counted, so whole-chain checks call
        /// FirstStep.CountTransactionSteps.
        /// </summary>
        public byte CountTransactionSteps {
            get {
                byte transactionSteps = 1;
                if (_nextStep != null)
                    transactionSteps += _nextStep.CountTransactionSteps;

                return transactionSteps;
            }
        }

        /// <summary>
        /// Follows back links recursively until a step with no previous step, which is the head of
        /// the chain.
        /// </summary>
        public SyntheticNodeMqttTestResultsData FirstStep {
            get {
                if (_prevStep != null)
                    return _prevStep.FirstStep;

                return this;
            }
        }

        /// <summary>
        /// Walks forward links iteratively to the tail; a single unlinked step returns itself.
        /// </summary>
        public SyntheticNodeMqttTestResultsData LastStep {
            get {
                SyntheticNodeMqttTestResultsData lastStep = this;
                while (lastStep._nextStep != null)
                    lastStep = lastStep._nextStep;

                return lastStep;
            }
        }

        /// <summary>
        /// The setter keeps both directions consistent: it clears the old next step's back link,
        /// stores the new step, then points the new step's back link at this. Assigning the object
        /// to itself is ignored.
        /// </summary>
        [DataMember]
        public SyntheticNodeMqttTestResultsData NextStep {
            get {
                return _nextStep;
            }

            set {
                if (value != this) {
                    if (_nextStep != null)
                        _nextStep._prevStep = null;

                    _nextStep = value;

                    if (_nextStep != null)
                        _nextStep._prevStep = this;
                }
            }
        }

        /// <summary>
        /// Null assignments are ignored and the current instance is kept, so the many properties
        /// that read _mqttData keep a target.
        /// </summary>
        [DataMember]
        public MqttData Mqtt {
            get {
                return _mqttData;
            }

            set {
                if (value != null)
                    _mqttData = value;
            }
        }

        /// <summary>
        /// The incoming value goes through PrepareStepName first, then ConfigParameter.SetMember
        /// with 64 and a key naming this property.
        /// </summary>
        public string StepName {
            get {
                return _stepName;
            }

            set {
                ConfigParameter.SetMember(ref _stepName, PrepareStepName(value), 64, ClassName + ".StepName");
            }
        }

        /// <summary>
        /// Left out of the data contract; the contract carries the chain-wide
        /// TransactionCommandFailureAny in its place.
        /// </summary>
        [IgnoreDataMember]
        public string TransactionCommandFailure {
            get {
                return _transactionCommandFailure;
            }

            set {
                ConfigParameter.SetMember(ref _transactionCommandFailure, value, 1024, RandomizeTransactionCommandFailureKey);
            }
        }

        /// <summary>
        /// Returns the override when set; otherwise this step's failure; otherwise the first
        /// non-empty result found further down the chain. Example: A (empty) -&gt; B ("refused")
        /// -&gt; C ("lost") gives "refused" on A and "lost" on C.
        /// </summary>
        [DataMember, SuppressMessage("Microsoft.Usage", "CA1801", Justification = "This is what the compiler requires for old .NET data contract serialization backwards compatibility.")]
        public string TransactionCommandFailureAny {
            get {
                string transactionCommandFailure = null;
                if (string.IsNullOrEmpty(_transactionCommandFailureOverride)) {
                    transactionCommandFailure = _transactionCommandFailure;
                    if (string.IsNullOrEmpty(transactionCommandFailure) && _nextStep != null)
                        transactionCommandFailure = _nextStep.TransactionCommandFailureAny;
                } else {
                    transactionCommandFailure = _transactionCommandFailureOverride;
                }

                return transactionCommandFailure;
            }

            // Assigned values are dropped, so data-contract deserialization never restores a
            // failure through this member.
            set {
            }
        }

        /// <summary>
        /// Zero-based position found by counting back links: the first step is 0 and the third step
        /// is 2.
        /// </summary>
        public byte TransactionStepIndex {
            get {
                byte stepIndex = 0;

                SyntheticNodeMqttTestResultsData prevStep = _prevStep;
                while (prevStep != null) {
                    stepIndex++;
                    prevStep = prevStep._prevStep;
                }

                return stepIndex;
            }
        }

        /// <summary>
        /// The private setter passes the value through ValidateVersionForReading against
        /// CurrentVersionValueMqtt; only Randomize assigns it.
        /// </summary>
        public byte VersionMqtt {
            get {
                return _versionMqtt;
            }

            private set {
                _versionMqtt = ValidateVersionForReading(value, CurrentVersionValueMqtt);
            }
        }

        /// <summary>
        /// Reads and writes the raw field without validation, so tests can set any version byte.
        /// </summary>
        public byte VersionMqttForUnitTest {
            get {
                return _versionMqtt;
            }

            set {
                _versionMqtt = value;
            }
        }

        /// <summary>
        /// The per-step members below read straight from _mqttData: ByteLengthPage maps to the
        /// subscribe size and ByteLengthSend to the publish size.
        /// </summary>
        public override IPAddress Address {
            get {
                return _mqttData.Address;
            }
        }

        public override long? ByteLengthPage {
            get {
                return _mqttData.SubscribeSize;
            }
        }

        /// <summary>
        /// Adds the rest of the chain only when it has a value, and then a null own size counts as
        /// 0. Sizes null, 200, null give 200 on the first step; all null give null.
        /// </summary>
        public override long? ByteLengthPageTransaction {
            get {
                long? byteLength = ByteLengthPage;
                if (_nextStep != null) {
                    long? nextStepByteLength = _nextStep.ByteLengthPageTransaction;
                    if (nextStepByteLength.HasValue)
                        byteLength = byteLength.GetValueOrDefault() + nextStepByteLength.Value;
                }

                return byteLength;
            }
        }

        public override int? ByteLengthSend {
            get {
                return _mqttData.PublishSize;
            }
        }

        /// <summary>
        /// Same rule as the subscribe total: publish sizes null, 30, 40 give 70, and an all-null
        /// chain gives null.
        /// </summary>
        public override int? ByteLengthSendTransaction {
            get {
                int? byteLength = ByteLengthSend;
                if (_nextStep != null) {
                    int? nextStepByteLength = _nextStep.ByteLengthSendTransaction;
                    if (nextStepByteLength.HasValue)
                        byteLength = byteLength.GetValueOrDefault() + nextStepByteLength.Value;
                }

                return byteLength;
            }
        }

        /// <summary>
        /// A null subscribe size becomes 0 here.
        /// </summary>
        public override long ByteLengthTotalPageWithoutLoadCheck {
            get {
                return ByteLengthPage.GetValueOrDefault();
            }
        }

        public override object ContentData {
            get {
                return _mqttData.ServerData;
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1702")]
        public byte CountTransactionVerifyFailures {
            get {
                // Count of this step's messages only, 0 when the list is null.
                return (byte)(_listTransactionVerifyFailures != null ? _listTransactionVerifyFailures.Count : 0);
            }
        }

        /// <summary>
        /// Sums per-step counts from here to the tail in byte arithmetic;
        /// AddTransactionVerifyFailure calls it on FirstStep to enforce its transaction-wide limit.
        /// </summary>
        public byte CountTransactionVerifyFailuresTransaction {
            get {
                byte countFailures = CountTransactionVerifyFailures;
                if (_nextStep != null)
                    countFailures += _nextStep.CountTransactionVerifyFailuresTransaction;

                return countFailures;
            }
        }

        public override int DictionaryCapacity {
            get {
                return 47;
            }
        }

        public override int ErrorCode {
            get {
                return _mqttData.ErrorCode;
            }
        }

        /// <summary>
        /// First non-zero error code from this step onward; codes 0, 0, E, F give E. The
        /// Has...Transaction flags below classify only this single code, so the first failing step
        /// decides all of them.
        /// </summary>
        public override int ErrorCodeTransaction {
            get {
                int errorCode = ErrorCode;
                if (errorCode == 0 && _nextStep != null)
                    errorCode = _nextStep.ErrorCodeTransaction;

                return errorCode;
            }
        }

        public bool HasAuthenticationFailure {
            get {
                return _mqttData.HasAuthenticationFailure;
            }
        }

        public override bool HasConnectionFailure {
            get {
                return _mqttData.HasConnectionFailure;
            }
        }

        public override bool HasConnectionFailureTransaction {
            get {
                return MqttData.IsErrorConnection(ErrorCodeTransaction);
            }
        }

        public override bool HasDnsFailure {
            get {
                return _mqttData.HasDnsFailure;
            }
        }

        public override bool HasDnsFailureTransaction {
            get {
                return MqttData.IsErrorDns(ErrorCodeTransaction);
            }
        }

        public override bool HasError {
            get {
                return _mqttData.HasError;
            }
        }

        /// <summary>
        /// True when any step from here to the tail has a non-zero error code.
        /// </summary>
        public override bool HasErrorTransaction {
            get {
                return ErrorCodeTransaction != 0;
            }
        }

        public override bool HasPageContentFailure {
            get {
                return _mqttData.HasPageContentFailure;
            }
        }

        public override bool HasPageContentFailureTransaction {
            get {
                return MqttData.IsErrorPageContent(ErrorCodeTransaction);
            }
        }

        public override bool HasTimeoutFailure {
            get {
                return _mqttData.HasTimeoutFailure;
            }
        }

        public override bool HasTimeoutFailureTransaction {
            get {
                return MqttData.IsErrorTimeout(ErrorCodeTransaction);
            }
        }

        public override bool HasTransactionFailure {
            get {
                return _mqttData.HasTransactionFailure;
            }
        }

        public override bool HasTransactionFailureTransaction {
            get {
                return MqttData.IsErrorTransaction(ErrorCodeTransaction);
            }
        }

        public override string Host {
            get {
                return _mqttData.Host;
            }
        }

        public override string Name {
            get {
                return _mqttData.Name;
            }
        }

        public ITestResultsStepData NextStepData {
            get {
                return _nextStep;
            }
        }

        /// <summary>
        /// Passed through as nullable, unlike the connect, DNS, send, load and SSL timings, which
        /// turn null into 0.
        /// </summary>
        public override int? ResponseTimeMSecAuthentication {
            get {
                return _mqttData.AuthenticationTimeMSecNormalized;
            }
        }

        public override int ResponseTimeMSecConnect {
            get {
                return _mqttData.ConnectTimeMSecNormalized.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Each timing total adds the next step's total recursively, with a missing timing counting
        /// as 0: connect times 10, null, 5 give 15 on the first step.
        /// </summary>
        public override int ResponseTimeMSecConnectTransaction {
            get {
                int responseTime = ResponseTimeMSecConnect;
                if (_nextStep != null)
                    responseTime += _nextStep.ResponseTimeMSecConnectTransaction;

                return responseTime;
            }
        }

        public override int ResponseTimeMSecDns {
            get {
                return _mqttData.DnsTimeMSecNormalized.GetValueOrDefault();
            }
        }

        public override int ResponseTimeMSecDnsTransaction {
            get {
                int responseTime = ResponseTimeMSecDns;
                if (_nextStep != null)
                    responseTime += _nextStep.ResponseTimeMSecDnsTransaction;

                return responseTime;
            }
        }

        public int? ResponseTimeMSecResponse {
            get {
                return _mqttData.ResponseTimeMSecNormalized;
            }
        }

        public override int ResponseTimeMSecSend {
            get {
                return _mqttData.SendTimeMSecNormalized.GetValueOrDefault();
            }
        }

        public override int ResponseTimeMSecSendTransaction {
            get {
                int responseTime = ResponseTimeMSecSend;
                if (_nextStep != null)
                    responseTime += _nextStep.ResponseTimeMSecSendTransaction;

                return responseTime;
            }
        }

        /// <summary>
        /// The load timing maps to the MQTT receive time.
        /// </summary>
        public override int ResponseTimeMSecLoad {
            get {
                return _mqttData.ReceiveTimeMSecNormalized.GetValueOrDefault();
            }
        }

        public override int ResponseTimeMSecLoadTransaction {
            get {
                int responseTime = ResponseTimeMSecLoad;
                if (_nextStep != null)
                    responseTime += _nextStep.ResponseTimeMSecLoadTransaction;

                return responseTime;
            }
        }

        public override int ResponseTimeMSecSsl {
            get {
                return _mqttData.SslTimeMSecNormalized.GetValueOrDefault();
            }
        }

        public override int ResponseTimeMSecSslTransaction {
            get {
                int responseTime = ResponseTimeMSecSsl;
                if (_nextStep != null)
                    responseTime += _nextStep.ResponseTimeMSecSslTransaction;

                return responseTime;
            }
        }

        /// <summary>
        /// Adds the base TotalTimeMSec of this step to the totals of all following steps.
        /// </summary>
        public override int TotalTimeMSecTransaction {
            get {
                int totalTime = TotalTimeMSec;
                if (_nextStep != null)
                    totalTime += _nextStep.TotalTimeMSecTransaction;

                return totalTime;
            }
        }

        public override int TotalTimeMSecTransactionLogable {
            get {
                return TotalTimeMSecTransaction;
            }
        }

        /// <summary>
        /// Read-only back link; only the NextStep setter of the preceding step assigns it.
        /// </summary>
        public SyntheticNodeMqttTestResultsData PreviousStep {
            get {
                return _prevStep;
            }
        }

        /// <summary>
        /// Left out of the data contract and stored without any check or length limit.
        /// </summary>
        [IgnoreDataMember]
        public string TransactionCommandFailureOverride {
            get {
                return _transactionCommandFailureOverride;
            }

            set {
                _transactionCommandFailureOverride = value;
            }
        }

        #endregion Properties

        /// <summary>
        /// Static parameters that Randomize passes to RandomizeUtility together with the caller's
        /// dictionary; Randomize caps the verify failure count at 3 whatever the draw returns.
        /// </summary>
        static readonly RandomizeParameter RandomizeVersionMqtt = new RandomizeParameter(RandomizeVersionMqttKey, CurrentVersionValueMqtt);
        protected static readonly RandomizeParameter RandomizeCountTransactionVerifyFailures = new RandomizeParameter(RandomizeCountTransactionVerifyFailuresKey, 0, 0, 0, 0, 0, 0, 0, 1, 2, 3);
        static readonly RandomizeParameter RandomizeHasNextStep = new RandomizeParameter(RandomizeHasNextStepKey, 0, 0, 0, 0, 1);
        static readonly RandomizeParameter RandomizeHasStepName = new BooleanRandomizeParameter(RandomizeHasStepNameKey);
        static readonly RandomizeParameter RandomizeHasTransactionCommandFailure = new BooleanRandomizeParameter(RandomizeHasTransactionCommandFailureKey);
        static readonly RandomizeParameter RandomizeStepNameIndex = new RandomizeParameter(RandomizeStepNameIndexKey, 1, 20);
        protected static readonly RandomizeParameter RandomizeTransactionCommandFailure = new EnglishStringRandomizeParameter(RandomizeTransactionCommandFailureKey, RandomizeStringCase.AllCaseSensitive, 16, 64);
        protected static readonly RandomizeParameter RandomizeTransactionVerifyFailure = new EnglishStringRandomizeParameter(RandomizeTransactionVerifyFailureKey, RandomizeStringCase.AllCaseSensitive, 16, 64);

        /// <summary>
        /// New instances start at the current MQTT version with an empty MqttData, so delegating
        /// properties have data before any Read.
        /// </summary>
        byte _versionMqtt = CurrentVersionValueMqtt;
        MqttData _mqttData = new MqttData();
        SyntheticNodeMqttTestResultsData _prevStep;        // Linked list
        /// <summary>
        /// Depth of nested JSON Read calls in progress; thread-static so concurrent
        /// deserializations on different threads each keep their own count.
        /// </summary>
        [ThreadStatic]
        static int _readDepth;

        #region Constructors

        public SyntheticNodeMqttTestResultsData() {
        }

        /// <summary>
        /// Passes the flag on to the base constructor and leaves the MQTT fields at their defaults.
        /// </summary>
        public SyntheticNodeMqttTestResultsData(bool applySyntheticNodeMachineName)
            : base(applySyntheticNodeMachineName) {
        }

        /// <summary>
        /// Deep copy: MqttData, the failure list and the whole following chain are copied
        /// recursively, and NextStep links the copied chain back to this copy. Previous steps are
        /// not copied, so cloning a middle step yields a chain that starts at that step; the
        /// override is not copied.
        /// </summary>
        public SyntheticNodeMqttTestResultsData(SyntheticNodeMqttTestResultsData copyFrom)
            : base(copyFrom) {
            _versionMqtt = copyFrom._versionMqtt;
            _mqttData = new MqttData(copyFrom._mqttData);
            TransactionCommandFailure = copyFrom.TransactionCommandFailure;
            _listTransactionVerifyFailures = copyFrom._listTransactionVerifyFailures == null ? null : new List<string>(copyFrom._listTransactionVerifyFailures);
            _stepName = copyFrom._stepName;
            NextStep = copyFrom._nextStep == null ? null : new SyntheticNodeMqttTestResultsData(copyFrom._nextStep);
        }

        /// <summary>
        /// Copies the shared fields from another result type and attaches the given MqttData; a
        /// null argument keeps the fresh default because the Mqtt setter ignores null.
        /// </summary>
        public SyntheticNodeMqttTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, MqttData mqttData)
            : base(copyFrom, true, false) {
            Mqtt = mqttData;
        }

        #endregion Constructors

        #region Methods

        // Public Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            // Sets up the base parameters for base version 2 whatever version is requested, then
            // lets RandomizeUtility adjust the set for the requested MQTT version.
            IDictionary<string, RandomizeParameter> newParameters = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(2, parameters);
            return RandomizeUtility.GetVersionParameters(version, newParameters, CurrentVersionValueMqtt, RandomizeVersionMqttKey);
        }

        public override object Clone() {
            return new SyntheticNodeMqttTestResultsData(this);
        }

        /// <summary>
        /// The version byte is written ahead of the BSON body, and Read expects the same order; the
        /// format argument is 4 when Version is above 1 and 3 otherwise.
        /// </summary>
        public override void Write(BinaryWriter writer) {
            byte versionLocal = Version;
            writer.Write(versionLocal);
            this.WriteBson(writer, true, versionLocal > 1 ? (byte)4 : (byte)3);
        }

        /// <summary>
        /// The version goes through the Version setter before the BSON body is read.
        /// </summary>
        public override void Read(BinaryReader reader) {
            Version = reader.ReadByte();
            this.ReadBson(reader, true);
        }

        /// <summary>
        /// Base entries are written first; the MQTT version is given 1 as its default, the same
        /// default Read falls back to. The verify list is written only when non-empty, and the next
        /// step is nested recursively, so the whole following chain becomes nested JSON objects.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer) {
            base.Write(writer);
            JsonSerializationBuilder serializationBuilder = new JsonSerializationBuilder(writer);
            serializationBuilder.AddEntry(JsonKeyVersionMqtt, _versionMqtt, (byte)1)
                          .AddEntry(JsonKeyMqttData, _mqttData)
                          .AddEntry(JsonKeyStepName, _stepName)
                          .AddEntry(JsonKeyTransactionCommandFaliure, _transactionCommandFailure);
            byte countTransactionVerifyFailures = CountTransactionVerifyFailures;
            if (0 < countTransactionVerifyFailures)
                serializationBuilder.AddEntry(JsonKeyTransactionVerifyFailures, _listTransactionVerifyFailures);
            if (_nextStep != null)
                serializationBuilder.AddEntry(JsonKeyNextStep, _nextStep);
        }

        public override void Read(IDictionary<string, JsonObject> reader) {
            base.Read(reader);
            JsonDeserializer deserializer = new JsonDeserializer(reader);
            _versionMqtt = deserializer.GetByte(JsonKeyVersionMqtt, 1);
            // A missing MQTT entry clears the existing data rather than keeping values from an
            // earlier use of a reused object.
            MqttData mqttData = deserializer.Get<MqttData>(JsonKeyMqttData, null);
            if (mqttData != null)
                _mqttData = mqttData;
            else
                _mqttData.Clear();

            // Goes through the property setters so read values get the same preparation and
            // SetMember handling as direct assignments.
            StepName = deserializer.GetString(JsonKeyStepName, null);
            TransactionCommandFailure = deserializer.GetString(JsonKeyTransactionCommandFaliure, null);
            // The list is reset first, so a reused object drops old entries. An empty or missing
            // array leaves it null, non-string elements are skipped, and no 3-entry limit applies
            // on this path.
            _listTransactionVerifyFailures = null;
            JsonObject jsonObject = deserializer.GetJsonObject(JsonKeyTransactionVerifyFailures, null);
            if (jsonObject != null && jsonObject.IsArray) {
                IList<JsonObject> jsonArray = jsonObject.ArrayObject;
                int arrayCount = jsonArray.Count;
                if (0 < arrayCount) {
                    _listTransactionVerifyFailures = new List<string>(arrayCount);
                    for (int arrayIndex = 0; arrayIndex < arrayCount; arrayIndex++) {
                        jsonObject = jsonArray[arrayIndex];
                        if (jsonObject.IsString)
                            _listTransactionVerifyFailures.Add(jsonObject.StringObject);
                    }
                }
            }
            // The 64-step cap is checked on the whole chain from the first step, before the next
            // step is deserialized. Each nested step runs this same check as it is read, and as
            // it has no back link yet the nesting depth is added, so a deeply nested document
            // stops at 64 links instead of recursing without limit.
            if (reader.TryGetValue(JsonKeyNextStep, out jsonObject)) {
                // The step being read has no back link yet, so the count is 1 and the test becomes
                // 1 + depth >= 64: a 64-step chain reads, and a step that still has a next entry
                // at depth 63 throws.
                if (FirstStep.CountTransactionSteps + _readDepth >= 64)
                    throw new StackOverflowException("Too many transaction steps");

                // The depth is raised only around the nested read and restored in finally, so an
                // exception thrown deeper leaves the per-thread counter correct for later reads.
                _readDepth++;
                try {
                    NextStep = deserializer.DeserializeObject<SyntheticNodeMqttTestResultsData>(jsonObject);
                } finally {
                    _readDepth--;
                }
            }
        }

        /// <summary>
        /// Resets data, name, failures and the forward link; _nextStep is nulled directly rather
        /// than through NextStep, and _prevStep, the MQTT version and the override are left
        /// unchanged.
        /// </summary>
        public override void Clear() {
            base.Clear();
            _mqttData.Clear();
            _stepName = null;
            _nextStep = null;
            _listTransactionVerifyFailures = null;
            _transactionCommandFailure = null;
        }

        /// <summary>
        /// Returns false for null or any other result type before the typed comparison runs.
        /// </summary>
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other) {
            SyntheticNodeMqttTestResultsData otherTestResultData = other as SyntheticNodeMqttTestResultsData;
            if (otherTestResultData == null)
                return false;

            return Equals(otherTestResultData);
        }

        /// <summary>
        /// Compares base fields, version, MQTT data, name, command failure, the whole following
        /// chain (recursively through ObjectUtility.Equals) and then the failure lists. The count
        /// check runs first, so a null list and an empty list compare equal and SequenceEqual only
        /// runs when both hold entries. Previous steps and the override are not compared.
        /// </summary>
        public bool Equals(SyntheticNodeMqttTestResultsData other) {
            byte countTransactionVerifyFailures = CountTransactionVerifyFailures;
            bool equal = base.Equals(other)
            && _versionMqtt.Equals(other._versionMqtt)
            && _mqttData.Equals(other._mqttData)
            && ObjectUtility.Equals(_stepName, other._stepName)
            && ObjectUtility.Equals(_transactionCommandFailure, other._transactionCommandFailure)
            && ObjectUtility.Equals(_nextStep, other._nextStep)
            && countTransactionVerifyFailures.Equals(other.CountTransactionVerifyFailures)
            && (0 == countTransactionVerifyFailures || _listTransactionVerifyFailures.SequenceEqual(other._listTransactionVerifyFailures));
            return equal;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            base.Randomize(parameters);
            // Order matters: the version is drawn first, then MqttData, whose HasError decides
            // below between adding a next step and adding a command failure.
            VersionMqtt = RandomizeUtility.RandomByte(parameters, RandomizeVersionMqtt);
            _mqttData.Randomize(parameters);

            // Names come out as "step-#N", with N drawn from the step-name index parameter.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasStepName))
                StepName = string.Format(CultureInfo.InvariantCulture, "step-#{0}", RandomizeUtility.RandomByte(parameters, RandomizeStepNameIndex));

            if (!_mqttData.HasError) {
                // A next step is added only to error-free steps and only while the whole chain,
                // counted from FirstStep, is under 64 steps. This step is then cleared of members
                // kept only on the final step, and the new step of members kept only on the
                // primary step.
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextStep) && FirstStep.CountTransactionSteps < 64) {
                    ClearNonFinalStepMembers();
                    NextStep = RandomizeUtility.RandomizeObject<SyntheticNodeMqttTestResultsData>(parameters);
                    _nextStep.ClearNonPrimaryStepMembers();
                }
            } else if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTransactionCommandFailure))
                TransactionCommandFailure = RandomizeUtility.RandomString(parameters, RandomizeTransactionCommandFailure);

            // The draw is capped at 3, the per-step list limit; AddTransactionVerifyFailure can
            // still refuse entries once the transaction-wide total reaches 5.
            byte countTransactionVerifyFailures = Math.Min((byte)3, RandomizeUtility.RandomByte(parameters, RandomizeCountTransactionVerifyFailures));
            if (0 < countTransactionVerifyFailures) {
                _listTransactionVerifyFailures = new List<string>(countTransactionVerifyFailures);
                for (byte index = 0; index < countTransactionVerifyFailures; index++)
                    AddTransactionVerifyFailure(RandomizeUtility.RandomString(parameters, RandomizeTransactionVerifyFailure));
            }

            // Global variables are randomized only for MQTT versions 2 and lower.
            if (_versionMqtt <= 2) {
                RandomizeGlobalVariables(parameters);
            }
        }

        /// <summary>
        /// Returns null if the result is considered a failure, if forceTransactionValue is null it takes the value from alertGroupItem else it uses the value given
        /// </summary>
        /// <param name="alertGroupItem">Must not be null, if forceTransactionValue given it has to have a non-null MetricTypeId</param>
        /// <param name="forceTransactionValue">if not null - forced value for transaction, if null - taken from alertGroupItem</param>
        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue) {
            // A failing step has no usable response time, so it returns null whatever the alert
            // asks for.
            if (HasError)
                return null;

            int? responseTimeByAlert = null;
            // A non-null forceTransactionValue overrides the alert item's own setting.
            bool useTransactionValue = forceTransactionValue ?? alertGroupItem.UseTransactionValue;
            // Without a metric the alert subtype selects the timing; subtypes not listed leave the
            // value null, so the base class handles them below.
            if (alertGroupItem.MetricTypeId == null) { // Direct check on the subtype
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId) {
                case AvailableAlertSubtype.MqttConnect:
                    responseTimeByAlert = _mqttData.ConnectTimeMSecNormalized;
                    break;
                case AvailableAlertSubtype.MqttDns:
                    responseTimeByAlert = _mqttData.DnsTimeMSecNormalized;
                    break;
                case AvailableAlertSubtype.MqttPublish:
                    responseTimeByAlert = _mqttData.PublishTimeMSecNormalized;
                    break;
                case AvailableAlertSubtype.MqttResponse:
                    responseTimeByAlert = _mqttData.ResponseTimeMSecNormalized;
                    break;
                case AvailableAlertSubtype.MqttSubscribe:
                    responseTimeByAlert = _mqttData.SubscribeTimeMSecNormalized;
                    break;
                } // End switch
            } else { // Use the metric to determine which value should be checked
                switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId) {
                case AvailablePartitionTestReportMetricType.MqttConnectTimeMSec:
                    responseTimeByAlert = _mqttData.ConnectTimeMSecNormalized;
                    break;
                case AvailablePartitionTestReportMetricType.MqttDnsTimeMSec:
                    responseTimeByAlert = _mqttData.DnsTimeMSecNormalized;
                    break;
                case AvailablePartitionTestReportMetricType.MqttPublishTimeMSec:
                    responseTimeByAlert = _mqttData.PublishTimeMSecNormalized;
                    break;
                case AvailablePartitionTestReportMetricType.MqttResponseTimeMSec:
                    responseTimeByAlert = _mqttData.ResponseTimeMSecNormalized;
                    break;
                case AvailablePartitionTestReportMetricType.MqttSubscribeTimeMSec:
                    responseTimeByAlert = _mqttData.SubscribeTimeMSecNormalized;
                    break;
                } // End switch
            }
            // Falls back to the base implementation whenever neither switch produced a value.
            if (responseTimeByAlert == null)
                responseTimeByAlert = base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
            // In transaction mode the next step's value, itself summed over the rest of the chain,
            // is added on; a null from any later step makes the whole result null. Example: 100
            // then 50 gives 150, but 100 followed by a failing step gives null.
            if (useTransactionValue && _nextStep != null) {
                int? nextStepResponseTime = _nextStep.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
                if (nextStepResponseTime != null) {
                    if (responseTimeByAlert != null)
                        responseTimeByAlert = responseTimeByAlert + nextStepResponseTime;
                    else
                        responseTimeByAlert = nextStepResponseTime;
                } else
                    responseTimeByAlert = null;
            }
            return responseTimeByAlert;
        }

        /// <summary>
        /// Supplies the MQTT-specific raw data type for this result.
        /// </summary>
        public override BaseSyntheticNodeRawData CreateRawData() {
            return new SyntheticNodeMqttRawData();
        }

        /// <summary>
        /// Checks run in order (DNS, connection, timeout, page content), so a code matching several
        /// predicates takes the first match; any other non-zero code counts as a transaction error
        /// and 0 gives Ok.
        /// </summary>
        public override AvailableSyntheticErrorType GetErrorType(int errorCode) {
            AvailableSyntheticErrorType errorInt = AvailableSyntheticErrorType.Ok;
            if (errorCode != 0) {
                if (MqttData.IsErrorDns(errorCode))
                    errorInt = AvailableSyntheticErrorType.Dns;
                else if (MqttData.IsErrorConnection(errorCode))
                    errorInt = AvailableSyntheticErrorType.Connection;
                else if (MqttData.IsErrorTimeout(errorCode))
                    errorInt = AvailableSyntheticErrorType.Timeout;
                else if (MqttData.IsErrorPageContent(errorCode))
                    errorInt = AvailableSyntheticErrorType.PageContent;
                else
                    errorInt = AvailableSyntheticErrorType.Transaction;
            }
            return errorInt;
        }

        /// <summary>
        /// Validates the base, the MQTT version, the wrapped data and then each following step
        /// recursively.
        /// </summary>
        public override void ValidateVersion() {
            base.ValidateVersion();
            BinaryFileUtility.ValidateVersion(this, "VersionMqtt", VersionMqtt, CurrentVersionValueMqtt);
            _mqttData?.ValidateVersion();
            _nextStep?.ValidateVersion();
        }

        // Protected Methods

        protected override void GetMonitorContent(HtmlWriter writer) {
            const MonitorFormat monitorFormat = MonitorFormat.HtmlWithTextValue;
            base.GetMonitorContent(writer);
            // The wrapped MQTT data is shown as nested monitor content in the HtmlWithTextValue
            // format.
            writer.TableKeyValueRecord("Mqtt", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _mqttData));
            if (_stepName != null)
                writer.TableKeyValueRecord("Step-Name", _stepName);
            if (_nextStep != null)
                writer.TableKeyValueRecord("Next-Step", _nextStep.GetMonitorContent(monitorFormat));
            // Shows this step's own failure when set; otherwise shows the chain-wide value under a
            // separate label, so a viewer can tell where the failure came from.
            if (!string.IsNullOrEmpty(_transactionCommandFailure))
                writer.TableKeyValueRecord("Transaction-Command-Failure", _transactionCommandFailure);
            else if (!string.IsNullOrEmpty(TransactionCommandFailureAny))
                writer.TableKeyValueRecord("Transaction-Command-Failure-Any", TransactionCommandFailureAny);
            byte countTransactionVerifyFailures = CountTransactionVerifyFailures;
            if (0 < countTransactionVerifyFailures) {
                // All verify failures go in one table cell, separated by line breaks.
                writer.Tr().Td("Transaction-Verify-Failures").Td();
                for (byte index = 0; index < countTransactionVerifyFailures; index++) {
                    if (0 < index)
                        writer.Br();
                    writer.Append(_listTransactionVerifyFailures[index]);
                }
                writer.TdEnd().TrEnd();
            }
        }

        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName) {
            // Uses only this step's MQTT error unless the alert item marks it ignorable; the error
            // code is cast to ushort, and the step index and name refs are left untouched.
            bool hasErrorAlert = _mqttData.HasError && !IsErrorIgnorable(alertGroupItem);
            if (hasErrorAlert)
                errorCode = (ushort)_mqttData.ErrorCode;
            return hasErrorAlert;
        }

        /// <summary>
        /// Only the two MQTT content-match subtypes are evaluated; others return false. When the
        /// item treats matches as page failures, the match is recorded as an error code on
        /// _mqttData and not reported as a content alert.
        /// </summary>
        protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue) {
            bool hasErrorAlert = false;
            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId) {
            case AvailableAlertSubtype.MqttContentMatchIn:
            case AvailableAlertSubtype.MqttContentMatchOut:
                hasErrorAlert = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
                if (hasErrorAlert && alertGroupItem.DoTreatAsPageFailure) {
                    hasErrorAlert = false;
                    _mqttData.ErrorCode = MqttData.ErrorCodePageContentTreatError;
                }
                break;
            } // End switch
            return hasErrorAlert;
        }

        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex) {
            bool foundServer = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
            // When a found server is to count as a page failure, only MqttServerUnavailable
            // becomes an error code on _mqttData with the result false; any other subtype keeps
            // true.
            if (foundServer && alertGroupItem.DoTreatAsPageFailure) {
                foundServer = false;
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId) {
                case AvailableAlertSubtype.MqttServerUnavailable:
                    _mqttData.ErrorCode = MqttData.ErrorCodePageContentTreatServerUnavailable;
                    break;
                default:
                    foundServer = true;
                    break;
                }
            }
            return foundServer;
        }

        // Public Methods

        public bool AddTransactionVerifyFailure(string failure, bool isFromJsonRead = false) {
            // Empty or null text is refused, and longer text is cut to its first 255 characters.
            if (string.IsNullOrEmpty(failure))
                return false;
            if (failure.Length > 255)
                failure = failure.Substring(0, 255);
            // The list is created before the limit check, so a refused add can still leave an
            // empty list behind.
            if (_listTransactionVerifyFailures == null)
                _listTransactionVerifyFailures = new List<string>();
            // Allows at most 3 entries per step and, unless isFromJsonRead is set, at most 5
            // across the transaction counted from FirstStep. Example: earlier steps holding 5
            // failures make this call return false even when this step's list is empty.
            bool success = _listTransactionVerifyFailures.Count < 3 && (isFromJsonRead || FirstStep.CountTransactionVerifyFailuresTransaction < 5);
            if (success)
                _listTransactionVerifyFailures.Add(failure);
            return success;
        }

        #endregion Methods
    }
}
