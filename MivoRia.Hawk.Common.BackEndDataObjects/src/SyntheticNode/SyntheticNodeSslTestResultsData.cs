/*
 * Holds the outcome of one SSL test step and links steps into a transaction chain, where each step
 * owns the next through NextStep and keeps a back link to its predecessor. Per-step metrics and
 * errors are read from the held SslData. The properties ending in Transaction fold the same value
 * over this step and all later ones by recursing through the next step. Serialization writes a
 * version byte followed by BSON built from the dictionary Write, nesting each next step inside its
 * predecessor, and Read rebuilds the chain under a thread-local depth guard. Randomize builds test
 * data, and the alert hooks map SSL errors and timings onto alert checks.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
    #region Using Directives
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
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.Serialization;
    using Utility = System.Object;
    #endregion

    /// <summary>
    /// One step of an SSL transaction. Every member with a Transaction suffix looks only forward
    /// from the step it is called on, so call it on FirstStep to cover the whole transaction.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Utility.")]
    public class SyntheticNodeSslTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData, ITestResultsStepData, IEquatable<SyntheticNodeSslTestResultsData> {
        #region Constants
        /// <summary>
        /// Version of the SSL-specific fields, kept apart from the base Version; it is written
        /// under its own JSON key and checked in ValidateVersion.
        /// </summary>
        public const byte CurrentVersionValueSsl = 1;
        public const string ClassName = "SyntheticNodeSslTestResultsData";
        /// <summary>
        /// Each key names the RandomizeParameter built with it below.
        /// </summary>
        public const string RandomizeVersionSslKey = ClassName + ".Version";
        public const string RandomizeCountTransactionVerifyFailuresKey = ClassName + ".CountTransactionVerifyFailures";
        public const string RandomizeHasNextStepKey = ClassName + ".HasNextStep";
        public const string RandomizeHasStepNameKey = ClassName + ".HasStepName";
        public const string RandomizeHasTransactionCommandFailureKey = ClassName + ".HasTransactionCommandFailure";
        public const string RandomizeStepNameIndexKey = ClassName + ".StepNameIndex";
        public const string RandomizeTransactionCommandFailureKey = ClassName + ".TransactionCommandFailure";
        public const string RandomizeTransactionVerifyFailureKey = ClassName + ".TransactionVerifyFailure";
        private static readonly RandomizeParameter RandomizeVersionSsl = new RandomizeParameter(RandomizeVersionSslKey, CurrentVersionValueSsl);
        protected static readonly RandomizeParameter RandomizeCountTransactionVerifyFailures = new RandomizeParameter(RandomizeCountTransactionVerifyFailuresKey, 0, 0, 0, 0, 0, 0, 0, 1, 2, 3);
        private static readonly RandomizeParameter RandomizeHasNextStep = new RandomizeParameter(RandomizeHasNextStepKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeHasStepName = new BooleanRandomizeParameter(RandomizeHasStepNameKey);
        private static readonly RandomizeParameter RandomizeHasTransactionCommandFailure = new BooleanRandomizeParameter(RandomizeHasTransactionCommandFailureKey);
        private static readonly RandomizeParameter RandomizeStepNameIndex = new RandomizeParameter(RandomizeStepNameIndexKey, 1, 20);
        protected static readonly RandomizeParameter RandomizeTransactionCommandFailure = new EnglishStringRandomizeParameter(RandomizeTransactionCommandFailureKey, RandomizeStringCase.Any, 16, 64);
        protected static readonly RandomizeParameter RandomizeTransactionVerifyFailure = new EnglishStringRandomizeParameter(RandomizeTransactionVerifyFailureKey, RandomizeStringCase.Any, 16, 64);
        /// <summary>
        /// Short keys of the JSON dictionary, shared by Write and Read; renaming one means data
        /// written under the old key is no longer found by Read.
        /// </summary>
        private const string JsonKeyVersionSsl = "VSS";
        private const string JsonKeySslData = "SS";
        private const string JsonKeyStepName = "SN";
        private const string JsonKeyTransactionCommandFaliure = "TCF";
        private const string JsonKeyTransactionVerifyFailures = "TVF";
        private const string JsonKeyNextStep = "NS";
        #endregion

        #region Fields
        /// <summary>
        /// Starts at the current version, so new and default-constructed objects carry the current
        /// SSL version.
        /// </summary>
        private byte _versionSsl = CurrentVersionValueSsl;
        /// <summary>
        /// Never null: it is initialized here, the Ssl setter ignores null, and Read clears it in
        /// place when the key is absent. Members therefore read from it without null checks.
        /// </summary>
        private SslData _sslData = new SslData();
        /// <summary>
        /// Null means no verify failures; CountTransactionVerifyFailures treats null as zero, and
        /// Write then omits the key.
        /// </summary>
        private List<string> _listTransactionVerifyFailures;
        private string _stepName;
        private string _transactionCommandFailure;
        /// <summary>
        /// Forward link owning the rest of the chain; Write, Equals, Clone, ValidateVersion and the
        /// Transaction properties all recurse through it.
        /// </summary>
        private SyntheticNodeSslTestResultsData _nextStep;
        /// <summary>
        /// Back link maintained only by the NextStep setter and used by FirstStep and
        /// TransactionStepIndex. Write does not store it; it is restored when Read assigns
        /// NextStep.
        /// </summary>
        private SyntheticNodeSslTestResultsData _prevStep;
        /// <summary>
        /// Number of nested Read calls currently descending through next steps on this thread.
        /// Being thread-static, reads running on other threads do not change it.
        /// </summary>
        [ThreadStatic]
        private static int _readDepth;
        #endregion

        #region Constructors
        public SyntheticNodeSslTestResultsData() {
        }

        public SyntheticNodeSslTestResultsData(bool applySyntheticNodeMachineName)
            : base(applySyntheticNodeMachineName) {
        }

        /// <summary>
        /// Deep copy of this step and every later step. The copy has no previous step, so copying a
        /// middle step yields a new chain whose first step is that copy.
        /// </summary>
        public SyntheticNodeSslTestResultsData(SyntheticNodeSslTestResultsData copyFrom)
            : base(copyFrom) {
            _versionSsl = copyFrom._versionSsl;
            _sslData = new SslData(copyFrom._sslData);
            _stepName = copyFrom._stepName;
            _listTransactionVerifyFailures = copyFrom._listTransactionVerifyFailures == null ? null : new List<string>(copyFrom._listTransactionVerifyFailures);
            TransactionCommandFailure = copyFrom.TransactionCommandFailure;
            // The next step is assigned through NextStep, so the copied next step's back link
            // to this copy is set here.
            NextStep = (copyFrom._nextStep == null) ? null : new SyntheticNodeSslTestResultsData(copyFrom._nextStep);
        }

        /// <summary>
        /// Builds an SSL step from base test result data plus the given SSL data. A null sslData is
        /// ignored by the Ssl setter, which leaves the empty SslData from the field initializer.
        /// </summary>
        public SyntheticNodeSslTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, SslData sslData)
            : base(copyFrom, true, false) {
            Ssl = sslData;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Counts this step and the steps after it by recursion, not the ones before: for a chain
        /// A, B, C it is 3 on A and 2 on B.
        /// </summary>
        public byte CountTransactionSteps {
            get {
                byte ret = 1;
                if (_nextStep != null) {
                    ret += _nextStep.CountTransactionSteps;
                }
                return ret;
            }
        }

        /// <summary>
        /// Days until the certificate expires, measured by SslData against ActualRuntime and then
        /// passed through the base truncation helper.
        /// </summary>
        public override int? ExpirationTimeInDays {
            get {
                return GetExpirationTimeInDaysTruncated(_sslData.GetExpirationTimeInDays(ActualRuntime));
            }
        }

        /// <summary>
        /// Walks the back links to the step with no predecessor; on an unlinked step it returns the
        /// step itself.
        /// </summary>
        public SyntheticNodeSslTestResultsData FirstStep {
            get {
                SyntheticNodeSslTestResultsData ret;
                for (ret = this; ret._prevStep != null; ret = ret._prevStep) { }
                return ret;
            }
        }

        /// <summary>
        /// Walks the forward links to the step with no next step.
        /// </summary>
        public SyntheticNodeSslTestResultsData LastStep {
            get {
                SyntheticNodeSslTestResultsData ret;
                for (ret = this; ret._nextStep != null; ret = ret._nextStep) { }
                return ret;
            }
        }

        /// <summary>
        /// The setter first detaches the old next step by clearing its back link, then points the
        /// new one back to this step. Null removes the tail. Assigning a step to itself is ignored;
        /// Utility is an alias for System.Object, so the check is a plain reference comparison.
        /// </summary>
        [DataMember]
        public SyntheticNodeSslTestResultsData NextStep {
            get { return _nextStep; }
            set {
                if (!Utility.ReferenceEquals(value, this)) {
                    if (_nextStep != null) {
                        _nextStep._prevStep = null;
                    }
                    _nextStep = value;
                    if (_nextStep != null) {
                        _nextStep._prevStep = this;
                    }
                }
            }
        }

        [DataMember]
        public SslData Ssl {
            get { return _sslData; }
            set { if (value != null) { _sslData = value; } }
        }

        public string StepName {
            get { return _stepName; }
            set { ConfigParameter.SetMember(ref _stepName, PrepareStepName(value), 64, ClassName + ".StepName"); }
        }

        [IgnoreDataMember]
        public string TransactionCommandFailure {
            get { return _transactionCommandFailure; }
            set { ConfigParameter.SetMember(ref _transactionCommandFailure, value, 1024, RandomizeTransactionCommandFailureKey); }
        }

        /// <summary>
        /// Failure text for the transaction from this step on. A non-empty override wins outright;
        /// otherwise this step's own failure is used, or, if that is empty, the first non-empty one
        /// found by recursing through later steps. With A empty and B holding "timeout", A returns
        /// "timeout". The setter ignores its value.
        /// </summary>
        [DataMember]
        public string TransactionCommandFailureAny {
            get {
                string ret = null;
                if (string.IsNullOrEmpty(TransactionCommandFailureOverride)) {
                    ret = _transactionCommandFailure;
                    if (string.IsNullOrEmpty(ret) && _nextStep != null) {
                        ret = _nextStep.TransactionCommandFailureAny;
                    }
                } else {
                    ret = TransactionCommandFailureOverride;
                }
                return ret;
            }
            set {
            }
        }

        /// <summary>
        /// Zero-based position of this step, counted by walking back links: the first step is 0 and
        /// the third is 2.
        /// </summary>
        public byte TransactionStepIndex {
            get {
                byte ret = 0;
                for (SyntheticNodeSslTestResultsData s = _prevStep; s != null; s = s._prevStep) {
                    ret++;
                }
                return ret;
            }
        }

        /// <summary>
        /// The private setter, used by Randomize, runs the value through
        /// BaseVersionedData.ValidateVersionForReading against the current version;
        /// VersionSslForUnitTest sets the field with no check.
        /// </summary>
        public byte VersionSsl { get { return _versionSsl; } private set { _versionSsl = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSsl); } }
        public byte VersionSslForUnitTest { get { return _versionSsl; } set { _versionSsl = value; } }
        #endregion

        #region Properties
        /// <summary>
        /// The per-step members below read straight from this step's SSL data only.
        /// </summary>
        public override IPAddress Address {
            get { return _sslData.Address; }
        }

        public override long? ByteLengthPage {
            get { return _sslData.PublicKeySize; }
        }

        /// <summary>
        /// Sums page byte lengths from this step to the end, and a step with no value adds nothing.
        /// The result is null only when every step from here on has none: this null with next 100
        /// gives 100, and this 50 with next null gives 50.
        /// </summary>
        public override long? ByteLengthPageTransaction {
            get {
                long? ret = ByteLengthPage;
                if (_nextStep != null) {
                    long? nextValue = _nextStep.ByteLengthPageTransaction;
                    if (nextValue.HasValue) {
                        ret = ret.GetValueOrDefault() + nextValue.Value;
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// A missing public key size counts as zero here.
        /// </summary>
        public override long ByteLengthTotalPageWithoutLoadCheck {
            get { return ByteLengthPage.GetValueOrDefault(); }
        }

        public override object ContentData {
            get { return _sslData.ServerData; }
        }

        /// <summary>
        /// Cast to byte; AddTransactionVerifyFailure adds only while the list holds fewer than
        /// three entries.
        /// </summary>
        public byte CountTransactionVerifyFailures {
            get { return (byte)(_listTransactionVerifyFailures == null ? 0 : _listTransactionVerifyFailures.Count); }
        }

        /// <summary>
        /// Adds the verify failure counts from this step to the end. AddTransactionVerifyFailure
        /// compares this total, taken from the first step, against its chain-wide limit of five.
        /// </summary>
        public byte CountTransactionVerifyFailuresTransaction {
            get {
                byte ret = CountTransactionVerifyFailures;
                if (_nextStep != null) {
                    ret += _nextStep.CountTransactionVerifyFailuresTransaction;
                }
                return ret;
            }
        }

        public override int DictionaryCapacity {
            get { return 47; }
        }

        public override int ErrorCode {
            get {
                return _sslData.ErrorCode;
            }
        }

        /// <summary>
        /// First non-zero error code from this step onward. For codes 0, 0, 7 on three steps, the
        /// first step returns 7; zero means no step from here on failed.
        /// </summary>
        public override int ErrorCodeTransaction {
            get {
                int ret = ErrorCode;
                if (ret == 0 && _nextStep != null) {
                    ret = _nextStep.ErrorCodeTransaction;
                }
                return ret;
            }
        }

        public bool HasAuthenticationFailure {
            get {
                return _sslData.HasAuthenticationFailure;
            }
        }

        public override bool HasConnectionFailure {
            get { return _sslData.HasConnectionFailure; }
        }

        /// <summary>
        /// Each failure flag with a Transaction suffix classifies the transaction-wide error code
        /// with the matching SslData test. It therefore reflects only the first failing step, not a
        /// later step with another kind of error.
        /// </summary>
        public override bool HasConnectionFailureTransaction {
            get {
                return SslData.IsErrorConnection(ErrorCodeTransaction);
            }
        }

        public override bool HasDnsFailure {
            get { return _sslData.HasDnsFailure; }
        }

        public override bool HasDnsFailureTransaction {
            get {
                return SslData.IsErrorDns(ErrorCodeTransaction);
            }
        }

        public override bool HasError {
            get { return _sslData.HasError; }
        }

        public override bool HasErrorTransaction {
            get {
                return ErrorCodeTransaction != 0;
            }
        }

        public override bool HasPageContentFailure {
            get { return _sslData.HasPageContentFailure; }
        }

        public override bool HasPageContentFailureTransaction {
            get {
                return SslData.IsErrorPageContent(ErrorCodeTransaction);
            }
        }

        public override bool HasTimeoutFailure {
            get { return _sslData.HasTimeoutFailure; }
        }

        public override bool HasTimeoutFailureTransaction {
            get {
                return SslData.IsErrorTimeout(ErrorCodeTransaction);
            }
        }

        public override bool HasTransactionFailure {
            get { return _sslData.HasTransactionFailure; }
        }

        public override bool HasTransactionFailureTransaction {
            get {
                return SslData.IsErrorTransaction(ErrorCodeTransaction);
            }
        }

        public override string Host {
            get { return _sslData.Host; }
        }

        public override string Name {
            get { return _sslData.Name; }
        }

        public ITestResultsStepData NextStepData {
            get { return _nextStep; }
        }

        public override int? ResponseTimeMSecAuthentication {
            get { return _sslData.AuthenticationTimeMSecNormalized; }
        }

        /// <summary>
        /// A missing normalized timing counts as zero so it can be summed.
        /// </summary>
        public override int ResponseTimeMSecConnect {
            get { return _sslData.ConnectTimeMSecNormalized.GetValueOrDefault(); }
        }

        /// <summary>
        /// Each timing with a Transaction suffix adds this step's value to the same value of the
        /// next step by recursion, giving the sum from here to the end; for 10 ms and 15 ms on two
        /// steps, the first returns 25.
        /// </summary>
        public override int ResponseTimeMSecConnectTransaction {
            get {
                int ret = ResponseTimeMSecConnect;
                if (_nextStep != null) {
                    ret += _nextStep.ResponseTimeMSecConnectTransaction;
                }
                return ret;
            }
        }

        public override int ResponseTimeMSecDns {
            get { return _sslData.DnsTimeMSecNormalized.GetValueOrDefault(); }
        }

        public override int ResponseTimeMSecDnsTransaction {
            get {
                int ret = ResponseTimeMSecDns;
                if (_nextStep != null) {
                    ret += _nextStep.ResponseTimeMSecDnsTransaction;
                }
                return ret;
            }
        }

        /// <summary>
        /// Unlike the other timings, this one stays nullable and has no transaction sum.
        /// </summary>
        public int? ResponseTimeMSecResponse {
            get { return _sslData.ResponseTimeMSecNormalized; }
        }

        public override int ResponseTimeMSecSend {
            get { return _sslData.SendTimeMSecNormalized.GetValueOrDefault(); }
        }

        public override int ResponseTimeMSecSendTransaction {
            get {
                int ret = ResponseTimeMSecSend;
                if (_nextStep != null) {
                    ret += _nextStep.ResponseTimeMSecSendTransaction;
                }
                return ret;
            }
        }

        public override int ResponseTimeMSecLoad {
            get { return _sslData.ReceiveTimeMSecNormalized.GetValueOrDefault(); }
        }

        public override int ResponseTimeMSecLoadTransaction {
            get {
                int ret = ResponseTimeMSecLoad;
                if (_nextStep != null) {
                    ret += _nextStep.ResponseTimeMSecLoadTransaction;
                }
                return ret;
            }
        }

        public override int ResponseTimeMSecSsl {
            get { return _sslData.SslTimeMSecNormalized.GetValueOrDefault(); }
        }

        public override int ResponseTimeMSecSslTransaction {
            get {
                int ret = ResponseTimeMSecSsl;
                if (_nextStep != null) {
                    ret += _nextStep.ResponseTimeMSecSslTransaction;
                }
                return ret;
            }
        }

        /// <summary>
        /// Adds the base TotalTimeMSec of every step from here to the end.
        /// </summary>
        public override int TotalTimeMSecTransaction {
            get {
                int ret = TotalTimeMSec;
                if (_nextStep != null) {
                    ret += _nextStep.TotalTimeMSecTransaction;
                }
                return ret;
            }
        }

        public override int TotalTimeMSecTransactionLogable {
            get { return TotalTimeMSecTransaction; }
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Back link to the step before this one; null on the first step.
        /// </summary>
        public SyntheticNodeSslTestResultsData PreviousStep {
            get { return _prevStep; }
        }

        /// <summary>
        /// Not serialized. When non-empty, TransactionCommandFailureAny returns it instead of any
        /// step's own text.
        /// </summary>
        [IgnoreDataMember]
        public string TransactionCommandFailureOverride { get; set; }
        #endregion

        #region Public Methods [Static]
        /// <summary>
        /// Base parameters are always requested for base version 2, whatever the version argument.
        /// Only the SSL-level parameters follow the argument, chosen by RandomizeUtility against
        /// the current SSL version and its key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            IDictionary<string, RandomizeParameter> ret = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(2, parameters);
            return RandomizeUtility.GetVersionParameters(version, ret, CurrentVersionValueSsl, RandomizeVersionSslKey);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Deep copy of this step and the steps after it, made through the copy constructor.
        /// </summary>
        public override object Clone() {
            return new SyntheticNodeSslTestResultsData(this);
        }

        /// <summary>
        /// The binary form is the base Version byte followed by BSON built from this object. Read
        /// takes the byte first and then the BSON, so the two must keep the same order.
        /// </summary>
        public override void Write(BinaryWriter writer) {
            byte value = Version;
            writer.Write(value);
            JsonObject.WriteBson(this, writer, true, 4);
        }

        public override void Read(BinaryReader reader) {
            // The leading byte sets the base Version before the BSON fills the remaining members.
            Version = reader.ReadByte();
            JsonObject.ReadBson(this, reader, true);
        }

        /// <summary>
        /// Base entries are written first, then the SSL ones. The failure list is written only when
        /// non-empty. The next step is nested as an entry of this step, so the chain from here
        /// becomes one nested object and earlier steps are not included.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer) {
            base.Write(writer);
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
            builder
                .AddEntry(JsonKeyVersionSsl, _versionSsl, CurrentVersionValueSsl)
                .AddEntry(JsonKeySslData, _sslData)
                .AddEntry(JsonKeyStepName, _stepName)
                .AddEntry(JsonKeyTransactionCommandFaliure, _transactionCommandFailure);
            byte count = CountTransactionVerifyFailures;
            if (0 < count) {
                builder.AddEntry(JsonKeyTransactionVerifyFailures, _listTransactionVerifyFailures);
            }
            if (_nextStep != null) {
                builder.AddEntry(JsonKeyNextStep, _nextStep);
            }
        }

        /// <summary>
        /// Reverses Write on an already constructed object. Step name and command failure go
        /// through their setters, so the same preparation and limits apply on read. Verify failures
        /// are rebuilt from the array with non-string entries skipped, and an empty array leaves
        /// the list null.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader) {
            base.Read(reader);
            JsonDeserializer deserializer = new JsonDeserializer(reader);
            _versionSsl = deserializer.GetByte(JsonKeyVersionSsl, CurrentVersionValueSsl);
            // An absent SSL entry clears the held SslData rather than keeping values from before
            // the read.
            SslData sslData = deserializer.Get(JsonKeySslData, (SslData)null);
            if (sslData != null) {
                _sslData = sslData;
            } else {
                _sslData.Clear();
            }
            StepName = deserializer.GetString(JsonKeyStepName);
            TransactionCommandFailure = deserializer.GetString(JsonKeyTransactionCommandFaliure);
            _listTransactionVerifyFailures = null;
            JsonObject jsonList = deserializer.GetJsonObject(JsonKeyTransactionVerifyFailures);
            if (jsonList != null && jsonList.IsArray) {
                IList<JsonObject> array = jsonList.ArrayObject;
                int arrayCount = array.Count;
                if (0 < arrayCount) {
                    _listTransactionVerifyFailures = new List<string>(arrayCount);
                    for (int index = 0; index < arrayCount; index++) {
                        JsonObject jsonObject = array[index];
                        if (jsonObject.IsString) {
                            _listTransactionVerifyFailures.Add(jsonObject.StringObject);
                        }
                    }
                }
            }
            // TryGetValue reuses jsonList to hold the nested step's JSON.
            if (reader.TryGetValue(JsonKeyNextStep, out jsonList)) {
                // FirstStep here covers only this step and any step it already links to, so the
                // step at depth d checks roughly 1 + d. The step at depth 63 is refused if it has
                // a next step, so a chain read this way holds at most 64 steps.
                if (FirstStep.CountTransactionSteps + _readDepth >= 64) {
                    throw new StackOverflowException("Too many transaction steps");
                }
                // A nested step is read before its back link is set, so the current nesting
                // depth is added to the count checked above.
                _readDepth++;
                // The finally block restores the depth even when the nested read throws, so later
                // reads on this thread start from the right value.
                try {
                    NextStep = deserializer.DeserializeObject<SyntheticNodeSslTestResultsData>(jsonList);
                } finally {
                    _readDepth--;
                }
            }
        }

        /// <summary>
        /// Resets the SSL step members; the held SslData is cleared in place, not replaced, and the
        /// next step is dropped together with the rest of the chain.
        /// </summary>
        public override void Clear() {
            base.Clear();
            _sslData.Clear();
            _stepName = null;
            _nextStep = null;
            _listTransactionVerifyFailures = null;
            _transactionCommandFailure = null;
        }

        /// <summary>
        /// False for null and for any other result type.
        /// </summary>
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other) {
            SyntheticNodeSslTestResultsData otherSslTestResults = other as SyntheticNodeSslTestResultsData;
            return (object)otherSslTestResults != null && Equals(otherSslTestResults);
        }

        /// <summary>
        /// Compares this step and, through ObjectUtility.Equals on the next step, every later step;
        /// previous steps are not compared. Counts are compared first, so SequenceEqual runs only
        /// when both lists hold entries, because a count of zero may come from a null list.
        /// </summary>
        public bool Equals(SyntheticNodeSslTestResultsData other) {
            int countTransactionVerifyFailures = CountTransactionVerifyFailures;
            bool ret = base.Equals(other) && _versionSsl.Equals(other._versionSsl) && _sslData.Equals(other._sslData) && ObjectUtility.Equals<string>(_stepName, other._stepName) && ObjectUtility.Equals<string>(_transactionCommandFailure, other._transactionCommandFailure) && ObjectUtility.Equals<SyntheticNodeSslTestResultsData>(_nextStep, other._nextStep) &&
                        countTransactionVerifyFailures.Equals((int)other.CountTransactionVerifyFailures) && (countTransactionVerifyFailures == 0 ||
                           _listTransactionVerifyFailures.SequenceEqual(other._listTransactionVerifyFailures));
            return ret;
        }

        /// <summary>
        /// Order matters: the SSL data is randomized before its HasError is checked. A step without
        /// an error may get a next step; before linking, this step goes through
        /// ClearNonFinalStepMembers and the new one through ClearNonPrimaryStepMembers. An errored
        /// step gets no next step, only possibly a command failure, so a failing step ends the
        /// randomized chain.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            base.Randomize(parameters);
            VersionSsl = parameters.RandomByte(RandomizeVersionSsl);
            _sslData.Randomize(parameters);

            if (parameters.RandomBoolean(RandomizeHasStepName)) {
                StepName = $"step-#{parameters.RandomByte(RandomizeStepNameIndex)}";
            }

            if (!_sslData.HasError) {
                if (parameters.RandomBoolean(RandomizeHasNextStep) && FirstStep.CountTransactionSteps < 64) {
                    ClearNonFinalStepMembers();
                    NextStep = parameters.RandomizeObject<SyntheticNodeSslTestResultsData>();
                    _nextStep.ClearNonPrimaryStepMembers();
                }
            } else if (parameters.RandomBoolean(RandomizeHasTransactionCommandFailure)) {
                TransactionCommandFailure = parameters.RandomString(RandomizeTransactionCommandFailure);
            }

            // The draw is capped at three whatever the parameters give.
            // AddTransactionVerifyFailure may still refuse entries once the chain from the first
            // step already holds five.
            byte count = Math.Min((byte)3, parameters.RandomByte(RandomizeCountTransactionVerifyFailures));
            if (0 < count) {
                _listTransactionVerifyFailures = new List<string>(count);
                for (byte index = 0; index < count; index++) {
                    AddTransactionVerifyFailure(parameters.RandomString(RandomizeTransactionVerifyFailure));
                }
            }
        }

        /// <summary>
        /// On a step with an error, null is returned unless the alert concerns certificate
        /// expiration, checked by subtype when no metric type is set and by metric type otherwise.
        /// The matching SSL timing is picked, and the base is used when nothing matches or the
        /// value is missing. With transaction values requested, the next step's result is added:
        /// 120 and 80 give 200, and null and 80 give 80.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Guarded.")]
        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue) {
            int? ret;
            bool isEvaluatedOnError = alertGroupItem.MetricTypeId == null
                ? alertGroupItem.AlertSubtypeId == (int)AvailableAlertSubtype.SslCertificateExpiration
                : alertGroupItem.MetricTypeId == (int)AvailablePartitionTestReportMetricType.SslCertificateExpirationDays;
            if (HasError && !isEvaluatedOnError) {
                return null;
            }
            ret = null;
            if (alertGroupItem.MetricTypeId == null) {
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId) {
                case AvailableAlertSubtype.ConnectTimeMSec:
                    ret = _sslData.ConnectTimeMSecNormalized;
                    break;
                case AvailableAlertSubtype.DnsTimeMSec:
                    ret = _sslData.DnsTimeMSecNormalized;
                    break;
                case AvailableAlertSubtype.ResponseTimeMSec:
                    ret = _sslData.ResponseTimeMSecNormalized;
                    break;
                case AvailableAlertSubtype.SslServerCertificateTimeout:
                    ret = _sslData.KeyExchangeTimeMSecNormalized;
                    break;
                }
            } else {
                switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value) {
                case AvailablePartitionTestReportMetricType.ConnectTimeMSec:
                    ret = _sslData.ConnectTimeMSecNormalized;
                    break;
                case AvailablePartitionTestReportMetricType.DnsTimeMSec:
                    ret = _sslData.DnsTimeMSecNormalized;
                    break;
                case AvailablePartitionTestReportMetricType.KeyExchangeTimeMSec:
                    ret = _sslData.KeyExchangeTimeMSecNormalized;
                    break;
                case AvailablePartitionTestReportMetricType.ResponseTimeMSec:
                    ret = _sslData.ResponseTimeMSecNormalized;
                    break;
                }
            }
            if (!ret.HasValue) {
                ret = base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
            }
            // The transaction flag is forced when forceTransactionValue has a value and otherwise
            // comes from the alert item. A null from the next step makes the whole result null,
            // even when this step had a value.
            if ((forceTransactionValue.HasValue ? forceTransactionValue.Value : alertGroupItem.UseTransactionValue) && _nextStep != null) {
                int? nextValue = _nextStep.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
                if (nextValue.HasValue) {
                    if (ret.HasValue) {
                        ret = ret + nextValue;
                    } else {
                        ret = nextValue;
                    }
                } else {
                    ret = null;
                }
            }
            return ret;
        }

        public override BaseSyntheticNodeRawData CreateRawData() {
            return new SyntheticNodeSslRawData();
        }

        /// <summary>
        /// The checks run in a fixed order and the first matching category wins, so a code that
        /// passes several tests takes the earliest one. Zero is NoError, and anything unmatched is
        /// Other.
        /// </summary>
        public override AvailableSyntheticErrorType GetErrorType(int errorCode) {
            AvailableSyntheticErrorType ret = AvailableSyntheticErrorType.NoError;
            if (errorCode != 0) {
                if (SslData.IsErrorDns(errorCode)) {
                    ret = AvailableSyntheticErrorType.DnsFailure;
                } else if (SslData.IsErrorConnection(errorCode)) {
                    ret = AvailableSyntheticErrorType.ConnectFailure;
                } else if (SslData.IsErrorSslFailure(errorCode)) {
                    ret = AvailableSyntheticErrorType.SslFailure;
                } else if (SslData.IsErrorTimeout(errorCode)) {
                    ret = AvailableSyntheticErrorType.Timeout;
                } else if (SslData.IsErrorPageContent(errorCode)) {
                    ret = AvailableSyntheticErrorType.PageContentFailure;
                } else {
                    ret = AvailableSyntheticErrorType.Other;
                }
            }
            return ret;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Static analysis.")]
        public override void ValidateVersion() {
            base.ValidateVersion();
            BinaryFileUtility.ValidateVersion(this, "VersionSsl", VersionSsl, CurrentVersionValueSsl);
            _sslData?.ValidateVersion();
            _nextStep?.ValidateVersion();
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// The next step is rendered by its own GetMonitorContent and nested as one value, so the
        /// rest of the chain appears inside this step's table. The command failure row shows this
        /// step's own text; when that is empty, it shows the override or a later step's text under
        /// a different label. Verify failures share one cell, separated by line breaks.
        /// </summary>
        protected override void GetMonitorContent(HtmlWriter writer) {
            MonitorFormat monitorFormat = default(MonitorFormat);
            base.GetMonitorContent(writer);
            writer.TableKeyValueRecord("Ssl", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _sslData));
            if (_stepName != null) {
                writer.TableKeyValueRecord("Step-Name", _stepName);
            }
            if (_nextStep != null) {
                writer.TableKeyValueRecord("Next-Step", _nextStep.GetMonitorContent(monitorFormat));
            }
            if (!string.IsNullOrEmpty(_transactionCommandFailure)) {
                writer.TableKeyValueRecord("Transaction-Command-Failure", _transactionCommandFailure);
            } else if (!string.IsNullOrEmpty(TransactionCommandFailureAny)) {
                writer.TableKeyValueRecord("Transaction-Command-Failure-Any", TransactionCommandFailureAny);
            }
            byte count = CountTransactionVerifyFailures;
            if (0 < count) {
                writer.Tr().Td("Transaction-Verify-Failures").Td();
                for (byte index = 0; index < count; index++) {
                    if (0 < index) {
                        writer.Br();
                    }
                    writer.Append(_listTransactionVerifyFailures[index]);
                }
                writer.TdEnd().TrEnd();
            }
        }

        /// <summary>
        /// Reports a page failure only for this step's SSL error, and only when the alert does not
        /// mark it as ignorable. errorCode is set only in that case, and the other ref arguments
        /// are left as passed.
        /// </summary>
        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName) {
            bool ret = _sslData.HasError && !IsErrorIgnorable(alertGroupItem);
            if (ret) {
                errorCode = (ushort)_sslData.ErrorCode;
            }
            return ret;
        }

        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Guarded.")]
        protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue) {
            bool ret = false;
            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId) {
            case AvailableAlertSubtype.MatchOccurrences:
            case AvailableAlertSubtype.NoMatchOccurrences:
                ret = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
                if (ret && alertGroupItem.DoTreatAsPageFailure) {
                    ret = false;
                    _sslData.ErrorCode = 53;
                }
                break;
            }
            return ret;
        }

        /// <summary>
        /// When the alert treats address findings as page failures, only a weak cipher finding is
        /// recorded as SSL error code 58 and returned as false; every other subtype still reports
        /// true.
        /// </summary>
        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex) {
            bool ret = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
            if (ret && alertGroupItem.DoTreatAsPageFailure) {
                ret = false;
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId) {
                case AvailableAlertSubtype.SslCipherHasWeakEncryption:
                    _sslData.ErrorCode = 58;
                    break;
                default:
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns whether the failure was stored. Empty text is refused, and text over 255
        /// characters is cut to 255. A step holds at most three entries. Unless the call is for a
        /// JSON read, nothing is added once the chain from the first step holds five: with two
        /// steps holding 3 and 2, a new failure on the second step is refused. The list is created
        /// even when the entry is refused.
        /// </summary>
        public bool AddTransactionVerifyFailure(string failure, bool isFromJsonRead = false) {
            if (string.IsNullOrEmpty(failure)) {
                return false;
            }
            if (failure.Length > 255) {
                failure = failure.Substring(0, 255);
            }
            if (_listTransactionVerifyFailures == null) {
                _listTransactionVerifyFailures = new List<string>();
            }
            bool ret = (_listTransactionVerifyFailures.Count < 3) && (isFromJsonRead || FirstStep.CountTransactionVerifyFailuresTransaction < 5);
            if (ret) {
                _listTransactionVerifyFailures.Add(failure);
            }
            return ret;
        }

        #endregion
    }
}
