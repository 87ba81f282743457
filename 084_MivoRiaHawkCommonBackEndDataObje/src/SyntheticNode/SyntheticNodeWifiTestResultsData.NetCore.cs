using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

/// <summary>
/// Node level class for wifi data, with optional linked transaction steps
/// </summary>
[Serializable]
[DataContract]
public class SyntheticNodeWifiTestResultsData : PrimaryBaseSyntheticNodeTestResultsData, ITestResultsStepData, IEquatable<SyntheticNodeWifiTestResultsData>
{
	/// <summary>
	/// Version
	/// </summary>
	public const byte CurrentVersionValueWifi = 1;

	/// <summary>
	/// Class name
	/// </summary>
	public const string ClassName = "SyntheticNodeWifiTestResultsData";
	/// <summary>
	/// Randomize parameter for the version
	/// </summary>
	public const string RandomizeVersionWifiKey = ClassName + ".Version";
	private static readonly RandomizeParameter RandomizeVersionWifi = new(RandomizeVersionWifiKey, CurrentVersionValueWifi);

	/// <summary>
	/// Randomize key for has next step parameter
	/// </summary>
	public const string RandomizeHasNextStepKey = ClassName + ".HasNextStep";
	private static readonly RandomizeParameter RandomizeHasNextStep = new(RandomizeHasNextStepKey, 0, 0, 0, 0, 1);

	/// <summary>
	/// Randomize key for has step name parameter
	/// </summary>
	public const string RandomizeHasStepNameKey = ClassName + ".HasStepName";
	private static readonly RandomizeParameter RandomizeHasStepName = new BooleanRandomizeParameter(RandomizeHasStepNameKey);

	/// <summary>
	/// The key for the step name index parameter
	/// </summary>
	public const string RandomizeStepNameIndexKey = ClassName + ".StepNameIndex";
	/// <summary>
	/// These are the bounds for the n in the "step-#n" names produced by Randomize.
	/// </summary>
	private static readonly RandomizeParameter RandomizeStepNameIndex = new(RandomizeStepNameIndexKey, 1, 20);

	/// <summary>
	/// Json Key For Version
	/// </summary>
	private const string JsonKeyVersionWifi = "VSW";

	/// <summary>
	/// Json Key For Next Step
	/// </summary>
	private const string JsonKeyNextStep = "NS";

	/// <summary>
	/// Json Key For Step Name
	/// </summary>
	private const string JsonKeyStepName = "SN";

	/// <summary>
	/// Version of the Wifi Object
	/// </summary>
	private byte _versionWifi = CurrentVersionValueWifi;

	private string? _stepName;

	private SyntheticNodeWifiTestResultsData? _nextStep;
	private SyntheticNodeWifiTestResultsData? _prevStep;
	// Number of enclosing steps whose JSON next step is being read on this thread.
	[ThreadStatic]
	private static int _jsonReadDepth;
	/// <summary>
	/// Version of the Test Results Object
	/// </summary>
	public byte VersionWifi
	{
		get => _versionWifi;

		set => _versionWifi = ValidateVersionForReading(value, CurrentVersionValueWifi);
	}

	/// <summary>
	/// Count Transaction Steps
	/// </summary>
	public byte CountTransactionSteps
	{
		get
		{
			// This node counts as 1, and each following step adds its own count recursively. A
			// chain of three steps gives 3.
			byte count = 1;
			if (_nextStep is not null)
				count += _nextStep.CountTransactionSteps;
			return count;
		}
	}

	/// <summary>
	/// The first step
	/// </summary>
	public SyntheticNodeWifiTestResultsData FirstStep => (_prevStep is null) ? this : _prevStep.FirstStep;

	/// <summary>
	/// The last step
	/// </summary>
	public SyntheticNodeWifiTestResultsData LastStep
	{
		get
		{
			SyntheticNodeWifiTestResultsData current = this;
			// The last step is found with a loop rather than recursion, so chain length does not
			// affect stack depth here.
			while (current._nextStep is not null)
				current = current._nextStep;
			return current;
		}
	}

	/// <summary>
	/// The next step
	/// </summary>
	[DataMember]
	public SyntheticNodeWifiTestResultsData? NextStep
	{
		get => _nextStep;

		set
		{
			// Linking a step to itself is silently ignored, so a one-node cycle can never form
			// through this setter.
			if (value == this)
				return;
			// The old next step's back link is cleared first, so a detached step does not still
			// report this node as its PrevStep.
			if (_nextStep is not null)
				_nextStep._prevStep = null;
			_nextStep = value;
			// Setting the back link here keeps PrevStep, FirstStep and TransactionStepIndex
			// consistent with NextStep. A null value leaves this node as the last step.
			if (_nextStep is not null)
				_nextStep._prevStep = this;
		}
	}

