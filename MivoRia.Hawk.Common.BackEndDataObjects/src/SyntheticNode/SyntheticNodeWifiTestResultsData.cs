using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Defines data object for Synthetic Node Device Wifi test results.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SyntheticNodeWifiTestResultsData : PrimaryBaseSyntheticNodeTestResultsData, ITestResultsStepData, IEquatable<SyntheticNodeWifiTestResultsData>
    {
        #region Constants

        /// <summary>The current supported version (min) combined ID version value for Wifi.</summary>
        public const byte CurrentVersionValueWifi = 1;

        /// <summary>The final class name of this class where typically used in log-file names.</summary>
        public new const string ClassName = "SyntheticNodeWifiTestResultsData";

        /// <summary>Randomize parameter key for member VersionWifi.</summary>
        public const string RandomizeVersionWifiKey = SyntheticNodeWifiTestResultsData.ClassName + ".Version";

        /// <summary>Randomize parameter key for RandomizeHasNextStep.</summary>
        public const string RandomizeHasNextStepKey = SyntheticNodeWifiTestResultsData.ClassName + ".HasNextStep";

        /// <summary>Randomize parameter key for RandomizeHasStepName.</summary>
        public const string RandomizeHasStepNameKey = SyntheticNodeWifiTestResultsData.ClassName + ".HasStepName";

        /// <summary>Randomize parameter key for RandomizeStepNameIndex.</summary>
        public const string RandomizeStepNameIndexKey = SyntheticNodeWifiTestResultsData.ClassName + ".StepNameIndex";

        /// <summary>
        /// The key value in a Json dictionary for property <see cref="VersionWifi" />.
        /// </summary>
        private const string JsonKeyVersionWifi = "VSW";

        /// <summary>JSON dictionary key for next step.</summary>
        private const string JsonKeyNextStep = "NS";

        /// <summary>
        /// The key value in a Json dictionary for property <see cref="StepName" />.
        /// </summary>
        private const string JsonKeyStepName = "SN";

        #endregion Constants

        #region Randomize parameters

        /// <summary>Randomize parameter for member VersionWifi.</summary>
        private static readonly RandomizeParameter RandomizeVersionWifi = (RandomizeParameter)new RandomizeParameter(RandomizeVersionWifiKey, (long)1L);

        /// <summary>Randomize parameter for member RandomizeHasNextStep.</summary>
        private static readonly RandomizeParameter RandomizeHasNextStep = (RandomizeParameter)new RandomizeParameter(SyntheticNodeWifiTestResultsData.RandomizeHasNextStepKey, (long)0L, (long)0L, (long)0L, (long)0L, (long)1L);

        /// <summary>Randomize parameter for member RandomizeHasStepName.</summary>
        private static readonly RandomizeParameter RandomizeHasStepName = (RandomizeParameter)new BooleanRandomizeParameter(SyntheticNodeWifiTestResultsData.RandomizeHasStepNameKey);

        /// <summary>Randomize parameter for member RandomizeStepNameIndex.</summary>
        private static readonly RandomizeParameter RandomizeStepNameIndex = (RandomizeParameter)new RandomizeParameter(SyntheticNodeWifiTestResultsData.RandomizeStepNameIndexKey, 1L, 20L);

        #endregion Randomize parameters

        #region Members

        /// <summary>
        /// Backing member for Version.
        /// </summary>
        private byte _versionWifi = SyntheticNodeWifiTestResultsData.CurrentVersionValueWifi;

        /// <summary>The step-name. Internal API data only.</summary>
        private string _stepName;

        /// <summary>
        /// Forward link in a singly ordered transaction chain; null on the last step.
        /// </summary>
        private SyntheticNodeWifiTestResultsData _nextStep;

        /// <summary>
        /// Back-link maintained only by the NextStep setter; null on the first step. Not a data
        /// member, so serialization rebuilds it through NextStep.
        /// </summary>
        private SyntheticNodeWifiTestResultsData _prevStep;

        /// <summary>
        /// Number of enclosing steps whose JSON next step is being read on this thread.
        /// </summary>
        [ThreadStatic]
        private static int _jsonReadDepth;

        #endregion Members

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntheticNodeWifiTestResultsData" /> class.
        /// </summary>
        public SyntheticNodeWifiTestResultsData()
        {
            Wifi = new WifiData();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntheticNodeWifiTestResultsData" /> class.
        /// </summary>
        /// <param name="applySyntheticNodeMachineName">if set to <c>true</c> it will apply the
        /// Synthetic Node Core name, otherwise it will be setup as identity name.</param>
        public SyntheticNodeWifiTestResultsData(bool applySyntheticNodeMachineName) : base(applySyntheticNodeMachineName)
        {
            Wifi = new WifiData();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyntheticNodeWifiTestResultsData" /> class.
        /// </summary>
        /// <param name="copyFrom">The copy from.</param>
        public SyntheticNodeWifiTestResultsData(SyntheticNodeWifiTestResultsData copyFrom)
            : base(copyFrom)
        {
            // The version goes through the property setter, so it is checked with
            // ValidateVersionForReading just as a freshly read value is.
            VersionWifi = copyFrom._versionWifi;
            _stepName = copyFrom._stepName;

            // The rest of the chain is copied deeply and recursively. The copy's NextStep setter
            // repoints the copied step's back-link to this new instance, so the copy never shares
            // steps with the source. Previous steps are not copied, which makes the copy the first
            // step of its own chain.
            if (copyFrom._nextStep != null)
                NextStep = new SyntheticNodeWifiTestResultsData(copyFrom._nextStep);
        }

        /// <summary>
        /// Constructor where we construct from base primary data.
        /// </summary>
        public SyntheticNodeWifiTestResultsData(PrimaryBaseSyntheticNodeTestResultsData copyFrom, WifiData wifiData) : base(copyFrom, true, true)
        {
            Wifi = new WifiData(wifiData);
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets or sets version of protocol/format for Wifi data. 
        /// </summary>
        /// <value>The version.</value>
        public byte VersionWifi
        {
            get { return _versionWifi; }
            set { _versionWifi = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueWifi); }
        }

        /// <summary>
        /// Gets number of steps in this transaction.
        /// </summary>
        /// <value>The number steps.</value>
        public byte CountTransactionSteps
        {
            get
            {
                // Counts this step plus every step after it, not the steps before it. For a chain
                // A->B->C, A gives 3 and B gives 2. The result is a byte, so it would wrap past
                // 255, which the 64-step limit keeps from happening.
                byte count = 1;
                if (_nextStep != null)
                    count += _nextStep.CountTransactionSteps;
                
                return count;
            }
        }

        /// <summary>
        /// Gets the first/primary step of this transaction.
        /// </summary>
        /// <value>The first step.</value>
        public SyntheticNodeWifiTestResultsData FirstStep
        {
            get
            {
                // Walks the back-links recursively until reaching a step with no previous step.
                if (_prevStep != null)
                    return _prevStep.FirstStep;
                return this;
            }
        }

        /// <summary>
        /// Gets the final/last step of this transaction.
        /// </summary>
        /// <value>The last step.</value>
        public SyntheticNodeWifiTestResultsData LastStep
        {
            get
            {
                SyntheticNodeWifiTestResultsData lastStep = this;
                while (lastStep._nextStep != null)
                    lastStep = lastStep._nextStep;
                return lastStep;
            }
        }

        /// <summary>
        /// Gets or sets the next step of this transaction.
        /// </summary>
        [DataMember]
        public SyntheticNodeWifiTestResultsData NextStep
        {
            get { return _nextStep; }
            set
            {
                // Assigning a step as its own next step is silently ignored, which prevents a
                // one-node cycle. Longer cycles are not detected here.
                if (!ReferenceEquals(value, this))
                {
                    // Detach the old next step first so its back-link no longer points here;
                    // otherwise two steps would both claim this one as their previous step.
                    if (_nextStep != null)
                        _nextStep._prevStep = null;

                    _nextStep = value;

                    // Keep the back-link in step with the forward link. FirstStep, PrevStep and
                    // TransactionStepIndex depend on _prevStep being correct.
                    if (_nextStep != null)
                        _nextStep._prevStep = this;
                }
            }
        }

        /// <summary>
        /// Gets the previous step of this transaction.
        /// </summary>
        public SyntheticNodeWifiTestResultsData PrevStep
        {
            get { return _prevStep; }
        }

        /// <summary>
        /// Gets 0-based step index of this transaction.
        /// </summary>
        /// <value>The index of the transaction step.</value>
        public byte TransactionStepIndex
        {
            get
            {
                // Counts the steps before this one, so the first step is 0. For A->B->C, C gives
                // 2.
                byte index = 0;
                for (SyntheticNodeWifiTestResultsData prevStep = _prevStep; prevStep != null; prevStep = prevStep._prevStep)
                    index++;

                return index;
            }
        }

        /// <summary>
        /// Gets the <see cref="System.Net.IPAddress" /> of the Wifi.
        /// </summary>
        public override IPAddress Address
        {
            // IPv4 is preferred; IPv6 is used only when no IPv4 address is set. Both may be null.
            get { return Wifi.Ip4Address ?? Wifi.Ip6Address; }
        }

        /// <summary>
        /// Gets the error code, zero if no error/success. Assumes <see cref="P:Wifi" />.
        /// </summary>
        public override int ErrorCode
        {
            get { return Wifi.ErrorCode; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has error.
        /// </summary>
        public override bool HasError
        {
            get { return Wifi.ErrorCode != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has failed due to
        /// Synthetic Node internal timeout or limits created by the test script content.
        /// </summary>
        public override bool HasObjectContentSystemFailure
        {
            // The error code is narrowed to a byte before the cast, so only its low 8 bits select
            // the wifi error code. The same narrowing is used in GetErrorType.
            get { return WifiData.IsErrorSystemLimit((AvailableWifiErrorCode)(byte)Wifi.ErrorCode); }
        }

        /// <summary>
        /// Gets the host (Wifi Mac Address) for this result.
        /// </summary>
        public override string Host
        {
            get { return Wifi.MacAddress; }
        }

        /// <summary>
        /// Gets the Wifi SSID/name.
        /// </summary>
        public override string Name
        {
            get { return Wifi.Ssid; }
        }

        /// <summary>
        /// Gets the next step of this transaction.
        /// </summary>
        public ITestResultsStepData NextStepData
        {
            get { return _nextStep; }
        }

        /// <summary>
        /// Gets or sets the step-name. Internal API data only.
        /// </summary>
        /// <value>The step name.</value>
        public string StepName
        {
            get { return _stepName; }
            // The name is prepared and then stored with a limit of 64, under a key that names this
            // member.
            set { ConfigParameter.SetMember(ref _stepName, PrepareStepName(value), 64, SyntheticNodeWifiTestResultsData.ClassName + ".StepName"); }
        }

        /// <summary>
        /// Gets the count of items in this data object.
        /// </summary>
        /// <value>The count items.</value>
        public override int CountItemsTransaction
        {
            get
            {
                // Items count only when this step is logable, but later steps are always visited
                // and can add to the total.
                int count = IsLogable ? CountItems : 0;

                if (_nextStep != null)
                    count += _nextStep.CountItemsTransaction;

                return count;
            }
        }

        /// <summary>
        /// Gets the date time runtime clock when the processing was complete
        /// of the last step of this transaction.
        /// Consider for a cluster or synthetic node, this value is what represents
        /// the absolute process runtime clock for the result, not transaction start
        /// or any other clocked time due to a packet over wire can be delayed in transit.
        /// </summary>
        /// <value>The actual runtime last step.</value>
        public override DateTime ActualRuntimeLastStep
        {
            // Uses the runtime of the final step in the chain, whichever step this is called on.
            get { return GetLastStepActualRuntimeCorrection(LastStep.ActualRuntime); }
        }

        #endregion Properties

        #region Methods
        #region Randomize
        /// <summary>
        /// Gets the version parameters dependent on a specific version.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>IDictionary&lt;System.String, RandomizeParameter&gt;.</returns>
        public new static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> ovParameters = PrimaryBaseSyntheticNodeTestResultsData.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, ovParameters, CurrentVersionValueWifi, RandomizeVersionWifiKey);
        }

        /// <summary>
        /// Creates a new instance of data as a copy of this data.
        /// </summary>
        /// <returns>data; never null.</returns>
        public override object Clone()
        {
            return new SyntheticNodeWifiTestResultsData(this);
        }
        #endregion Randomize

        #region IBinaryReaderWriter
        /// <summary>
        /// Writes out binary data.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write(BinaryWriter writer)
        {
            writer.Write(Version);
            // The version byte is written ahead of the BSON payload, and Read consumes the data in
            // the same order. Keep the two methods in step.
            this.WriteBson(writer, true, 4);
        }

        /// <summary>
        /// Reads binary data.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Read(BinaryReader reader)
        {
            Version = reader.ReadByte();
            this.ReadBson(reader, true);
        }
        #endregion IBinaryReaderWriter

        #region IJsonReaderWriterDictionary
        /// <summary>
        /// Creates a Json dictionary for this data object.
        /// </summary>
        /// <param name="writer">The Json dictionary to write within.</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);

            JsonSerializationBuilder jsonBuilder = new JsonSerializationBuilder(writer);

            // Next step is written as a nested object only when present. Its absence is what Read
            // takes to mean end of chain.
            jsonBuilder.AddEntry(SyntheticNodeWifiTestResultsData.JsonKeyStepName, _stepName);
            if (_nextStep != null)
                jsonBuilder.AddEntry(SyntheticNodeWifiTestResultsData.JsonKeyNextStep, _nextStep);
        }

        /// <summary>
        /// Reads the Json object into this data object.
        /// </summary>
        /// <param name="reader">The Json dictionary to read from.</param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);

            JsonDeserializer jsonReader = new JsonDeserializer(reader);

            // Data without a wifi version key falls back to the current version.
            _versionWifi = jsonReader.GetByte(SyntheticNodeWifiTestResultsData.JsonKeyVersionWifi, SyntheticNodeWifiTestResultsData.CurrentVersionValueWifi);
            StepName = jsonReader.GetString(SyntheticNodeWifiTestResultsData.JsonKeyStepName);

            // Setup first just to make sure its not null.
            if (Wifi == null)
                Wifi = new WifiData();

            JsonObject jsonValue;
            if (reader.TryGetValue(SyntheticNodeWifiTestResultsData.JsonKeyNextStep, out jsonValue))
            {
                // Guard before deserializing the next step: each nested step recurses through
                // Read, so the chain is capped at 64 steps counted from the first step. Exceeding
                // the cap throws rather than letting the recursion grow without limit.
                if (FirstStep.CountTransactionSteps + _jsonReadDepth >= 64)
                    throw new StackOverflowException("Too many transaction steps");

                _jsonReadDepth++;
                try
                {
                    NextStep = jsonReader.DeserializeObject<SyntheticNodeWifiTestResultsData>(jsonValue);
                }
                finally
                {
                    _jsonReadDepth--;
                }
            }
            else
            {
                // Clear an existing link when the JSON has no next step, so reading into a reused
                // instance does not keep a stale chain.
                NextStep = null;
            }
        }
        #endregion IJsonReaderWriterDictionary

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            Wifi = new WifiData();
            _stepName = null;
            // Setting through the property also clears the old next step's back-link.
            NextStep = null;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            return (other is SyntheticNodeWifiTestResultsData) && Equals((SyntheticNodeWifiTestResultsData)other);
        }

        /// <summary>
        /// Determines whether the specified <see cref="SyntheticNodeWifiTestResultsData" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(SyntheticNodeWifiTestResultsData other)
        {
            // Comparing _nextStep compares the remaining chain step by step. Previous steps are
            // not part of equality.
            bool isEqual = base.Equals(other) &&
                ObjectUtility.Equals(_versionWifi, other._versionWifi) &&
                string.Equals(_stepName, other._stepName) &&
                ObjectUtility.Equals(_nextStep, other._nextStep);
            return isEqual;
        }

        /// <summary>
        /// Randomizes all properties of this data object with random values.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // Version comes first so that any later version-dependent randomization sees the
            // chosen version.
            VersionWifi = RandomizeUtility.RandomByte(parameters, RandomizeVersionWifi);
            // The base randomization may leave Wifi null, so it is created before being
            // randomized.
            if (Wifi == null)
                Wifi = new WifiData();

            Wifi.Randomize(parameters);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasStepName))
                StepName = string.Format(CultureInfo.InvariantCulture, "step-#{0}", RandomizeUtility.RandomByte(parameters, RandomizeStepNameIndex));

            // A next step is only generated when this step has no error, so a failed step is
            // always the last one in a random chain. The 64-step cap matches the limit enforced
            // when reading JSON.
            if (!Wifi.HasError && RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextStep) &&
                 FirstStep.CountTransactionSteps < 64)
            {
                // Before linking, members that belong only to a final step are cleared from this
                // step, and members that belong only to the primary step are cleared from the new
                // next step, so the random chain has the same shape as a real transaction.
                ClearNonFinalStepMembers();
                NextStep = RandomizeUtility.RandomizeObject<SyntheticNodeWifiTestResultsData>(parameters);
                _nextStep.ClearNonPrimaryStepMembers();
            }
        }

        /// <summary>
        /// Creates an new instance of raw data, which is data that cannot change member hence we do create new.
        /// </summary>
        /// <returns>BaseSyntheticNodeRawData.</returns>
        public override BaseSyntheticNodeRawData CreateRawData()
        {
            return new SyntheticNodeWifiRawData();
        }

        /// <summary>
        /// Gets the type of the error, none, connection or content.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>A value from <see cref="AvailableSyntheticErrorType" />.</returns>
        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            AvailableSyntheticErrorType errorType = AvailableSyntheticErrorType.None;
            // An error code of zero always means None. A non-zero code that falls outside the
            // known groups is reported as Undefined, not None.
            if (errorCode != 0)
            {
                if (WifiData.IsErrorConnection((AvailableWifiErrorCode)(byte)errorCode))
                    errorType = AvailableSyntheticErrorType.Connection;
                else if (WifiData.IsErrorContent((AvailableWifiErrorCode)(byte)errorCode))
                    errorType = AvailableSyntheticErrorType.Content;
                else if (WifiData.IsErrorSystemLimit((AvailableWifiErrorCode)(byte)errorCode))
                    errorType = AvailableSyntheticErrorType.SystemLimit;
                else
                    errorType = AvailableSyntheticErrorType.Undefined;
            }

            return errorType;
        }

        /// <summary>
        /// Validates the version of saved data.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            // Validation continues down the chain, one recursion per step.
            _nextStep?.ValidateVersion();
        }

        /// <summary>
        /// Gets the writer of values (of name/value pairs).
        /// Does not write open and close table tags.
        /// </summary>
        /// <param name="writer">The HTML writer.</param>
        protected override void GetMonitorContent(HtmlWriter writer)
        {
            // Nested steps are rendered as a text record inside a single table cell, not as extra
            // table rows.
            const MonitorFormat format = MonitorFormat.TextRecord;

            base.GetMonitorContent(writer);
            if (_stepName != null)
                writer.TableKeyValueRecord("Step-Name", _stepName);
            if (_nextStep != null)
                writer.TableKeyValueRecord("Next-Step", _nextStep.GetMonitorContent(format));
        }

        /// <summary>
        /// Gets the transaction step data containing the step specified.
        /// </summary>
        /// <param name="step">The 0-based step index.</param>
        /// <returns>SyntheticNodeWifiTestResultsData.</returns>
        public SyntheticNodeWifiTestResultsData GetTransactionStep(int step)
        {
            // An index at or past the step count returns null. A negative index returns this step,
            // because the loop does not run.
            if (step >= CountTransactionSteps)
                return null;

            SyntheticNodeWifiTestResultsData value = this;
            for (int index = 0; index < step; index++)
                value = value.NextStep;

            return value;
        }

        /// <summary>
        /// Gets the wifi specific value corresponding to the given Feeder alert.
        /// It will return null if the wifi value cannot be looked up based on the alert metric type/sub-type.
        /// </summary>
        /// <param name="alert">The alert to base value look-up within data on.</param>
        /// <returns>A double precision value, possibly null.</returns>
        public double? GetAlertWifiValue(FeederAlertGroupItem alert)
        {
            double? value = null;
            // The metric type takes priority. The alert subtype is checked only when the metric
            // type is null, and unknown values of either yield null.
            switch (alert.MetricTypeId)
            {
                case (short)AvailablePartitionTestReportMetricType.SignalQuality:
                    value = Wifi.SignalQuality;
                    break;
                case (short)AvailablePartitionTestReportMetricType.SignalStrength:
                    value = Wifi.SignalStrength;
                    break;
                case null:
                    switch (alert.AlertSubtypeId)
                    {
                        case (int)AvailableAlertSubtype.WifiSignalQuality:
                            value = Wifi.SignalQuality;
                            break;
                        case (int)AvailableAlertSubtype.WifiSignalStrength:
                            value = Wifi.SignalStrength;
                            break;
                    }
                    break;
            }

            return value;
        }
        #endregion Methods
    }
}
