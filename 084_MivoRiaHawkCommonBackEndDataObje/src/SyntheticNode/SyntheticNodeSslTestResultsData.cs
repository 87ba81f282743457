/*
 * Holds the result of one SSL test step and links steps into a transaction chain. Each step wraps
 * an SslData plus a step name, a command failure text and up to three verify-failure texts.
 * Per-step properties read straight from SslData. The "Transaction" variants recurse along
 * _nextStep, either summing values or taking the first non-zero error code. JSON Read/Write use
 * short keys and nest the next step inside the current one; Read relinks the chain through the
 * NextStep setter, which keeps the _prevStep back links consistent. Randomize builds test
 * instances, and the alert overrides map alert subtypes or metric types onto SslData timings and
 * error codes.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// One instance is one step; the first step of a chain stands for the whole transaction, and
    /// the Transaction-suffixed members aggregate from the step they are called on toward the end
    /// of the chain.
    /// </summary>
    public class SyntheticNodeSslTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData, ITestResultsStepData, IEquatable<SyntheticNodeSslTestResultsData>
    {
        #region Public fields
        /// <summary>
        /// Current format version of the SSL part; VersionSsl reads are validated against it, and
        /// GetVersionParameters registers it under RandomizeVersionSslKey.
        /// </summary>
        public const byte CurrentVersionValueSsl = 1;
        public const string ClassName = nameof(SyntheticNodeSslTestResultsData);
        #endregion

        #region Protected fields
        /// <summary>
        /// The key constants are compile-time constants, so these static initializers can use them
        /// even though they are declared further down.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionSsl = new RandomizeParameter(RandomizeVersionSslKey, CurrentVersionValueSsl);
        /// <summary>
        /// Randomize caps whatever count this parameter yields at 3 with Math.Min, matching the
        /// per-step limit in AddTransactionVerifyFailure.
        /// </summary>
        protected static readonly RandomizeParameter RandomizeCountTransactionVerifyFailures = new RandomizeParameter(RandomizeCountTransactionVerifyFailuresKey, 0, 0, 0, 0, 0, 0, 0, 1, 2, 3);
        #endregion

        #region Static fields
        /// <summary>
        /// Read through RandomBoolean in Randomize, and only when the step has no SSL error.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasNextStep = new RandomizeParameter(RandomizeHasNextStepKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeHasStepName = new BooleanRandomizeParameter(RandomizeHasStepNameKey);
        private static readonly RandomizeParameter RandomizeHasTransactionCommandFailure = new BooleanRandomizeParameter(RandomizeHasTransactionCommandFailureKey);
        /// <summary>
        /// The drawn index only feeds the "step-#{0}" name format in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeStepNameIndex = new RandomizeParameter(RandomizeStepNameIndexKey, 1, 20);
        protected static readonly RandomizeParameter RandomizeTransactionCommandFailure = new EnglishStringRandomizeParameter(RandomizeTransactionCommandFailureKey, RandomizeStringCase.CamelCase);
        protected static readonly RandomizeParameter RandomizeTransactionVerifyFailure = new EnglishStringRandomizeParameter(RandomizeTransactionVerifyFailureKey, RandomizeStringCase.CamelCase);
        #endregion

        #region Randomize Keywords
        public const string RandomizeVersionSslKey = "SyntheticNodeSslTestResultsData.Version";
        public const string RandomizeCountTransactionVerifyFailuresKey = "SyntheticNodeSslTestResultsData.CountTransactionVerifyFailures";
        public const string RandomizeHasNextStepKey = "SyntheticNodeSslTestResultsData.HasNextStep";
        public const string RandomizeHasStepNameKey = "SyntheticNodeSslTestResultsData.HasStepName";
        public const string RandomizeHasTransactionCommandFailureKey = "SyntheticNodeSslTestResultsData.HasTransactionCommandFailure";
        public const string RandomizeStepNameIndexKey = "SyntheticNodeSslTestResultsData.StepNameIndex";
        public const string RandomizeTransactionCommandFailureKey = "SyntheticNodeSslTestResultsData.TransactionCommandFailure";
        public const string RandomizeTransactionVerifyFailureKey = "SyntheticNodeSslTestResultsData.TransactionVerifyFailure";
        #endregion

        #region Json keywords
        /// <summary>
        /// Read looks values up by these exact keys, so renaming one leaves data written under the
        /// old key unread.
        /// </summary>
        private const string JsonKeyVersionSsl = "VSS";
        private const string JsonKeySslData = "SS";
        private const string JsonKeyStepName = "SN";
        private const string JsonKeyTransactionCommandFaliure = "TCF";
        private const string JsonKeyTransactionVerifyFailures = "TVF";
        private const string JsonKeyNextStep = "NS";
        #endregion

        #region Private fields
        /// <summary>
        /// Starts at the current version, so a fresh instance writes the current SSL version unless
        /// Read or Randomize changes it.
        /// </summary>
        private byte _versionSsl = CurrentVersionValueSsl;
        /// <summary>
        /// Kept non-null: it is initialized here, the Ssl setter ignores null, and Read clears it
        /// instead of nulling it when the key is absent.
        /// </summary>
        private SslData _sslData = new SslData();
        #endregion

        #region Private fields
        /// <summary>
        /// Null means no verify failures; Read and Randomize create it only when there is something
        /// to add, and AddTransactionVerifyFailure creates it on demand.
        /// </summary>
        private List<string> _listTransactionVerifyFailures;
        private string _stepName;
        private string _transactionCommandFailure;
        #endregion

        #region Private fields
        /// <summary>
        /// Forward link of the chain; it is serialized under JsonKeyNextStep and should only be
        /// changed through NextStep so the back link stays in step.
        /// </summary>
        private SyntheticNodeSslTestResultsData _nextStep;
        /// <summary>
        /// When non-empty, TransactionCommandFailureAny returns this text instead of searching the
        /// chain; it has no JSON key.
        /// </summary>
        private string _transactionCommandFailureOverride;
        #endregion

        #region Private
        /// <summary>
        /// Back link, set and cleared only by the NextStep setter and never serialized; Read
        /// rebuilds it when it assigns NextStep.
        /// </summary>
        private SyntheticNodeSslTestResultsData _prevStep;
        /// <summary>
        /// Per-thread nesting depth of JSON Read calls for the step chain, so reads on different
        /// threads do not share the counter.
        /// </summary>
        [ThreadStatic]
        private static int _readDepth;
        #endregion

        #region Properties
        public byte CountTransactionSteps
        {
            get
            {
                // Counts this step plus every later one; from the first of three steps the result
                // is 3, and from the second it is 2.
                byte count = 1;
                if (_nextStep != null)
                    count += _nextStep.CountTransactionSteps;
                return count;
            }
        }

        public override int? ExpirationTimeInDays
        {
            // Days to expiration are computed by SslData against the test's ActualRuntime, then
            // passed through the base truncation helper.
            get { return GetExpirationTimeInDaysTruncated(_sslData.GetExpirationTimeInDays(ActualRuntime)); }
        }

        public SyntheticNodeSslTestResultsData FirstStep
        {
            // Walks the back links recursively; a step with no predecessor is its own first step.
            get { return _prevStep == null ? this : _prevStep.FirstStep; }
        }

        public SyntheticNodeSslTestResultsData LastStep
        {
            get
            {
                // Iterates forward rather than recursing, so chain length does not add stack depth
                // here.
                var cur = this;
                while (cur._nextStep != null)
                    cur = cur._nextStep;
                return cur;
            }
        }

        [DataMember]
        public SyntheticNodeSslTestResultsData NextStep
        {
            get { return _nextStep; }
            set
            {
                // Self-assignment is ignored so a step can never become its own successor and loop
                // the chain.
                if (value == this)
                    return;
                // The replaced successor loses its back link, so its FirstStep and
                // TransactionStepIndex no longer reach this step.
                if (_nextStep != null)
                    _nextStep._prevStep = null; // Breaks any old chain
                _nextStep = value;
                if (_nextStep != null)
                    _nextStep._prevStep = this;
            }
        }

        [DataMember]
        public SslData Ssl
        {
            get { return _sslData; }
            set
            {
                // Null is ignored, which keeps _sslData usable by all the delegating getters.
                if (value != null)
                    _sslData = value;
            }
        }

        public string StepName
        {
            get { return _stepName; }
            // The value is first normalized by PrepareStepName, then stored through
            // ConfigParameter.SetMember with 64 as its limit argument and a name for the setting.
            set { ConfigParameter.SetMember(ref _stepName, PrepareStepName(value), 64, "SyntheticNodeSslTestResultsData.StepName"); }
        }

        /// <summary>
        /// Excluded from data-member serialization; the JSON form writes the backing field under
        /// JsonKeyTransactionCommandFaliure instead.
        /// </summary>
        [IgnoreDataMember]
        public string TransactionCommandFailure
        {
            get { return _transactionCommandFailure; }
            set { ConfigParameter.SetMember(ref _transactionCommandFailure, value, 1024, RandomizeTransactionCommandFailureKey); }
        }

        [DataMember]
        public string TransactionCommandFailureAny
        {
            get
            {
                // Lookup order: override first, then this step's own failure, then recursively the
                // next step's result. Example: step 1 empty and step 2 "x" gives "x" for step 1.
                string transactionCommandFailure = null;
                if (string.IsNullOrEmpty(_transactionCommandFailureOverride))
                {
                    transactionCommandFailure = _transactionCommandFailure;
                    if (string.IsNullOrEmpty(transactionCommandFailure) && _nextStep != null)
                    {
                        var lastFailedStep = _nextStep;
                        if (lastFailedStep != null)
                            transactionCommandFailure = lastFailedStep.TransactionCommandFailureAny;
                    }
                }
                else
                {
                    transactionCommandFailure = _transactionCommandFailureOverride;
                }
                return transactionCommandFailure;
            }
            // The value is always computed, so any assignment, including from data-member
            // deserialization, is discarded.
            set { } // Not used here
        }

        public byte TransactionStepIndex
        {
            get
            {
                // Zero-based position in the chain, found by counting predecessors: the first step
                // is 0 and its successor is 1.
                byte stepIndex = 0;
                for (var prevStep = _prevStep; prevStep != null; prevStep = prevStep._prevStep)
                    stepIndex++;
                return stepIndex;
            }
        }

        public byte VersionSsl
        {
            get { return _versionSsl; }
            // Used by Randomize, so a drawn version passes the same read validation as stored
            // data.
            private set { _versionSsl = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSsl); }
        }

        public byte VersionSslForUnitTest
        {
            get { return _versionSsl; }
            // Stores without validation, so tests can set versions the private setter would
            // reject.
            set { _versionSsl = value; }
        }

        // BaseMonitoringDataPoint

        public override IPAddress Address
        {
            get { return _sslData.Address; }
        }

        public override long? ByteLengthPage
        {
            // For this test type the page length reported to the base is SslData's PublicKeySize.
            get { return _sslData.PublicKeySize; }
        }

        public override long? ByteLengthPageTransaction
        {
            get
            {
                // A null length on this step becomes 0 only when a later step has a value.
                // Examples: null then 200 gives 200; 100 then null gives 100; null then null stays
                // null.
                var byteLength = ByteLengthPage;
                if (_nextStep != null)
                {
                    var byteLengthNextStep = _nextStep.ByteLengthPageTransaction;
                    if (byteLengthNextStep != null)
                        byteLength = byteLength.GetValueOrDefault() + byteLengthNextStep;
                }
                return byteLength;
            }
        }

        public override long ByteLengthTotalPageWithoutLoadCheck
        {
            get { return ByteLengthPage.GetValueOrDefault(); }
        }

        public override object ContentData
        {
            get { return _sslData.ServerData; }
        }

        public byte CountTransactionVerifyFailures
        {
            // The list holds at most three entries when filled through
            // AddTransactionVerifyFailure, so the byte cast fits.
            get { return (byte)(_listTransactionVerifyFailures != null ? _listTransactionVerifyFailures.Count : 0); }
        }

        public byte CountTransactionVerifyFailuresTransaction
        {
            get
            {
                // Summed in byte arithmetic across this step and all later steps;
                // AddTransactionVerifyFailure compares this total, taken from the first step,
                // against 5.
                var failures = CountTransactionVerifyFailures;
                if (_nextStep != null)
                    failures += _nextStep.CountTransactionVerifyFailuresTransaction;
                return failures;
            }
        }

        public override int DictionaryCapacity
        {
            get { return 47; }
        }

        public override int ErrorCode
        {
            get { return _sslData.ErrorCode; }
        }

        public override int ErrorCodeTransaction
        {
            get
            {
                // Returns the first non-zero error code from this step onward. Example: codes 0,
                // 7, 9 give 7, and all zeros give 0.
                var errorCode = ErrorCode;
                if (errorCode == 0 && _nextStep != null)
                    errorCode = _nextStep.ErrorCodeTransaction;
                return errorCode;
            }
        }

        public bool HasAuthenticationFailure
        {
            get { return _sslData.HasAuthenticationFailure; }
        }

        public override bool HasConnectionFailure
        {
            get { return _sslData.HasConnectionFailure; }
        }

        public override bool HasConnectionFailureTransaction
        {
            // Each Transaction failure flag classifies ErrorCodeTransaction with SslData's static
            // tests, so only the first failing step decides the category.
            get { return SslData.IsErrorConnection(ErrorCodeTransaction); }
        }

        public override bool HasDnsFailure
        {
            get { return _sslData.HasDnsFailure; }
        }

        public override bool HasDnsFailureTransaction
        {
            get { return SslData.IsErrorDns(ErrorCodeTransaction); }
        }

        public override bool HasError
        {
            get { return _sslData.HasError; }
        }

        public override bool HasErrorTransaction
        {
            get { return ErrorCodeTransaction != 0; }
        }

        public override bool HasPageContentFailure
        {
            get { return _sslData.HasPageContentFailure; }
        }

        public override bool HasPageContentFailureTransaction
        {
            get { return SslData.IsErrorPageContent(ErrorCodeTransaction); }
        }

        public override bool HasTimeoutFailure
        {
            get { return _sslData.HasTimeoutFailure; }
        }

        public override bool HasTimeoutFailureTransaction
        {
            get { return SslData.IsErrorTimeout(ErrorCodeTransaction); }
        }

        public override bool HasTransactionFailure
        {
            get { return _sslData.HasTransactionFailure; }
        }

        public override bool HasTransactionFailureTransaction
        {
            get { return SslData.IsErrorTransaction(ErrorCodeTransaction); }
        }

        public override string Host
        {
            get { return _sslData.Host; }
        }

        public override string Name
        {
            get { return _sslData.Name; }
        }

        public ITestResultsStepData NextStepData
        {
            // Exposes the successor through the step interface; null ends the chain.
            get { return _nextStep; }
        }

        public override int? ResponseTimeMSecAuthentication
        {
            get { return _sslData.AuthenticationTimeMSecNormalized; }
        }

        public override int ResponseTimeMSecConnect
        {
            // Missing normalized timings count as 0 here, so the Transaction sums below treat an
            // unmeasured step as zero time.
            get { return _sslData.ConnectTimeMSecNormalized.GetValueOrDefault(); }
        }

        public override int ResponseTimeMSecConnectTransaction
        {
            get
            {
                var responseTime = ResponseTimeMSecConnect;
                if (_nextStep != null)
                    responseTime += _nextStep.ResponseTimeMSecConnectTransaction;
                return responseTime;
            }
        }

        public override int ResponseTimeMSecDns
        {
            get { return _sslData.DnsTimeMSecNormalized.GetValueOrDefault(); }
        }

        public override int ResponseTimeMSecDnsTransaction
        {
            get
            {
                var responseTime = ResponseTimeMSecDns;
                if (_nextStep != null)
                    responseTime += _nextStep.ResponseTimeMSecDnsTransaction;
                return responseTime;
            }
        }

        public int? ResponseTimeMSecResponse
        {
            get { return _sslData.ResponseTimeMSecNormalized; }
        }

        public override int ResponseTimeMSecSend
        {
            get { return _sslData.SendTimeMSecNormalized.GetValueOrDefault(); }
        }

        public override int ResponseTimeMSecSendTransaction
        {
            get
            {
                var responseTime = ResponseTimeMSecSend;
                if (_nextStep != null)
                    responseTime += _nextStep.ResponseTimeMSecSendTransaction;
                return responseTime;
            }
        }

        public override int ResponseTimeMSecLoad
        {
            get { return _sslData.ReceiveTimeMSecNormalized.GetValueOrDefault(); }
        }

        public override int ResponseTimeMSecLoadTransaction
        {
            get
            {
                var responseTime = ResponseTimeMSecLoad;
                if (_nextStep != null)
                    responseTime += _nextStep.ResponseTimeMSecLoadTransaction;
                return responseTime;
            }
        }

        public override int ResponseTimeMSecSsl
        {
            get { return _sslData.SslTimeMSecNormalized.GetValueOrDefault(); }
        }

        public override int ResponseTimeMSecSslTransaction
        {
            get
            {
                var responseTime = ResponseTimeMSecSsl;
                if (_nextStep != null)
                    responseTime += _nextStep.ResponseTimeMSecSslTransaction;
                return responseTime;
            }
        }

        public override int TotalTimeMSecTransaction
        {
            get
            {
                // TotalTimeMSec comes from the base; the transaction total adds every later step's
                // own total.
                var responseTime = TotalTimeMSec;
                if (_nextStep != null)
                    responseTime += _nextStep.TotalTimeMSecTransaction;
                return responseTime;
            }
        }

        public override int TotalTimeMSecTransactionLogable
        {
            get { return TotalTimeMSecTransaction; }
        }
        #endregion

        #region Protected BaseMonitoringDataPoint

        /// <summary>
        /// Read-only; the back link changes only through the successor's owner setting NextStep.
        /// </summary>
        public SyntheticNodeSslTestResultsData PreviousStep
        {
            get { return _prevStep; }
        }

        [IgnoreDataMember]
        public string TransactionCommandFailureOverride
        {
            get { return _transactionCommandFailureOverride; }
            set { _transactionCommandFailureOverride = value; }
        }
        #endregion

        #region Ctors
        public SyntheticNodeSslTestResultsData()
        {
        }

        public SyntheticNodeSslTestResultsData(bool applySyntheticNodeMachineName) : base(applySyntheticNodeMachineName)
        {
        }

        public SyntheticNodeSslTestResultsData(SyntheticNodeSslTestResultsData copyFrom)
            : base(copyFrom)
        {
            // Deep copy: SslData and the failure list get new instances, and the rest of the chain
            // is copied recursively.
            _versionSsl = copyFrom._versionSsl;
            _sslData = new SslData(copyFrom._sslData);
            _stepName = copyFrom._stepName;
            _listTransactionVerifyFailures = copyFrom._listTransactionVerifyFailures == null ? null : new List<string>(copyFrom._listTransactionVerifyFailures);
            // Goes through the property so the same SetMember limit applies as for any other
            // assignment.
            TransactionCommandFailure = copyFrom.TransactionCommandFailure;
            // Assigning through NextStep links the copied successor back to this copy. A copy made
            // from a middle step starts a new chain with no predecessor.
            NextStep = copyFrom._nextStep == null ? null : new SyntheticNodeSslTestResultsData(copyFrom._nextStep);
        }

        public SyntheticNodeSslTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, SslData sslData)
            : base(copyFrom, true)
        {
            // The setter ignores a null sslData, leaving the default empty SslData in place.
            Ssl = sslData;
        }
        #endregion

        #region Public static methods
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Base parameters are gathered for base version 2 first, then the SSL version under
            // RandomizeVersionSslKey is applied on top of them.
            var all = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(2, parameters);
            return RandomizeUtility.GetVersionParameters(version, all, CurrentVersionValueSsl, RandomizeVersionSslKey);
        }
        #endregion

        #region Public methods
        public override object Clone()
        {
            // Deep clone through the copy constructor, including every later step.
            return new SyntheticNodeSslTestResultsData(this);
        }

        public override void Write(BinaryWriter writer)
        {
            // The base Version byte is written ahead of the BSON payload; Read(BinaryReader) reads
            // it back in the same order.
            var version = Version;
            writer.Write(version);
            JsonObject.WriteBson(this, writer, sortByKeyForBinarySearch: true);
        }

        public override void Read(BinaryReader reader)
        {
            // The version byte must be consumed before ReadBson, and the same key-sort flag must
            // be passed as in Write.
            Version = reader.ReadByte();
            JsonObject.ReadBson(this, reader, sortByKeyForBinarySearch: true);
        }
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // Base members go into the same dictionary first; the keys below must not collide with
            // the base's keys.
            base.Write(writer);
            var serializationBuilder = new JsonSerializationBuilder(writer);
            serializationBuilder
                .AddEntry(JsonKeyVersionSsl, _versionSsl, CurrentVersionValueSsl)
                .AddEntry(JsonKeySslData, _sslData)
                .AddEntry(JsonKeyStepName, _stepName)
                .AddEntry(JsonKeyTransactionCommandFaliure, _transactionCommandFailure)
                ;
            // The list is written only when non-empty, matching Read, which leaves the list null
            // when the key is missing.
            var transactionVerifyFailures = CountTransactionVerifyFailures;
            if (0 < transactionVerifyFailures)
                serializationBuilder.AddEntry(JsonKeyTransactionVerifyFailures, _listTransactionVerifyFailures);

            // The successor is nested inside this step's entry, so writing the first step
            // serializes the whole chain recursively.
            if (_nextStep != null)
                serializationBuilder.AddEntry(JsonKeyNextStep, _nextStep);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // A missing version key reads as the current version, and a missing SSL entry clears
            // the existing SslData instead of nulling it.
            base.Read(reader);
            var jsonDeserializer = new JsonDeserializer(reader);
            _versionSsl = jsonDeserializer.GetByte(JsonKeyVersionSsl, CurrentVersionValueSsl);
            var ssl = jsonDeserializer.Get<SslData>(JsonKeySslData);
            if (ssl != null)
                _sslData = ssl;
            else
                _sslData.Clear();
            // The text fields go through their property setters, so StepName is normalized again
            // and the SetMember limits apply on read.
            StepName = jsonDeserializer.GetString(JsonKeyStepName);
            TransactionCommandFailure = jsonDeserializer.GetString(JsonKeyTransactionCommandFaliure);
            // Reset first so a reused instance does not keep failures from earlier data. Entries
            // are added directly, without AddTransactionVerifyFailure's 255-character trim or
            // count limits.
            _listTransactionVerifyFailures = null;
            var jsonFailures = jsonDeserializer.GetJsonObject(JsonKeyTransactionVerifyFailures);
            if (jsonFailures != null && jsonFailures.IsArray)
            {
                var jsonObjects = jsonFailures.ArrayObject;
                var listCount = jsonObjects.Count;
                if (0 < listCount)
                {
                    _listTransactionVerifyFailures = new List<string>(listCount);
                    for (var i = 0; i < listCount; i++)
                    {
                        jsonFailures = jsonObjects[i];
                        // Non-string array entries are skipped, so an array holding no strings
                        // leaves an empty, non-null list.
                        if (jsonFailures.IsString)
                            _listTransactionVerifyFailures.Add(jsonFailures.StringObject);
                    }
                }
            }
            JsonObject jsonObject;
            if (reader.TryGetValue(JsonKeyNextStep, out jsonObject))
            {
                // Refuses to attach one more step once the chain reached from the first step holds
                // 64; a JSON document with deeper nesting is rejected rather than read, which also
                // keeps the recursive getters below from running too deep. A nested step is read
                // before its back link is set, so the current nesting depth is added to the count.
                if (FirstStep.CountTransactionSteps + _readDepth >= 64)
                    throw new StackOverflowException("Too many transaction steps");
                // Going through the NextStep setter links the new step back to this one, so
                // FirstStep and TransactionStepIndex see the whole chain.
                _readDepth++;
                // The finally block restores the depth even when the nested read throws, including
                // when it throws the step-limit exception.
                try
                {
                    NextStep = jsonDeserializer.DeserializeObject<SyntheticNodeSslTestResultsData>(jsonObject);
                }
                finally
                {
                    _readDepth--;
                }
            }
        }

        public override void Clear()
        {
            // Resets step data and drops the forward link. Later steps are not cleared, and
            // _versionSsl and the override text are left as they are.
            base.Clear();
            _sslData.Clear();
            _stepName = null;
            _nextStep = null;
            _listTransactionVerifyFailures = null;
            _transactionCommandFailure = null;
        }

        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            // A non-SSL step, or null, is never equal; otherwise comparison goes to the typed
            // overload.
            var sslOther = other as SyntheticNodeSslTestResultsData;
            return sslOther != null && Equals(sslOther);
        }

        public bool Equals(SyntheticNodeSslTestResultsData other)
        {
            // Comparison includes the successor through ObjectUtility.Equals, so two chains are
            // equal only if all later steps match too. Counts are compared before SequenceEqual,
            // so when fails is non-zero both lists are non-null.
            var fails = CountTransactionVerifyFailures;
            var isEqual = base.Equals(other)
                && _versionSsl.Equals(other._versionSsl)
                && _sslData.Equals(other._sslData)
                && ObjectUtility.Equals(_stepName, other._stepName)
                && ObjectUtility.Equals(_transactionCommandFailure, other._transactionCommandFailure)
                && ObjectUtility.Equals(_nextStep, other._nextStep)
                && fails.Equals(other.CountTransactionVerifyFailures)
                && (fails == 0 || _listTransactionVerifyFailures.SequenceEqual(other._listTransactionVerifyFailures))
                ;
            return isEqual;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // Goes through the private setter, so the drawn version is validated like a read
            // value.
            VersionSsl = RandomizeUtility.RandomByte(parameters, RandomizeVersionSsl);
            _sslData.Randomize(parameters);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasStepName))
                StepName = string.Format(CultureInfo.InvariantCulture, "step-#{0}", RandomizeUtility.RandomByte(parameters, RandomizeStepNameIndex));

            // Only an error-free step may get a successor; a failed step instead may get a command
            // failure text.
            if (!_sslData.HasError)
            {
                // A successor is added only while the chain, counted from its first step, has
                // fewer than 64 steps, the same limit Read enforces.
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextStep) && FirstStep.CountTransactionSteps < 64)
                {
                    // The base helper runs on this step before it gains a successor, and its
                    // counterpart runs on the successor after linking.
                    ClearNonFinalStepMembers();
                    NextStep = RandomizeUtility.RandomizeObject<SyntheticNodeSslTestResultsData>(parameters);
                    _nextStep.ClearNonPrimaryStepMembers();
                }
            }
            else if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTransactionCommandFailure))
            {
                TransactionCommandFailure = RandomizeUtility.RandomString(parameters, RandomizeTransactionCommandFailure);
            }
            // At most three are requested. AddTransactionVerifyFailure can still refuse some of
            // them once the chain total reaches 5.
            var countTransactionVerifyFailures = Math.Min((byte)3, RandomizeUtility.RandomByte(parameters, RandomizeCountTransactionVerifyFailures));
            if (0 < countTransactionVerifyFailures)
            {
                _listTransactionVerifyFailures = new List<string>(countTransactionVerifyFailures);
                for (byte i = 0; i < countTransactionVerifyFailures; i++)
                {
                    AddTransactionVerifyFailure(RandomizeUtility.RandomString(parameters, RandomizeTransactionVerifyFailure));
                }
            }
        }
        #endregion

        #region BaseMonitoringDataPoint
        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            // A step that has an error still yields a time for these connect, resolve, total-time
            // and SSL failure/slow alert kinds; for every other alert kind it yields null.
            var isRelevant = alertGroupItem.MetricTypeId == (short)AvailablePartitionTestReportMetricType.ServerConnectTime ||
                             alertGroupItem.MetricTypeId == (short)AvailablePartitionTestReportMetricType.ServerResolveTime ||
                             alertGroupItem.MetricTypeId == (short)AvailablePartitionTestReportMetricType.TotalTimeCompletely ||
                             alertGroupItem.AlertSubtypeId == (short)AvailableAlertSubtype.Ssl_Failure ||
                             alertGroupItem.AlertSubtypeId == (short)AvailableAlertSubtype.Ssl_Slow ||
                             alertGroupItem.AlertSubtypeId == (short)AvailableAlertSubtype.Ssl_KeyExchange_Slow;
            if (HasError && !isRelevant)
                return null;
            int? responseTime = null;
            // A zero metric type means the alert is chosen by subtype; otherwise the metric type
            // picks the SslData timing.
            if (alertGroupItem.MetricTypeId == 0)
            {
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.Ssl_Failure:
                    case AvailableAlertSubtype.Ssl_Slow:
                        responseTime = _sslData.ConnectTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.Ssl_Dns:
                        responseTime = _sslData.DnsTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.Ssl_TotalTimeCompletely:
                        responseTime = _sslData.ResponseTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.Ssl_KeyExchange_Slow:
                        responseTime = _sslData.KeyExchangeTimeMSecNormalized;
                        break;
                }
            }
            else
            {
                switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId)
                {
                    case AvailablePartitionTestReportMetricType.ServerConnectTime:
                        responseTime = _sslData.ConnectTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.ServerResolveTime:
                        responseTime = _sslData.DnsTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.SslKeyExchangeTime:
                        responseTime = _sslData.KeyExchangeTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.TotalTimeCompletely:
                        responseTime = _sslData.ResponseTimeMSecNormalized;
                        break;
                }
            }
            // Cases not handled here fall back to the base implementation.
            if (responseTime == null)
                responseTime = base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);

            // A non-null forceTransactionValue overrides the item's UseTransactionValue. Example:
            // 120 here plus 80 from the next step gives 200; null here with 80 gives 80; null from
            // the next step makes the whole result null.
            if ((forceTransactionValue ?? alertGroupItem.UseTransactionValue) && _nextStep != null)
            {
                var responseTimeSecondStep = _nextStep.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
                if (responseTimeSecondStep != null)
                {
                    if (responseTime != null)
                        responseTime = responseTime + responseTimeSecondStep;
                    else
                        responseTime = responseTimeSecondStep;
                }
                else
                {
                    responseTime = null;
                }
            }
            return responseTime;
        }

        public override BaseSyntheticNodeRawData CreateRawData()
        {
            return new SyntheticNodeSslRawData();
        }

        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            var errorType = AvailableSyntheticErrorType.None;
            // The first matching test wins, so DNS is checked before connection, SSL failure,
            // timeout and page content; any other non-zero code counts as a transaction error.
            if (errorCode != 0)
            {
                if (SslData.IsErrorDns(errorCode))
                    errorType = AvailableSyntheticErrorType.DnsError;
                else if (SslData.IsErrorConnection(errorCode))
                    errorType = AvailableSyntheticErrorType.ConnectionError;
                else if (SslData.IsErrorSslFailure(errorCode))
                    errorType = AvailableSyntheticErrorType.Failure;
                else if (SslData.IsErrorTimeout(errorCode))
                    errorType = AvailableSyntheticErrorType.Timeout;
                else if (SslData.IsErrorPageContent(errorCode))
                    errorType = AvailableSyntheticErrorType.PageContentError;
                else
                    errorType = AvailableSyntheticErrorType.TransactionError;
            }
            return errorType;
        }

        public override void ValidateVersion()
        {
            base.ValidateVersion();
            // Validates this step's SSL version, then its SslData, then recursively every later
            // step.
            BinaryFileUtility.ValidateVersion(this, "VersionSsl", VersionSsl, CurrentVersionValueSsl);
            _sslData?.ValidateVersion();
            _nextStep?.ValidateVersion();
        }
        #endregion

        #region Protected BaseMonitoringDataPoint
        protected override void GetMonitorContent(HtmlWriter writer)
        {
            // Nested content uses console format, and the next step's content is rendered
            // recursively into one table cell.
            var monitorFormat = MonitorFormat.Console;
            
            base.GetMonitorContent(writer);
            writer.TableKeyValueRecord("Ssl", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _sslData));
            if (_stepName != null)
                writer.TableKeyValueRecord("Step-Name", _stepName);
            if (_nextStep != null)
                writer.TableKeyValueRecord("Next-Step", _nextStep.GetMonitorContent(monitorFormat));
            // This step's own failure takes priority; otherwise the text found along the chain (or
            // the override) is shown under a separate label.
            if (!string.IsNullOrEmpty(_transactionCommandFailure))
                writer.TableKeyValueRecord("Transaction-Command-Failure", _transactionCommandFailure);
            else if (!string.IsNullOrEmpty(TransactionCommandFailureAny))
                writer.TableKeyValueRecord("Transaction-Command-Failure-Any", TransactionCommandFailureAny);
            var countVerifyFailures = CountTransactionVerifyFailures;
            if (0 < countVerifyFailures)
            {
                writer.Tr().Td("Transaction-Verify-Failures").Td();
                for (byte i = 0; i < countVerifyFailures; i++)
                {
                    if (0 < i)
                        writer.Br();
                    writer.Append(_listTransactionVerifyFailures[i]);
                }
                writer.TdEnd().TrEnd();
            }
        }
        #endregion

        #region Protected KeycheckErrorMixed methods
        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
        {
            // Only this step's SSL error counts, unless the base says the alert ignores it; the
            // step index and name references are left unchanged.
            var isFailure = _sslData.HasError && !IsErrorIgnorable(alertGroupItem);
            if (isFailure)
                errorCode = (ushort)_sslData.ErrorCode;
            return isFailure;
        }

        protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue)
        {
            var isSimpleMatch = false;
            // Only the two SSL match subtypes are checked; every other subtype reports no match.
            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.Ssl_Match_Slow:
                case AvailableAlertSubtype.Ssl_Match_Error:
                    isSimpleMatch = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
                    // With DoTreatAsPageFailure set, a match is turned into an SSL error code on
                    // this step and is no longer reported as a content match.
                    if (isSimpleMatch && alertGroupItem.DoTreatAsPageFailure)
                    {
                        isSimpleMatch = false;
                        _sslData.ErrorCode = ErrorCodes.SslKeyCheckTreatedAsError;
                    }
                    break;
            }
            return isSimpleMatch;
        }

        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex)
        {
            var isSimpleMatch = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
            // Only the SSL IP subtype turns a page-failure match into an error code; for any other
            // subtype the match is still reported.
            if (isSimpleMatch && alertGroupItem.DoTreatAsPageFailure)
            {
                isSimpleMatch = false;
                var keycheckType = (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId;
                switch (keycheckType)
                {
                    case AvailableAlertSubtype.Ssl_IP:
                        _sslData.ErrorCode = ErrorCodes.SslKeyCheckTreatedAsErrorIP;
                        break;
                    default:
                        isSimpleMatch = true;
                        break;
                }
            }
            return isSimpleMatch;
        }
        #endregion

        #region Public methods
        public bool AddTransactionVerifyFailure(string failure, bool isFromJsonRead = false)
        {
            // Empty or null text is rejected, and text longer than 255 characters is cut to its
            // first 255.
            if (string.IsNullOrEmpty(failure))
                return false;
            if (failure.Length > 255)
                failure = failure.Substring(0, 255);
            // The list is created before the limit check, so a rejected first add leaves an empty,
            // non-null list.
            if (_listTransactionVerifyFailures == null)
                _listTransactionVerifyFailures = new List<string>();
            // Limits are at most 3 per step and, unless called from a JSON read, fewer than 5
            // across the chain counted from the first step. Example: 3 on step one and 2 on step
            // two make 5, so the next add returns false.
            var isSucceeded = _listTransactionVerifyFailures.Count < 3 && (isFromJsonRead || FirstStep.CountTransactionVerifyFailuresTransaction < 5);
            if (isSucceeded)
                _listTransactionVerifyFailures.Add(failure);
            return isSucceeded;
        }
        #endregion
    }
}