	/// <summary>
	/// The previous step
	/// </summary>
	public SyntheticNodeWifiTestResultsData? PrevStep => _prevStep;

	/// <summary>
	/// The Transation Step Index within the current group of transaction steps - i.e. 1 based index of steps of the current part of the transaction that succeeded/failed
	/// </summary>
	public byte TransactionStepIndex
	{
		get
		{
			var index = 0;
			// This counts the steps before this one, so the first step gives 0 and the third gives
			// 2. The result is cast to a byte.
			for (SyntheticNodeWifiTestResultsData? prev = _prevStep; prev is not null; prev = prev._prevStep)
				index++;

			return (byte)index;
		}
	}

	/// <summary>
	/// The "target" of the test
	/// </summary>
	public override IPAddress? Address => Wifi.Ip4Address ?? Wifi.Ip6Address;

	/// <summary>
	/// Error code of the test
	/// </summary>
	public override int ErrorCode => Wifi.ErrorCode;

	/// <summary>
	/// If the test failed
	/// </summary>
	public override bool HasError => Wifi.ErrorCode != 0;

	/// <summary>
	/// Is there an object content system failure?
	/// </summary>
	public override bool HasObjectContentSystemFailure => WifiData.IsErrorSystemLimit((AvailableWifiErrorCode)Wifi.ErrorCode);

	/// <summary>
	/// Host - AKA target-host
	/// </summary>
	public override string? Host => Wifi.MacAddress;

	/// <summary>
	/// Name - AKA target-name
	/// </summary>
	public override string? Name => Wifi.Ssid;

	/// <summary>
	/// The next step as step data
	/// </summary>
	public ITestResultsStepData? NextStepData => _nextStep;

	/// <summary>
	/// Step name for transaction steps
	/// </summary>
	public string? StepName
	{
		get => _stepName;
		set => ConfigParameter.SetMember(ref _stepName, PrepareStepName(value), 64, ClassName + ".StepName", ConfigParameter.SetMemberOptions.None);
	}

	/// <summary>
	/// Sums the object and its data entries, as well as any forwarded transactions.
	/// </summary>
	public override int CountItemsTransaction
	{
		get
		{
			// A step that is not logable adds 0 items, but the steps after it are still summed.
			var count = IsLogable ? CountItems : 0;
			if (_nextStep is not null)
				count += _nextStep.CountItemsTransaction;
			return count;
		}
	}

	/// <summary>
	/// The actual time the last step was run
	/// </summary>
	public override DateTime ActualRuntimeLastStep => GetLastStepActualRuntimeCorrection(LastStep.ActualRuntime);

	/// <summary>
	/// Init constructor
	/// </summary>
	public SyntheticNodeWifiTestResultsData()
	{
		Wifi = new();
	}

	/// <summary>
	/// Init constructor
	/// </summary>
	public SyntheticNodeWifiTestResultsData(bool applySyntheticNodeMachineName)
		: base(applySyntheticNodeMachineName)
	{
		Wifi = new();
	}

	/// <summary>
	/// Copy constructor
	/// </summary>
	public SyntheticNodeWifiTestResultsData(SyntheticNodeWifiTestResultsData copyFrom)
		: base(copyFrom)
	{
		// The NextStep setter deep-copies the whole following chain, and each copied step's back
		// link points into the new chain. The copy itself has no PrevStep, so it becomes its own
		// FirstStep.
		VersionWifi = copyFrom._versionWifi;
		this._stepName = copyFrom._stepName;
		if (copyFrom._nextStep is not null)
			NextStep = new(copyFrom._nextStep);
	}

	/// <summary>
	/// Copy constructor
	/// </summary>
	public SyntheticNodeWifiTestResultsData(PrimaryBaseSyntheticNodeTestResultsData copyFrom, WifiData wifiData)
		: base(copyFrom, true, true)
	{
		Wifi = new(wifiData);
	}

