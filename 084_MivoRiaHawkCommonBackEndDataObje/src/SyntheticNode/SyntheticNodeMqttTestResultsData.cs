using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// The SN results data which contains all the raw values returned from a WPM Transaction SN Mqtt test.
    /// Implements <seealso cref="BaseSyntheticNodeTestResultsData"/>
    /// </summary>
    [Serializable]
    [DataContract]
    public class SyntheticNodeMqttTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData, ITestResultsStepData, IEquatable<SyntheticNodeMqttTestResultsData>
    {
        public const byte CurrentVersionValueMqtt = 3;
        public const String ClassName = "SyntheticNodeMqttTestResultsData";
        public const String RandomizeVersionMqttKey = ClassName + ".Version";
        public const String RandomizeCountTransactionVerifyFailuresKey = ClassName + ".CountTransactionVerifyFailures";
        public const String RandomizeHasNextStepKey = ClassName + ".HasNextStep";
        public const String RandomizeHasStepNameKey = ClassName + ".HasStepName";
        public const String RandomizeHasTransactionCommandFailureKey = ClassName + ".HasTransactionCommandFailure";
        public const String RandomizeStepNameIndexKey = ClassName + ".StepNameIndex";
        public const String RandomizeTransactionCommandFailureKey = ClassName + ".TransactionCommandFailure";
        public const String RandomizeTransactionVerifyFailureKey = ClassName + ".TransactionVerifyFailure";

        private static readonly RandomizeParameter RandomizeVersionMqtt = new RandomizeParameter(RandomizeVersionMqttKey, CurrentVersionValueMqtt);
        protected static readonly RandomizeParameter RandomizeCountTransactionVerifyFailures = new RandomizeParameter(ClassName + ".CountTransactionVerifyFailures", 0, 0, 0, 0, 0, 0, 0, 1, 2, 3);
        /// <summary>
        /// A random(mostly 0) value used to choose if next step will be created.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasNextStep = new RandomizeParameter(ClassName + ".HasNextStep", 0, 0, 0, 0, 1);
        /// <summary>
        /// A boolean value used to choose if transaction step name (String) will be created.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasStepName = new BooleanRandomizeParameter(ClassName + ".HasStepName");
        /// <summary>
        /// A boolean value used to choose if transaction command failure (String) will be created.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasTransactionCommandFailure = new BooleanRandomizeParameter(ClassName + ".HasTransactionCommandFailure");
        /// <summary>
        /// Transaction step name index.
        /// </summary>
        private static readonly RandomizeParameter RandomizeStepNameIndex = new RandomizeParameter(ClassName + ".StepNameIndex", 1, 20);
        /// <summary>
        /// Transaction command failure string.
        /// </summary>
        protected static readonly RandomizeParameter RandomizeTransactionCommandFailure = new EnglishStringRandomizeParameter(ClassName + ".TransactionCommandFailure");
        /// <summary>
        /// Transaction verify failure string.
        /// </summary>
        protected static readonly RandomizeParameter RandomizeTransactionVerifyFailure = new EnglishStringRandomizeParameter(ClassName + ".TransactionVerifyFailure");

        /// <summary>
        /// Logic version field.
        /// </summary>
        private byte _versionMqtt = CurrentVersionValueMqtt;
        private const String JsonKeyVersionMqtt = "VMQ";
        private MqttData _mqttData = new MqttData();
        private const String JsonKeyMqttData = "MQ";
        private List<String> _listTransactionVerifyFailures;
        /// <summary>
        /// Transaction step name field.
        /// </summary>
        private String _stepName;
        private const String JsonKeyStepName = "SN";
        /// <summary>
        /// Holds the transaction command failure.
        /// </summary>
        private String _transactionCommandFailure;
        /// <summary>
        /// Contains the next transaction step data.
        /// </summary>
        private SyntheticNodeMqttTestResultsData _nextStep;
        private String _transactionCommandFailureOverride;
        private SyntheticNodeMqttTestResultsData _prevStep;
        [ThreadStatic]
        private static int _readDepth;
        private const String JsonKeyTransactionCommandFaliure = "TCF";
        private const String JsonKeyTransactionVerifyFailures = "TVF";
        private const String JsonKeyNextStep = "NS";

        public byte CountTransactionSteps
        {
            get
            {
                byte count = 1;
                // Counts this step plus every step after it by recursing down the chain. The
                // result is a byte, so a chain longer than 255 steps would wrap. The readers and
                // randomizer here stop chains at 64 steps.
                if (null != _nextStep) count = (byte)(count + _nextStep.CountTransactionSteps);
                return count;
            }
        }

        public SyntheticNodeMqttTestResultsData FirstStep
        {
            get
            {
                // back to the first step
                return (null == _prevStep)  ? this : _prevStep.FirstStep;
            }
        }


        public SyntheticNodeMqttTestResultsData LastStep
        {
            get
            {
                var stepData = this;

                while (null != stepData._nextStep)
                    stepData = stepData._nextStep;

                return stepData;
            }
        }


        /// <summary>
        /// Contains the next transaction step data.
        /// </summary>
        [DataMember]
        public SyntheticNodeMqttTestResultsData NextStep
        {
            get { return _nextStep; }
            //
            //  Main setter for NextStep
            //
            set
            {
                // Linking a step to itself would make every recursive chain walk loop forever, so
                // that assignment is ignored. Longer cycles are not checked here.
                if (value == this) return;

                //
                //  Remove link from currently set next step
                //
                if (null != _nextStep)
                    _nextStep._prevStep = null;

                _nextStep = value;

                //
                //  Update link of next step to be this instance
                //
                if (null != _nextStep)
                    _nextStep._prevStep = this;
            }
        }

        /// <summary>
        /// Contains the Mqtt data.
        /// </summary>
        [DataMember]
        public MqttData Mqtt
        {
            get { return _mqttData; }
            // Null is ignored so _mqttData is never null. The many getters that read it without a
            // check rely on this.
            set { if (null != value) _mqttData = value; }
        }

        /// <summary>
        /// Sets or retrieves the transaction step name.
        /// </summary>
        public String StepName
        {
            get { return _stepName; }
            // Values go through PrepareStepName, and the limit passed to SetMember is 64.
            set { ConfigParameter.SetMember(ref _stepName, PrepareStepName(value), 64, ClassName + ".StepName"); }
        }

        /// <summary>
        /// Holds the transaction command failure.
        /// </summary>
        [IgnoreDataMember]
        public string TransactionCommandFailure
        {
            get { return _transactionCommandFailure; }
            // The limit passed to SetMember is 1024.
            set { ConfigParameter.SetMember(ref _transactionCommandFailure, value, 1024, RandomizeTransactionCommandFailureKey); }
        }

        /// <summary>
        /// Handle the transaction command failure of subsequent steps
        /// </summary>
        [DataMember]
        public string TransactionCommandFailureAny
        {
            get
            {
                string retVal = null;

                //check this override
                if (string.IsNullOrEmpty(_transactionCommandFailureOverride))
                {
                    //check this local field
                    retVal = _transactionCommandFailure;

                    if (string.IsNullOrEmpty(retVal))
                    {
                        SyntheticNodeMqttTestResultsData nextStep = _nextStep;

                        if (null != nextStep)
                            retVal = nextStep.TransactionCommandFailureAny;
                    }
                }
                else
                {
                    retVal = _transactionCommandFailureOverride;
                }

                return retVal;
            }
            // The setter does nothing, so values assigned to this serialized member are dropped.
            set
            {
            }
        }
        #region TransactionStepIndex[byte]

        /// <summary>
        /// Transaction Step index.
        /// </summary>
        public byte TransactionStepIndex
        {
            get
            {
                // Zero-based position in the chain. This is the number of steps before this one,
                // found by walking _prevStep back to the root.
                byte index = 0;

                var prevStep = _prevStep;
                while (null != prevStep)
                {
                    index++;
                    prevStep = prevStep._prevStep;
                }
                return index;
            }
        }
        #endregion

        /// <summary>
        /// Retrieves the version of the data.
        /// </summary>
        public byte VersionMqtt
        {
            get { return _versionMqtt; }
            private set { _versionMqtt = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueMqtt); }
        }

        /// <summary>
        /// Retrieves/Sets the version of the data for unit test !
        /// WARNING: Should always be used for unit test writing!
        /// </summary>
        public byte VersionMqttForUnitTest
        {
            get { return _versionMqtt; }
            set { _versionMqtt = value; }
        }

        #region BaseSyntheticNodeTestResultsData Implementation
        /// <summary>
        /// Returns the address of the test.
        /// </summary>
        public override IPAddress Address
        {
            get { return _mqttData.Address; }
        }
        /// <summary>
        /// Returns the total byte length for the page.
        /// </summary>
        public override long? ByteLengthPage
        {
            get { return _mqttData.SubscribeSize; }
        }
        /// <summary>
        /// Returns the total byte length for the page transaction.
        /// </summary>
        public override long? ByteLengthPageTransaction
        {
            get
            {
                var length = ByteLengthPage;
                if (null != _nextStep)
                {
                    var nextLength = _nextStep.ByteLengthPageTransaction;
                    // A missing size in a later step is skipped, not treated as zero. A missing
                    // size here becomes 0 only when a later step has a size. For example, null
                    // here with 100 and 50 later gives 150.
                    if (null != nextLength) length = length.GetValueOrDefault() + nextLength.Value;
                }
                return length;
            }
        }
        /// <summary>
        /// Returns the total byte length for the sending of data.
        /// </summary>
        public override int? ByteLengthSend
        {
            get { return _mqttData.PublishSize; }
        }
        /// <summary>
        /// Returns the byte length for the sending of data in the transaction.
        /// </summary>
        public override int? ByteLengthSendTransaction
        {
            get
            {
                var length = ByteLengthSend;
                if (null != _nextStep)
                {
                    var nextLength = _nextStep.ByteLengthSendTransaction;
                    // Same null handling as the page length. A later step with a null size adds
                    // nothing, and this step counts as 0 only when something follows.
                    if (null != nextLength) length = length.GetValueOrDefault() + nextLength.Value;
                }
                return length;
            }
        }
        /// <summary>
        /// Retrieves the total byte length loaded page data.
        /// </summary>
        public override long ByteLengthTotalPageWithoutLoadCheck
        {
            get { return ByteLengthPage.GetValueOrDefault(); }
        }

        /// <summary>
        /// Returns the SyntheticNode component's specific content data.
        /// </summary>
        public override object ContentData
        {
            get { return _mqttData.ServerData; }
        }
        #region CountTransactionVerifyFailures[byte]

        /// <summary>
        /// Returns the count of the verification failures found in transaction.
        /// </summary>
        public byte CountTransactionVerifyFailures
        {
            get { return (byte)(null != _listTransactionVerifyFailures ? _listTransactionVerifyFailures.Count : 0); }
        }

        /// <summary>
        /// Return the count of the failures in whole transaction.
        /// </summary>
        public byte CountTransactionVerifyFailuresTransaction
        {
            get
            {
                var count = CountTransactionVerifyFailures;
                // A byte sum, so it wraps past 255. The per-step limit of 3 and the 64-step limit
                // keep real chains below that.
                if (null != _nextStep) count += _nextStep.CountTransactionVerifyFailuresTransaction;
                return count;
            }
        }
        #endregion

        /// <summary>
        /// Sizes the internal dictionary according to the needs based on the members.
        /// </summary>
        public override int DictionaryCapacity
        {
            get
            {
                // Fixed capacity for the dictionary used during JSON/BSON writing. It presumably
                // covers the base entries plus the keys added here, so adding keys may mean
                // raising it.
                return 47;
            }
        }
        /// <summary>
        /// Return the error code of the test.
        /// </summary>
        public override int ErrorCode
        {
            get { return _mqttData.ErrorCode; }
        }
        /// <summary>
        /// Return the error code of the subsequent steps.
        /// </summary>
        public override int ErrorCodeTransaction
        {
            get
            {
                var errorCode = ErrorCode;
                // The first non-zero error code down the chain wins, so an error in step one hides
                // any error in a later step. All the ...Transaction failure checks are built on
                // this value.
                if ((0 == errorCode) && (null != _nextStep)) errorCode = _nextStep.ErrorCodeTransaction;
                return errorCode;
            }
        }
        /// <summary>
        /// Return, if the web test had an authentication failure.
        /// </summary>
        public bool HasAuthenticationFailure
        {
            get { return _mqttData.HasAuthenticationFailure; }
        }
        /// <summary>
        /// Return, if the web test had a connection failure.
        /// </summary>
        public override bool HasConnectionFailure
        {
            get { return _mqttData.HasConnectionFailure; }
        }
        /// <summary>
        /// Return, if the web test had a connection failure in transaction.
        /// </summary>
        public override bool HasConnectionFailureTransaction
        {
            get { return MqttData.IsErrorConnection(ErrorCodeTransaction); }
        }
        /// <summary>
        /// Return, if the web test had a dns failure.
        /// </summary>
        public override bool HasDnsFailure
        {
            get { return _mqttData.HasDnsFailure; }
        }
        /// <summary>
        /// Return, if the web test had a dns failure in transaction.
        /// </summary>
        public override bool HasDnsFailureTransaction
        {
            get { return MqttData.IsErrorDns(ErrorCodeTransaction); }
        }
        /// <summary>
        /// Return, if the web test had an error.
        /// </summary>
        public override bool HasError
        {
            get { return _mqttData.HasError; }
        }
        /// <summary>
        /// Return, if the web test had an error in the transaction.
        /// </summary>
        public override bool HasErrorTransaction
        {
            get { return 0 != ErrorCodeTransaction; }
        }
        /// <summary>
        /// Return, if the synthetic node transaction test had a page content failure.
        /// </summary>
        public override bool HasPageContentFailure
        {
            get { return _mqttData.HasPageContentFailure; }
        }
        /// <summary>
        /// Return, if the web test had an response code failure in transaction.
        /// </summary>
        public override bool HasPageContentFailureTransaction
        {
            get { return MqttData.IsErrorPageContent(ErrorCodeTransaction); }
        }
        /// <summary>
        /// Return, if the web test had a timeout failure.
        /// </summary>
        public override bool HasTimeoutFailure
        {
            get { return _mqttData.HasTimeoutFailure; }
        }
        /// <summary>
        /// Return, if the web test had a timeout failure in transaction.
        /// </summary>
        public override bool HasTimeoutFailureTransaction
        {
            get { return MqttData.IsErrorTimeout(ErrorCodeTransaction); }
        }
        /// <summary>
        /// Return, if the web test had a transaction failure.
        /// </summary>
        public override bool HasTransactionFailure
        {
            get { return _mqttData.HasTransactionFailure; }
        }
        /// <summary>
        /// Return, if the web test had a transaction failure in transaction.
        /// </summary>
        public override bool HasTransactionFailureTransaction
        {
            get { return MqttData.IsErrorTransaction(ErrorCodeTransaction); }
        }
        /// <summary>
        /// Returns the host (The server this test connected to...)
        /// </summary>
        public override String Host
        {
            get { return _mqttData.Host; }
        }
        /// <summary>
        /// Returns the name of the metric being tested.
        /// </summary>
        public override String Name
        {
            get { return _mqttData.Name; }
        }
        /// <summary>
        /// Returns the next step for this class that implements 
        /// <seealso cref="ITestResultsStepData"/>
        /// </summary>
        public ITestResultsStepData NextStepData
        {
            get { return _nextStep; }
        }
        /// <summary>
        /// Return the wait response time in mSec of the SN test.
        /// </summary>
        public override int? ResponseTimeMSecAuthentication
        {
            get { return _mqttData.AuthenticationTimeMSecNormalized; }
        }
        /// <summary>
        /// Return the connect response time in mSec of the SN test.
        /// </summary>
        public override int ResponseTimeMSecConnect
        {
            get { return _mqttData.ConnectTimeMSecNormalized.GetValueOrDefault(); }
        }
        /// <summary>
        /// Return the connect response time in mSec of the SN test in a transaction.
        /// </summary>
        public override int ResponseTimeMSecConnectTransaction
        {
            get
            {
                var time = ResponseTimeMSecConnect;
                // Steps with no connect time add 0, because GetValueOrDefault is used per step.
                if (null != _nextStep) time += _nextStep.ResponseTimeMSecConnectTransaction;
                return time;
            }
        }
        /// <summary>
        /// Return the dns response time in mSec of the SN test.
        /// </summary>
        public override int ResponseTimeMSecDns
        {
            get { return _mqttData.DnsTimeMSecNormalized.GetValueOrDefault(); }
        }
        /// <summary>
        /// Return the dns transaction response time in mSec of the SN test combined with all the next steps.
        /// </summary>
        public override int ResponseTimeMSecDnsTransaction
        {
            get
            {
                var time = ResponseTimeMSecDns;
                if (null != _nextStep) time += _nextStep.ResponseTimeMSecDnsTransaction;
                return time;
            }
        }
        /// <summary>
        /// Return the duration of the response in mSec.
        /// </summary>
        public int? ResponseTimeMSecResponse
        {
            get { return _mqttData.ResponseTimeMSecNormalized; }
        }
        /// <summary>
        /// Return the send response time in mSec of the SN test.
        /// </summary>
        public override int ResponseTimeMSecSend
        {
            get { return _mqttData.SendTimeMSecNormalized.GetValueOrDefault(); }
        }
        /// <summary>
        /// Return the send response transaction time in mSec of the SN test including all the steps.
        /// </summary>
        public override int ResponseTimeMSecSendTransaction
        {
            get
            {
                var time = ResponseTimeMSecSend;
                if (null != _nextStep) time += _nextStep.ResponseTimeMSecSendTransaction;
                return time;
            }
        }
        /// <summary>
        /// Return the load response time in mSec of the SN test.
        /// </summary>
        public override int ResponseTimeMSecLoad
        {
            get { return _mqttData.ReceiveTimeMSecNormalized.GetValueOrDefault(); }
        }
        /// <summary>
        /// Return the load response transaction time in mSec of the SN test including all the steps.
        /// </summary>
        public override int ResponseTimeMSecLoadTransaction
        {
            get
            {
                var time = ResponseTimeMSecLoad;
                if (null != _nextStep) time += _nextStep.ResponseTimeMSecLoadTransaction;
                return time;
            }
        }
        /// <summary>
        /// Return the SSL response time in mSec of the SN test.
        /// </summary>
        public override int ResponseTimeMSecSsl
        {
            get { return _mqttData.SslTimeMSecNormalized.GetValueOrDefault(); }
        }
        /// <summary>
        /// Return the SSL response transaction time in mSec of the SN test including all the steps.
        /// </summary>
        public override int ResponseTimeMSecSslTransaction
        {
            get
            {
                var time = ResponseTimeMSecSsl;
                if (null != _nextStep) time += _nextStep.ResponseTimeMSecSslTransaction;
                return time;
            }
        }
        /// <summary>
        /// Return the total time mSec of all transaction steps.
        /// </summary>
        public override int TotalTimeMSecTransaction
        {
            get
            {
                var time = TotalTimeMSec;
                if (null != _nextStep) time += _nextStep.TotalTimeMSecTransaction;
                return time;
            }
        }
        /// <summary>
        /// Return the total time mSec of all transaction steps for logging.
        /// If not reported, should return calculated value
        /// </summary>
        public override int TotalTimeMSecTransactionLogable
        {
            // The total is always calculated here, because no separately reported value exists for
            // this type.
            get { return TotalTimeMSecTransaction; }
        }
        #region ITestResultsStepData Members
        public SyntheticNodeMqttTestResultsData PreviousStep
        {
            get { return _prevStep; }
        }

        /// <summary>
        /// Return the transaction command failure.
        /// </summary>
        [IgnoreDataMember]
        public string TransactionCommandFailureOverride
        {
            get { return _transactionCommandFailureOverride; }
            set { _transactionCommandFailureOverride = value; }
        }


        #endregion
        #endregion

        #region ICloneable Implementation
        public SyntheticNodeMqttTestResultsData()
            : base()
        {
        }

        public SyntheticNodeMqttTestResultsData(bool applySyntheticNodeMachineName)
            : base(applySyntheticNodeMachineName)
        {
        }
        #endregion

        public SyntheticNodeMqttTestResultsData(SyntheticNodeMqttTestResultsData copyFrom)
            : base(copyFrom)
        {
            _versionMqtt = copyFrom._versionMqtt;
            _mqttData = new MqttData(copyFrom._mqttData);
            // Assigned through the property, so the copy goes through SetMember again.
            TransactionCommandFailure = copyFrom.TransactionCommandFailure;
            _listTransactionVerifyFailures = (null == copyFrom._listTransactionVerifyFailures) ? null : new List<String>(copyFrom._listTransactionVerifyFailures);
            _stepName = copyFrom._stepName;
            // Deep copy of the rest of the chain. Assigning through NextStep links the copied
            // next step back to this one. _transactionCommandFailureOverride is not copied.
            NextStep = (null == copyFrom._nextStep) ? null : new SyntheticNodeMqttTestResultsData(copyFrom._nextStep);
        }

        public SyntheticNodeMqttTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, MqttData mqttData)
            : base(copyFrom, true, false)
        {
            Mqtt = mqttData;
        }

        /// <summary>
        /// Writes all the randomize parameters relative to this class.
        /// </summary>
        /// <param name="version">The version to use.</param>
        /// <param name="parameters">A dictionary containing the parameters to Randomize with.</param>
        /// <returns>The actual parameters used when writing the instance.</returns>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(byte version,
                                                                                   IDictionary<String, RandomizeParameter> parameters)
        {
            // Base parameters are always taken at version 2, whatever version is asked for. Only
            // the Mqtt version follows the argument.
            IDictionary<String, RandomizeParameter> paramsRetVal = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(2, parameters);

            return RandomizeUtility.GetVersionParameters(version,
                                                         paramsRetVal,
                                                         CurrentVersionValueMqtt,
                                                         RandomizeVersionMqttKey);
        }
        #region ICloneable Implementation
        public override object Clone()
        {
            return new SyntheticNodeMqttTestResultsData(this);
        }
        #endregion

        /// <summary>
        /// Write binary method.
        /// </summary>
        /// <param name="writer">The writer to write to.</param>
        public override void Write(BinaryWriter writer)
        {
            byte version = Version;
            writer.Write(version);

            // Data from version 2 upward is written with format argument 4, and older data with 3.
            // Read must take the same version byte first.
            JsonObject.WriteBson(this, writer, true, version > 1 ? (byte)4 : (byte)3); 
        }

        /// <summary>
        /// Read binary method.
        /// </summary>
        /// <param name="reader">The reader to read from.</param>
        public override void Read(BinaryReader reader)
        {
            // The version byte has to be read before the BSON body, mirroring Write.
            Version = reader.ReadByte();

            JsonObject.ReadBson(this, reader, true); 
        }

        #region Protected Methods
        /// <summary>
        /// Write the data used by json/ bson writing.
        /// </summary>
        /// <param name="writer">The writer to write to.</param>
        /// <remarks>Should not be overriden by derived classes, which should override the GetMonitorContent method)</remarks>
        public override void Write(IDictionary<String, JsonObject> writer)
        {
            base.Write(writer);

            JsonSerializationBuilder serializeObject = new JsonSerializationBuilder(writer);
            serializeObject
                .AddEntry(JsonKeyVersionMqtt, _versionMqtt, (byte)1)
                .AddEntry(JsonKeyMqttData, _mqttData)
                .AddEntry(JsonKeyStepName, _stepName)
                .AddEntry(JsonKeyTransactionCommandFaliure, _transactionCommandFailure);

            byte countTransactionVerifyFailures = CountTransactionVerifyFailures;
            // The "TVF" key is left out when there are no failures. Read then leaves the list
            // null, so an empty list and null round-trip the same.
            if (0 < countTransactionVerifyFailures)
                serializeObject.AddEntry(JsonKeyTransactionVerifyFailures, _listTransactionVerifyFailures);

            if (null != _nextStep) serializeObject.AddEntry(JsonKeyNextStep, _nextStep);
        }

        /// <summary>
        /// Read the data used by json/ bson writing.
        /// </summary>
        /// <param name="reader">The reader to read from.</param>
        /// <remarks>Should not be overriden by derived classes, which should override the GetMonitorContent method)</remarks>
        public override void Read(IDictionary<String, JsonObject> reader)
        {
            base.Read(reader);

            JsonDeserializer deserializeObject = new JsonDeserializer(reader);
            // A missing "VMQ" means data from before this field existed, so version 1 is used.
            _versionMqtt = deserializeObject.GetByte(JsonKeyVersionMqtt, (byte)1);

            MqttData mqttData = deserializeObject.Get<MqttData>(JsonKeyMqttData);
            if (null != mqttData) _mqttData = mqttData;
            else _mqttData.Clear();

            StepName = deserializeObject.GetString(JsonKeyStepName);
            TransactionCommandFailure = deserializeObject.GetString(JsonKeyTransactionCommandFaliure);


            _listTransactionVerifyFailures = null;
            JsonObject jsonTransactionVerifyFailures = deserializeObject.GetJsonObject(JsonKeyTransactionVerifyFailures);
            if ((null != jsonTransactionVerifyFailures) && jsonTransactionVerifyFailures.IsArray)
            {
                IList<JsonObject> listJsonData = jsonTransactionVerifyFailures.ArrayObject;
                int countListData = listJsonData.Count;
                if (0 < countListData)
                {
                    _listTransactionVerifyFailures = new List<String>(countListData);
                    for (int index = 0; index < countListData; index++)
                    {
                        jsonTransactionVerifyFailures = listJsonData[index];
                        // Array items that are not strings are skipped silently. The list may then
                        // end up shorter than the array, or empty but not null.
                        if (jsonTransactionVerifyFailures.IsString)
                            _listTransactionVerifyFailures.Add(jsonTransactionVerifyFailures.StringObject);
                    }
                }
            }

            JsonObject jsonNextStep;
            if (reader.TryGetValue(JsonKeyNextStep, out jsonNextStep))
            {
                // Guards the chain length while it is still being built from nested "NS" entries.
                // A nested step is read before its back link is set, so the current nesting depth
                // is added to the count taken from the first step; once 64 steps exist, a further
                // nested step throws instead of recursing deeper.
                if (64 <= FirstStep.CountTransactionSteps + _readDepth) throw new StackOverflowException("Too many transaction steps");
                _readDepth++;
                try
                {
                    NextStep = deserializeObject.DeserializeObject<SyntheticNodeMqttTestResultsData>(jsonNextStep);
                }
                finally
                {
                    _readDepth--;
                }
            }
        }

        public override void Clear()
        {
            base.Clear();
            _mqttData.Clear();
            _stepName = null;
            // Only the forward link is dropped. The old next step keeps its _prevStep pointing
            // here.
            _nextStep = null;
            _listTransactionVerifyFailures = null;
            _transactionCommandFailure = null;
        }

        /// <summary>
        /// Test whether the current instance is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>true if the current instance is equal to the other parameter; otherwise, false.</returns>
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            var otherMqtt = other as SyntheticNodeMqttTestResultsData;
            return (null != otherMqtt) ? Equals(otherMqtt) : false;
        }

        #region IEquatable<T> Members
        public bool Equals(SyntheticNodeMqttTestResultsData other)
        {
            var countTransactionVerifyFailures = CountTransactionVerifyFailures;
            // Compares the chains recursively through _nextStep. The list is compared only when
            // the counts match and are non-zero, so a null list and an empty one count as equal.
            var retVal = base.Equals(other) && _versionMqtt.Equals(other._versionMqtt) && _mqttData.Equals(other._mqttData) &&
                ObjectUtility.Equals(_stepName, other._stepName) && ObjectUtility.Equals(_transactionCommandFailure, other._transactionCommandFailure) &&
                ObjectUtility.Equals(_nextStep, other._nextStep) &&
                countTransactionVerifyFailures.Equals(other.CountTransactionVerifyFailures) && (0 == countTransactionVerifyFailures || _listTransactionVerifyFailures.SequenceEqual(other._listTransactionVerifyFailures));
            return retVal;
        }
        #endregion
        #endregion

        #region IRandomize Implementation
        /// <summary>
        /// Randomize the contents of the instance.
        /// </summary>
        /// <param name="parameters">The parameters to randomize with.</param>
        public override void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // Goes through the validating private setter, so a random version outside the
            // supported range is handled by ValidateVersionForReading.
            VersionMqtt = RandomizeUtility.RandomByte(parameters, RandomizeVersionMqtt);
            _mqttData.Randomize(parameters);

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasStepName))
                StepName = String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                         "step-#{0}",
                                         RandomizeUtility.RandomByte(parameters, RandomizeStepNameIndex));

            // Only steps without an error get a next step. A failing step ends the chain and may
            // get a command failure text instead.
            if (!_mqttData.HasError)
            {
                // New steps stop once the chain reaches 64, which matches the limit in Read.
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextStep) && (64 > FirstStep.CountTransactionSteps))
                {
                    // Order matters: this step loses its final-step-only members before the new
                    // step is linked, and the new step then loses the primary-only members.
                    ClearNonFinalStepMembers();
                    NextStep = RandomizeUtility.RandomizeObject<SyntheticNodeMqttTestResultsData>(parameters);
                    _nextStep.ClearNonPrimaryStepMembers();
                }
            }
            else if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTransactionCommandFailure))
            {
                TransactionCommandFailure = RandomizeUtility.RandomString(parameters, RandomizeTransactionCommandFailure);
            }

            // Capped at 3 to match the per-step limit in AddTransactionVerifyFailure. The
            // chain-wide limit of 5 can still reject some of these additions.
            byte countTransactionVerifyFailures = Math.Min((byte)3, RandomizeUtility.RandomByte(parameters, RandomizeCountTransactionVerifyFailures));
            if (0 < countTransactionVerifyFailures)
            {
                _listTransactionVerifyFailures = new List<String>(countTransactionVerifyFailures);
                for (byte count = 0; count < countTransactionVerifyFailures; count++)
                {
                    AddTransactionVerifyFailure(RandomizeUtility.RandomString(parameters, RandomizeTransactionVerifyFailure), false);
                }
            }

            // Global variables are only filled for Mqtt versions below 3.
            if (3 > _versionMqtt)
            {
                RandomizeGlobalVariables(parameters);
            }
        }
        #endregion

        #region Public Methods
        #region replacement for the not C# operator of 'as'
        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            // An errored step has no response time. Without a forced value, the item's
            // UseTransactionValue decides whether later steps are summed.
            if (HasError) return null;

            int? reponseTimeMSec = null;
            bool useTransactionValue = forceTransactionValue ?? alertGroupItem.UseTransactionValue;

            if (null == alertGroupItem.MetricTypeId)
            {
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.MqttConnectTime:
                        reponseTimeMSec = _mqttData.ConnectTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.MqttDnsTime:
                        reponseTimeMSec = _mqttData.DnsTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.MqttPublishTime:
                        reponseTimeMSec = _mqttData.PublishTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.MqttResponseTime:
                        reponseTimeMSec = _mqttData.ResponseTimeMSecNormalized;
                        break;
                    case AvailableAlertSubtype.MqttSubscribeTime:
                        reponseTimeMSec = _mqttData.SubscribeTimeMSecNormalized;
                        break;
                }
            }
            else
            {
                switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value)
                {
                    case AvailablePartitionTestReportMetricType.ConnectTime:
                        reponseTimeMSec = _mqttData.ConnectTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.DnsTime:
                        reponseTimeMSec = _mqttData.DnsTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.MqttPublishTime:
                        reponseTimeMSec = _mqttData.PublishTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.ResponseTime:
                        reponseTimeMSec = _mqttData.ResponseTimeMSecNormalized;
                        break;
                    case AvailablePartitionTestReportMetricType.MqttSubscribeTime:
                        reponseTimeMSec = _mqttData.SubscribeTimeMSecNormalized;
                        break;
                }
            }

            // Metrics not handled here fall back to the base implementation.
            if (null == reponseTimeMSec)
                reponseTimeMSec = base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);

            //WARNING:: recursion
            if (useTransactionValue && (null != _nextStep))
            {
                int? nextResponseTimeMSec = _nextStep.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
                // Transaction value: each step's time is added in turn. If any later step returns
                // null, for example because it had an error, the whole result becomes null and no
                // partial sum is kept.
                if (null != nextResponseTimeMSec)
                    reponseTimeMSec = (null != reponseTimeMSec) ? reponseTimeMSec + nextResponseTimeMSec : nextResponseTimeMSec;
                else
                    reponseTimeMSec = null;
            }

            return reponseTimeMSec;
        }
        #endregion

        public override BaseSyntheticNodeRawData CreateRawData()
        {
            return new SyntheticNodeMqttRawData();
        }

        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            AvailableSyntheticErrorType errorType = AvailableSyntheticErrorType.Unknown;

            // Zero means no error and gives Unknown. The checks run in a fixed order, and the
            // first match wins. Any non-zero code matching none of them counts as a transaction
            // error.
            if (0 != errorCode)
            {
                if (MqttData.IsErrorDns(errorCode)) errorType = AvailableSyntheticErrorType.Dns;
                else if (MqttData.IsErrorConnection(errorCode)) errorType = AvailableSyntheticErrorType.Connection;
                else if (MqttData.IsErrorTimeout(errorCode)) errorType = AvailableSyntheticErrorType.TimeOut;
                else if (MqttData.IsErrorPageContent(errorCode)) errorType = AvailableSyntheticErrorType.PageContent;
                else errorType = AvailableSyntheticErrorType.Transaction;
            }

            return errorType;
        }

        public override void ValidateVersion()
        {
            base.ValidateVersion();

            //
            //  Validate version ranges
            //
            BinaryFileUtility.ValidateVersion(this, "VersionMqtt", VersionMqtt, CurrentVersionValueMqtt);

            _mqttData?.ValidateVersion();
            _nextStep?.ValidateVersion();
        }
        #endregion

        #region Protected Methods
        protected override void GetMonitorContent(HtmlWriter writer)
        {
            // default(MonitorFormat) is used for both the Mqtt section and the nested next step.
            var format = default(MonitorFormat);

            base.GetMonitorContent(writer);
            writer.TableKeyValueRecord("Mqtt", MonitorQuerySingleton.GetMonitorHeaderContentFooter<MqttData>(format, _mqttData));
            if (null != _stepName) writer.TableKeyValueRecord("Step-Name", _stepName);
            if (null != _nextStep) writer.TableKeyValueRecord("Next-Step", _nextStep.GetMonitorContent(format));

            if (!String.IsNullOrEmpty(_transactionCommandFailure)) writer.TableKeyValueRecord("Transaction-Command-Failure", _transactionCommandFailure);
            else if (!String.IsNullOrEmpty(TransactionCommandFailureAny)) writer.TableKeyValueRecord("Transaction-Command-Failure-Any", TransactionCommandFailureAny);

            byte countTransactionVerifyFailures = CountTransactionVerifyFailures;
            if (0 < countTransactionVerifyFailures)
            {
                writer.Tr().Td("Transaction-Verify-Failures").Td();
                for (byte index = 0; index < countTransactionVerifyFailures; index++)
                {
                    if (0 < index) writer.Br();
                    writer.Append(_listTransactionVerifyFailures[index]);
                }
                writer.TdEnd().TrEnd();
            }
        }

        /// <summary>
        /// This method validates if the page failure alert condition has been met by the current result object
        /// The check is based on the error state of the Mqtt data of the current object.
        /// </summary>
        /// <param name="alertGroupItem">The alert group item specifying the parameters of the alert</param>
        /// <param name="errorCode">The synthetic transaction result error code</param>
        /// <param name="errorValue">The error value producing the alert</param>
        /// <param name="transactionStepIndex">Which step in the transaction caused the page failure</param>
        /// <returns></returns>
        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref String errorValue, ref byte transactionStepIndex, ref String transactionStepName)
        {
            // The error code is written to the ref parameter only when an alert is raised. Other
            // ref parameters keep the caller's values.
            bool retVal = (_mqttData.HasError && (!IsErrorIgnorable(alertGroupItem)));

            //special case, usually not to handled by caller
            if (retVal)
                errorCode = (ushort)_mqttData.ErrorCode;

            return retVal;
        }

        /// <summary>
        /// This method validates if the alert condition 'ContentMatch' has been met by the current result object
        /// The check is based on the ContentMatchCritical or ContentMatchNonCritical of the current object.
        /// </summary>
        /// <param name="alertGroupItem">The alert group item specifying the parameters of the alert</param>
        /// <param name="docSource">The content to check</param>
        /// <param name="isCritical">Whether the match is critical</param>
        /// <param name="errorValue">The error value producing the alert</param>
        /// <returns></returns>
        protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref String errorValue)
        {
            bool retVal = false;

            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.MqttSubscribe:
                case AvailableAlertSubtype.MqttPunishSend:
                    retVal = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
                    // When the alert item asks for it, a content match is not reported as a match.
                    // The Mqtt error code is set to 53 instead, so the result shows up as a page
                    // failure.
                    if (retVal && alertGroupItem.DoTreatAsPageFailure)
                    {
                        retVal = false;
                        _mqttData.ErrorCode = 53;
                    }
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// This method overrides the base class one like this:
        /// an address failure of the Mqtt address subtype is turned into a page failure when the alert asks for it
        /// </summary>
        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex)
        {
            //base check will check if the Address address type is matching
            var retVal = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
            // An Mqtt address failure with DoTreatAsPageFailure is not reported as an address
            // alert. Error code 58 is set on the Mqtt data instead, so the failure surfaces
            // through the page failure path.
            if (retVal)
            {
                //NOTE: BaseSynthetic returns address failure eitherway,
                //we return page failure instead
                if (alertGroupItem.DoTreatAsPageFailure)
                {
                    switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                    {
                        case AvailableAlertSubtype.MqttAddressFailure:
                            retVal = false;
                            _mqttData.ErrorCode = 58;
                            break;
                    }
                }
            }

            return retVal;
        }
        #endregion Protected Methods

        #region Public Methods
        public bool AddTransactionVerifyFailure(String failure, bool isFromJsonRead = false)
        {
            // Null or empty failures are never stored and report false to the caller.
            if (String.IsNullOrEmpty(failure)) return false;
            // Failures are cut to 255 characters, so a 300-character message keeps only its first
            // 255.
            if (255 < failure.Length) failure = failure.Substring(0, 255);
            if (null == _listTransactionVerifyFailures) _listTransactionVerifyFailures = new List<String>();
            // A step keeps at most 3 verify failures. Outside a JSON read, a failure is also
            // rejected once the whole chain, counted from the first step, already holds 5 or more.
            // So with two steps holding 3 and 2, a third step can add nothing. Reads from JSON
            // skip only the chain-wide limit.
            bool added = ((3 > _listTransactionVerifyFailures.Count) && (isFromJsonRead || (5 > FirstStep.CountTransactionVerifyFailuresTransaction)));
            if (added) _listTransactionVerifyFailures.Add(failure);

            return added;
        }
        #endregion
    }
}