	/// <summary>
	/// gets the RandomizeParameter dictionary
	/// </summary>
	public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
	{
		IDictionary<string, RandomizeParameter> versionParameters = PrimaryBaseSyntheticNodeTestResultsData.GetVersionParameters(version, parameters);
		return RandomizeUtility.GetVersionParameters(version, versionParameters, CurrentVersionValueWifi, RandomizeVersionWifiKey);
	}

	/// <summary>
	/// Deep Copy
	/// </summary>
	public override object Clone()
	{
		return new SyntheticNodeWifiTestResultsData(this);
	}

	/// <summary>
	/// Clear
	/// </summary>
	public override void Clear()
	{
		base.Clear();
		Wifi = new();
		_stepName = null;
		// Clearing through the setter also drops the old next step's back link to this node.
		NextStep = null;
	}

	/// <summary>
	/// Write is used to write the wifi test results to a binary writer
	/// </summary>
	public override void Write(BinaryWriter writer)
	{
		// The version byte comes before the BSON body. Read(BinaryReader) consumes it in the same
		// order.
		writer.Write(Version);
		JsonObject.WriteBson(this, writer, true, 4);
	}

	/// <summary>
	/// Read is used to get the data that was sent back to the server
	/// </summary>
	public override void Read(BinaryReader reader)
	{
		Version = reader.ReadByte();
		JsonObject.ReadBson(this, reader, true);
	}

	/// <summary>
	/// Write
	/// </summary>
	public override void Write(IDictionary<string, JsonObject> writer)
	{
		base.Write(writer);
		var jsonWriter = new JsonSerializationBuilder(writer);
		jsonWriter.AddEntry(JsonKeyStepName, _stepName);
		if (_nextStep is not null)
			jsonWriter.AddEntry(JsonKeyNextStep, _nextStep);
	}

	/// <summary>
	/// Read
	/// </summary>
	public override void Read(IDictionary<string, JsonObject> reader)
	{
		base.Read(reader);
		var jsonReader = new JsonDeserializer(reader);
		// The version is read straight into the field and skips the VersionWifi validation. A
		// missing key gives the current version.
		_versionWifi = jsonReader.GetByte(JsonKeyVersionWifi, CurrentVersionValueWifi);
		// The value goes through the setter, so it is prepared and limited to 64 characters just
		// as a direct assignment would be.
		StepName = jsonReader.GetString(JsonKeyStepName);
		// Wifi is restored here when the base read left it null, because the properties below read
		// Wifi without a null check.
		if (Wifi == null)
			Wifi = new();
		if (reader.TryGetValue(JsonKeyNextStep, out var jsonNextStep))
		{
			var firstStep = FirstStep;

			//Avoid Stack Overflow - Can't nest more than 64 levels
			if (firstStep.CountTransactionSteps + _jsonReadDepth >= 64)
				throw new StackOverflowException("Too many transaction steps");

			_jsonReadDepth++;
			try
			{
				NextStep = jsonReader.DeserializeObject<SyntheticNodeWifiTestResultsData>(jsonNextStep);
			}
			finally
			{
				_jsonReadDepth--;
			}
		}
		else
			NextStep = null;
	}

	/// <summary>
	/// Equals
	/// </summary>
	public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other) => other is SyntheticNodeWifiTestResultsData wi
			? Equals(wi)
			: false;

	/// <summary>
	/// Equals
	/// </summary>
	public bool Equals(SyntheticNodeWifiTestResultsData other)
	{
		// Equality compares this step and the whole following chain recursively. Earlier steps are
		// never compared.
		var equal = base.Equals(other)
			&& ObjectUtility.Equals(_versionWifi, other._versionWifi)
			&& string.Equals(_stepName, other._stepName)
			&& ObjectUtility.Equals(_nextStep, other._nextStep);
		return equal;
	}

	/// <summary>
	/// Randomize
	/// </summary>
	public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
	{
		base.Randomize(parameters);
		VersionWifi = RandomizeUtility.RandomByte(parameters, RandomizeVersionWifi);

		Wifi ??= new();
		Wifi.Randomize(parameters);

		if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasStepName))
			StepName = string.Format(CultureInfo.InvariantCulture, "step-#{0}", RandomizeUtility.RandomByte(parameters, RandomizeStepNameIndex));

		// Don't do steps if error - you have to know what to do once an error happens.
		if (!Wifi.HasError)
		{
			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextStep)
				&& (FirstStep.CountTransactionSteps < 64))
			{
				// This node loses its final-step-only members because it is no longer last. The
				// new step then loses the members that only the primary step keeps.
				ClearNonFinalStepMembers();
				NextStep = RandomizeUtility.RandomizeObject<SyntheticNodeWifiTestResultsData>(parameters);
				_nextStep.ClearNonPrimaryStepMembers();
			}
		}
	}

	/// <summary>
	/// Creates the corresponding data object
	/// </summary>
	public override BaseSyntheticNodeRawData CreateRawData()
	{
		return new SyntheticNodeWifiRawData();
	}

	/// <summary>
	/// Converts the AvailableWifiErrorCode to AvailableErrorType.
	/// </summary>
	public override AvailableSyntheticErrorType GetErrorType(int errorCode)
	{
		AvailableSyntheticErrorType error = AvailableSyntheticErrorType.NoError;
		// An error code of 0 always maps to NoError. For other codes the checks run in order and
		// the first match wins, so a code in two groups is classed as Connectivity.
		if (errorCode != 0)
		{
			if (WifiData.IsErrorConnection((AvailableWifiErrorCode)errorCode))
				error = AvailableSyntheticErrorType.Connectivity;
			else if (WifiData.IsErrorContent((AvailableWifiErrorCode)errorCode))
				error = AvailableSyntheticErrorType.ContentValidationFailure;
			else if (WifiData.IsErrorSystemLimit((AvailableWifiErrorCode)errorCode))
				error = AvailableSyntheticErrorType.SyntheticAgentFailureOrManualTermination;
			else
				error = AvailableSyntheticErrorType.OtherOrUnknownFailure;
		}
		return error;
	}

	/// <summary>
	/// Version Validation
	/// </summary>
	public override void ValidateVersion()
	{
		base.ValidateVersion();

		// Validation runs forward through every following step.
		_nextStep?.ValidateVersion();
	}

	///<summary>
	/// Converts the data to HTML and writes it to the given writer.
	///</summary>
	///<param name="writer">An HtmlWriter to write the representation of the data to.</param>
	protected override void GetMonitorContent(HtmlWriter writer)
	{
		MonitorFormat format = MonitorFormat.None;
		base.GetMonitorContent(writer);
		if (_stepName != null)
			writer.TableKeyValueRecord("Step-Name", _stepName);
		// The next step renders its own content, including its own next step, so the whole
		// remaining chain is nested into the output.
		if (_nextStep != null)
			writer.TableKeyValueRecord("Next-Step", ((BaseVersionedData)_nextStep).GetMonitorContent(format));
	}

	/// <summary>
	/// Gets the Transaction step in the linked list
	/// </summary>
	public SyntheticNodeWifiTestResultsData? GetTransactionStep(int step)
	{
		// The step index is zero-based, so 0 returns this node. Any value equal to or above the
		// chain length returns null.
		if (step >= CountTransactionSteps)
			return null;
		// The walk starts at this node, not at FirstStep, so indexes are relative to where the
		// call is made.
		SyntheticNodeWifiTestResultsData stepData = this;
		for (var i = 0; i < step; i++)
			stepData = stepData.NextStep;
		return stepData;
	}

	/// <summary>
	/// Returns the value for the given test alert, or null if the alert is not supported.
	/// </summary>
	public double? GetAlertWifiValue(FeederAlertGroupItem alert)
	{
		double? testValue = null;
		// When the alert has a metric type, only that type is checked and the subtype is ignored.
		// Unsupported metrics, or a missing signal value, give null.
		if (alert.MetricTypeId.HasValue)
		{
			switch ((AvailablePartitionTestReportMetricType)alert.MetricTypeId)
			{
				case AvailablePartitionTestReportMetricType.WifiSignalQuality:
					float? sq = Wifi.SignalQuality;
					testValue = (sq == null) ? null : sq.Value;
					break;
				case AvailablePartitionTestReportMetricType.WifiSignalStrength:
					int? ss = Wifi.SignalStrength;
					testValue = (ss == null) ? null : ss.Value;
					break;
			}
		}
		else
		{
			switch ((AvailableAlertSubtype)alert.AlertSubtypeId)
			{
				case AvailableAlertSubtype.WifiSignalQuality:
					float? sq = Wifi.SignalQuality;
					testValue = (sq == null) ? null : sq.Value;
					break;
				case AvailableAlertSubtype.WifiSignalStrength:
					int? ss = Wifi.SignalStrength;
					testValue = (ss == null) ? null : ss.Value;
					break;
			}
		}
		return testValue;
	}
}
