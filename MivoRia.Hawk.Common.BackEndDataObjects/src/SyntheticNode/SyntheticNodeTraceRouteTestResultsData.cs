/*
 * Holds the result of one trace-route test run by a synthetic node, wrapping a TraceRouteData
 * object that most error, address and host properties read through. Persistence uses a versioned
 * binary Write/Read pair, where the trace-route version byte decides whether the debug-on-error
 * flag follows the trace data; the type is also marked for DataContract and protobuf
 * serialization. Alert methods work either on the whole trace or on single hops picked by
 * GetPingByStepFilter from the alert's filter, and derive availability, response time, address,
 * ASN and distinct-path values from those hops' PingData. Randomize and GetVersionParameters build
 * per-version test instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;

using ProtoBuf;

using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	[Serializable]
	[DataContract]
	[ProtoContract]
	public class SyntheticNodeTraceRouteTestResultsData : PrimaryBaseSyntheticNodeTestResultsData, IEquatable<SyntheticNodeTraceRouteTestResultsData>, ITraceRouteData
	{
		/// <summary>
		/// Latest layout of the trace-route section; streams at version 2 or above carry the
		/// debug-on-error flag after the trace data, version 1 streams end right after the trace.
		/// </summary>
		public const byte CurrentVersionValueTraceRoute = 2;

		/// <summary>
		/// Set from TraceRouteData.IsFromDebugOnFailure by the capture constructor, and written to
		/// the binary stream only for version 2 and above.
		/// </summary>
		private bool _isDebugOnErrorData;

		#region DataMember Properties
		[ProtoMember(1)]
		public byte VersionTraceRoute
		{
			get { return _versionTraceRoute; }
			// The stored value is whatever BaseVersionedData.ValidateVersionForReading returns for
			// the incoming byte checked against CurrentVersionValueTraceRoute; the unit-test
			// property below writes the field with no such call.
			set { _versionTraceRoute = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueTraceRoute); }
		}

		// only for Unit Test
		public byte VersionTraceRouteForUnitTest
		{
			get { return _versionTraceRoute; }
			// Assigns the field directly, so tests and the copy constructor can set a version the
			// validating setter would not pass through unchanged.
			set { _versionTraceRoute = value; }
		}

		public byte CountHops
		{
			// Reads through to the wrapped trace, which stays non-null because the field starts
			// with an instance and the TraceRoute setter ignores null.
			get { return _traceRouteData.CountHops; }
		}

		[DataMember]
		[ProtoMember(2,IsRequired = false)]

		public bool IsDebugOnErrorData
		{
			get { return _isDebugOnErrorData; }
			set { _isDebugOnErrorData = value; }
		}

		public PingData LastHop
		{
			get { return _traceRouteData.LastHop; }
		}

		public override IPAddress Address
		{
			get { return _traceRouteData.Address; }
		}

		public override int ErrorCode
		{
			// The trace-route error enum is cast to int so the base class handles it like the
			// error codes of other test types.
			get { return (int)_traceRouteData.ErrorCode; }
		}

		public override bool HasDnsFailure
		{
			get { return _traceRouteData.HasDnsFailure; }
		}

		public override bool HasError
		{
			get { return _traceRouteData.HasError; }
		}

		public override bool HasObjectContentSystemFailure
		{
			get { return _traceRouteData.HasObjectContentSystemFailure; }
		}

		public override bool HasPageContentFailure
		{
			get { return _traceRouteData.HasPageContentFailure; }
		}

		public override bool HasTimeoutFailure
		{
			get { return _traceRouteData.HasTimeoutFailure; }
		}

		public override string Host
		{
			get { return _traceRouteData.Host; }
		}

		public override string Name
		{
			// Name returns the trace's Host, the same value as the Host property.
			get { return _traceRouteData.Host; }
		}


		[DataMember]
		[ProtoMember(3,IsRequired = false)]

		public TraceRouteData TraceRoute
		{
			get { return _traceRouteData; }
			// Null is ignored so _traceRouteData keeps an instance; the pass-through getters,
			// Write, Read and Clear dereference it without checks.
			set { if (value != null) { _traceRouteData = value; } }
		}
		#endregion

		private byte _versionTraceRoute = CurrentVersionValueTraceRoute;
		/// <summary>
		/// Starts with an empty trace so an instance built by the default constructor can be read
		/// into or cleared at once.
		/// </summary>
		private TraceRouteData _traceRouteData = new TraceRouteData();

		#region Constructors
		public SyntheticNodeTraceRouteTestResultsData()
		{
		}

		public SyntheticNodeTraceRouteTestResultsData(Boolean applySyntheticNodeMachineName)
			: base(applySyntheticNodeMachineName)
		{
		}

		// This is the copy constructor
		public SyntheticNodeTraceRouteTestResultsData(SyntheticNodeTraceRouteTestResultsData copyFrom)
			: base((PrimaryBaseSyntheticNodeTestResultsData)copyFrom)
		{
			// Goes through the unchecked property so the copy keeps the source's version byte
			// exactly.
			VersionTraceRouteForUnitTest = copyFrom.VersionTraceRouteForUnitTest;
			IsDebugOnErrorData = copyFrom.IsDebugOnErrorData;
			// Deep copy of the trace, so changes to the copy's hops do not reach the source.
			_traceRouteData = new TraceRouteData(copyFrom._traceRouteData);
		}

		// This constructor is used by the Capture Server and is used to convert from the updated primary data to the Reports Data
		public SyntheticNodeTraceRouteTestResultsData(
			PrimaryBaseSyntheticNodeTestResultsData copyFrom,
			TraceRouteData traceRouteData
			)
			: base(copyFrom, true, false)
		{
			// The record's total time is taken from the trace span rather than from copyFrom.
			TotalTimeMSec = traceRouteData.SpanMSec;

			// Use a shallow copy
			_traceRouteData = traceRouteData;
			// Must follow the assignment above only in the sense that both come from the same
			// trace; the flag decides nothing until Write, where version 2 or above stores it.
			IsDebugOnErrorData = traceRouteData.IsFromDebugOnFailure;

			// Copied into a new HashSet so the two records do not share one set; a null source
			// leaves the base value as set by the base constructor.
			IEnumerable<Int16> setInternetServices = copyFrom.SetInternetServicesUsed;
			if (setInternetServices != null)
				{ SetInternetServicesUsed = new HashSet<Int16>(setInternetServices); }

			// Only the stack-map services tied to this trace's destination address are carried
			// over, looked up on copyFrom by that address.
			IEnumerable<Int32> setService = copyFrom.GetStackMapServicesForAdditionalMonitor(traceRouteData.Address);
			if (setService != null)
				{ SetStackMapServicesUsed = new HashSet<Int32>(setService); }
		}
		#endregion

		#region Randomization
		/// <summary>
		/// The default candidate list holds only CurrentVersionValueTraceRoute.
		/// </summary>
		static readonly RandomizeParameter RandomizeVersionTraceRoute = new RandomizeParameter(RandomizeVersionTraceRouteKey, new long[] { CurrentVersionValueTraceRoute });
		/// <summary>
		/// Candidates for the boolean flag are three 0 entries and one 1 entry.
		/// </summary>
		static readonly RandomizeParameter RandomizeIsDebugOnErrorData = new RandomizeParameter(RandomizeIsDebugOnErrorDataKey, new long[] { 0, 0, 0, 1 });
		
		// Key used to override properties in the Randomize dictionary
		public const string RandomizeVersionTraceRouteKey = "SyntheticNodeTraceRouteTestResultsData.Version";
		public const string RandomizeIsDebugOnErrorDataKey = "SyntheticNodeTraceRouteTestResultsData.IsDebugOnError";

		public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version, IDictionary<String, RandomizeParameter> parameters)
		{
			// Base parameters are always built for base layout 17, whatever version is passed;
			// RandomizeUtility then sets the trace-route version entry from the requested version.
			IDictionary<String, RandomizeParameter> dictionary = PrimaryBaseSyntheticNodeTestResultsData.GetVersionParameters(17, parameters);
			return RandomizeUtility.GetVersionParameters(version, dictionary, CurrentVersionValueTraceRoute, RandomizeVersionTraceRouteKey);
		}
		#endregion

		public override Object Clone()
		{
			// Goes through the copy constructor, so the clone owns a separate TraceRouteData.
			return new SyntheticNodeTraceRouteTestResultsData(this);
		}

		// Not strict overrides
		public override void Write(BinaryWriter writer)
		{
			// Base fields come first; Read consumes them in the same order, so the two sequences
			// must change together.
			base.Write(writer);

			// The version field is passed by ref, so ValidateVersionForWriting may update
			// _versionTraceRoute before the byte is written; the check below then uses the updated
			// value.
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionTraceRoute, CurrentVersionValueTraceRoute));
			_traceRouteData.Write(writer);
			// The flag is written only for version 2 and above, mirroring the condition in Read; a
			// version 1 record writes nothing after the trace data.
			if (1 < _versionTraceRoute)
			{
				writer.Write(_isDebugOnErrorData);
			}
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			// Stored raw, not through the validating property, because it only has to steer the
			// flag check below.
			_versionTraceRoute = reader.ReadByte();
			((BaseVersionedData)_traceRouteData).Read(reader);
			// For version 1 data no flag byte exists, and _isDebugOnErrorData keeps the value it
			// had before Read.
			if (1 < _versionTraceRoute)
			{
				_isDebugOnErrorData = reader.ReadBoolean();
			}
		}

		// Strict override
		public override void Clear()
		{
			base.Clear();
			// The trace is cleared in place, so the same instance stays referenced by the field.
			_traceRouteData.Clear();
			IsDebugOnErrorData = false;
		}

		// Strict override
		public override Boolean Equals(PrimaryBaseSyntheticNodeTestResultsData other)
		{
			bool isEqual = false;

			// A null argument or a record of another subclass compares unequal.
			SyntheticNodeTraceRouteTestResultsData otherData = other as SyntheticNodeTraceRouteTestResultsData;
			if (otherData != null)
			{
				isEqual = Equals(otherData);
			}

			return (isEqual);
		}

		// Strict
		public bool Equals(SyntheticNodeTraceRouteTestResultsData other)
		{
			// Equality covers the base fields, the version byte, the debug flag and the trace
			// contents; the chain stops at the first difference.
			bool isEqual = base.Equals(other) &&
				_versionTraceRoute.Equals(other._versionTraceRoute) &&
				_isDebugOnErrorData.Equals(other._isDebugOnErrorData) &&
				_traceRouteData.Equals(other._traceRouteData);

			return (isEqual);
		}

		/// <summary>
		/// Method used by automated test. Change any referenced fields to random values from the given parameters
		/// </summary>
		/// <param name="parameters">Hash of Field name and RandomizeParameter</param>
		public override void Randomize(IDictionary<String, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);

			// Goes through the validating setter, unlike the copy constructor.
			VersionTraceRoute = RandomizeUtility.RandomByte(parameters, RandomizeVersionTraceRoute);

			_traceRouteData.Randomize(parameters);
			// Reset first so a version 1 record always ends with false, matching that version 1
			// streams do not carry the flag.
			IsDebugOnErrorData = false;
			if (1 < _versionTraceRoute)
			{
				IsDebugOnErrorData = RandomizeUtility.RandomBoolean(parameters, RandomizeIsDebugOnErrorData);
			}
		}

		public override BaseSyntheticNodeRawData CreateRawData()
		{
			// Each result type supplies its matching raw data type; for trace routes it is
			// SyntheticNodeTraceRouteRawData.
			return new SyntheticNodeTraceRouteRawData();
		}

		public override AvailableSyntheticErrorType GetErrorType(int errorCode)
		{
			// A zero code maps to Undefined; any other code is tested in the order DNS, object
			// content system, page content, timeout, then falls to Other, so a code matching
			// several tests gets the first category.
			AvailableSyntheticErrorType type = AvailableSyntheticErrorType.Undefined;
			if (errorCode != 0)
			{
				if (TraceRouteData.IsErrorDns(errorCode))
				{
					type = AvailableSyntheticErrorType.Host;
				}
				else if (TraceRouteData.IsErrorObjectContentSystem(errorCode))
				{
					type = AvailableSyntheticErrorType.ObjectContentSystem;
				}
				else if (TraceRouteData.IsErrorPageContent(errorCode))
				{
					type = AvailableSyntheticErrorType.PageContent;
				}
				else if (TraceRouteData.IsErrorTimeout(errorCode))
				{
					type = AvailableSyntheticErrorType.Timeout;
				}
				else
				{
					type = AvailableSyntheticErrorType.Other;
				}
			}
			return (type);
		}

		public override void ValidateVersion()
		{
			base.ValidateVersion();

			// Checks this class's version byte, then delegates to the trace's own version check.
			BinaryFileUtility.ValidateVersion(this, "VersionTraceRoute", VersionTraceRoute, CurrentVersionValueTraceRoute);
			if (_traceRouteData != null)
			{ _traceRouteData.ValidateVersion(); }
		}

		protected override void GetMonitorContent(HtmlWriter writer)
		{
			MonitorFormat format = MonitorFormat.Full;

			base.GetMonitorContent(writer);
			// The trace is rendered in full format as one key/value row labelled Trace-Route,
			// after the base content.
			writer.TableKeyValueRecord("Trace-Route", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _traceRouteData));
		}

		protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref UInt16 errorCode, ref String errorValue, ref Byte transactionStepIndex, ref String transactionStepName)
		{
			bool isSlaViolation = false;

			// Without a step filter the whole trace's error decides; with one, only the hop found
			// by the filter decides and its FailureStatus becomes the error code. If no hop
			// matches, no violation is reported.
			if (!alertGroupItem.HasFilterTypeMatchExcludingAny)
			{
				// An error the alert marks as ignorable does not count as a violation, and
				// errorCode is then left unchanged.
				isSlaViolation = _traceRouteData.HasError && !IsErrorIgnorable(alertGroupItem);
				if (isSlaViolation)
				{
					errorCode = (UInt16)_traceRouteData.ErrorCode;
				}
			}
			else
			{
				PingData pingData = GetPingByStepFilter(alertGroupItem, ref transactionStepIndex, false);
				if (pingData != null)
				{
					isSlaViolation = pingData.HasError;
					if (isSlaViolation)
					{
						errorCode = (UInt16)pingData.FailureStatus;
					}
				}
			}
			return (isSlaViolation);
		}

		#region Alert maps
		public override Int64? GetAlertByteLength(
			FeederAlertGroupItem alertGroupItem,
			Boolean? forceTransactionValue
			)
		{
			Int64? length;

			// Alerts without a metric type use the base byte length.
			if (alertGroupItem.MetricTypeId == null)
			{
				return base.GetAlertByteLength(alertGroupItem, forceTransactionValue);
			}

			AvailablePartitionTestReportMetricType metricType = (AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value;
			switch (metricType)
			{
				// MSS and path MTU come from the trace as a whole, never from one hop; any other
				// metric falls back to the base.
				case AvailablePartitionTestReportMetricType.TraceRouteStepMss:
				{
					length = _traceRouteData.MaxSegmentSize;
					break;
				}
				case AvailablePartitionTestReportMetricType.TraceRouteStepPmtu:
				{
					length = _traceRouteData.PathMtu;
					break;
				}

				default:
				{
					length = base.GetAlertByteLength(alertGroupItem, forceTransactionValue);
					break;
				}
			}

			return (length);
		}

		public override Int32? GetAlertResponseTime(
			FeederAlertGroupItem alertGroupItem,
			Boolean? forceTransactionValue
			)
		{
			Int32? value = null;
			// A failed trace reports no response time.
			if (HasError)
			{
				return value;    // do nothing if there is an error
			}

			if (!CheckAlertResponseAllowed(alertGroupItem))
			{
				return value;    // skip it
			}

			// Selects the average round-trip time instead of the normalized span
			Boolean useRttAverage = (alertGroupItem.MetricTypeId == (Int16)AvailablePartitionTestReportMetricType.TraceRouteStepAvg);

			// Without a step filter the destination ping is used, or the hop from GetLastHop(true)
			// when the trace has no destination ping.
			if (!alertGroupItem.HasFilterTypeMatch)
			{
				PingData pingData = _traceRouteData?.DestinationPing ?? _traceRouteData?.GetLastHop(true);

				if (pingData != null)
				{
					value = useRttAverage ? pingData.RoundTripTimeMSecAvg : pingData.SpanMSecNormalized;
				}
			}
			else
			{
				Byte transactionStepIndex = 0;
				// A single-step filter looks up one hop; TransactionStepAll walks every hop
				// instead.
				if ((AvailableAlertGroupItemFilterType)alertGroupItem.FilterType != AvailableAlertGroupItemFilterType.TransactionStepAll)
				{
					// Check for individual transaction
					PingData pingData = GetPingByStepFilter(alertGroupItem, ref transactionStepIndex);
					if (pingData != null)
					{
						value = useRttAverage ? pingData.RoundTripTimeMSecAvg : pingData.SpanMSecNormalized;
					}
				}
				else
				{
					// Check for all transactions
					List<PingData> listPingReplyData = _traceRouteData.ListPingReplyData;
					// Step indexes are 1-based bytes, so at most 255 hops are examined; with 3
					// replies the loop asks for steps 1, 2 and 3.
					Byte maxTransactionStepIndex = (Byte)(Math.Min(Byte.MaxValue, listPingReplyData.Count));

					for (Int32 currentTransactionStepIndex = 1; currentTransactionStepIndex <= maxTransactionStepIndex; currentTransactionStepIndex++)
					{
						transactionStepIndex = (Byte)currentTransactionStepIndex;
						PingData pingData = GetPingByStepFilter(alertGroupItem, ref transactionStepIndex, true);
						if (pingData != null)
						{
							// If no hop triggers, the returned value is that of the last hop that
							// returned data, not the largest.
							value = useRttAverage ? pingData.RoundTripTimeMSecAvg : pingData.SpanMSecNormalized;
							// End checking for all transactions when any one is true
							if (alertGroupItem.IsValueTriggered(value.Value)) { break; }
						}
					}
				}
			}
			return (value);
		}

		/// <summary>
		/// GetAlertResponseTime returns null for any alert that fails this subtype and metric
		/// match.
		/// </summary>
		public override bool CheckAlertResponseAllowed(FeederAlertGroupItem alertGroupItem)
		{
			// Map very specific alerts
			return alertGroupItem.IsAlertSubtypeMatch(AvailableAlertSubtype.AvailabilityAndResponseTime, AvailablePartitionTestReportMetricType.TraceRouteStepTime, AvailablePartitionTestReportMetricType.TraceRouteStepFinal, AvailablePartitionTestReportMetricType.ResponseTime, AvailablePartitionTestReportMetricType.TraceRouteStepAvg);
		}

		protected override bool CheckAlertAddress(
			FeederAlertGroupItem alertGroupItem,
			ref String errorKey,
			ref String errorValue,
			ref Byte transactionStepIndex
			)
		{
			bool isAlert = false;

			// Address alerts are skipped while the trace has an error.
			if (HasError)
			{
				return isAlert;    // do nothing if there is an error
			}

			// Without a step filter the base compares the trace address; with one, only the
			// AvailabilityAndConnectionAddress subtype is checked, hop by hop, against each hop's
			// address and host name.
			if (!alertGroupItem.HasFilterTypeMatch)
			{
				isAlert = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
			}
			else
			{
				AvailableAlertSubtype alertSubtype = (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId;
				if (alertSubtype == AvailableAlertSubtype.AvailabilityAndConnectionAddress)
				{
					if ((AvailableAlertGroupItemFilterType)alertGroupItem.FilterType != AvailableAlertGroupItemFilterType.TransactionStepAll)
					{
						// Check for individual ping
						PingData pingData = GetPingByStepFilter(alertGroupItem, ref transactionStepIndex);
						if (pingData != null)
						{
							isAlert = CheckAlertAddress(alertGroupItem, pingData.Address, pingData.HostName, ref errorKey, ref errorValue);
						}
					}
					else
					{
						// Check for all pings
						List<PingData> listPingReplyData = _traceRouteData.ListPingReplyData;
						// Same 1-based, 255-capped stepping as in GetAlertResponseTime; the loop
						// stops at the first hop whose address raises the alert.
						Byte maxTransactionStepIndex = (Byte)(Math.Min(Byte.MaxValue, listPingReplyData.Count));

						for (Int32 currentTransactionStepIndex = 1; currentTransactionStepIndex <= maxTransactionStepIndex; currentTransactionStepIndex++)
						{
							transactionStepIndex = (Byte)currentTransactionStepIndex;
							PingData pingData = GetPingByStepFilter(alertGroupItem, ref transactionStepIndex, true);
							if (pingData != null)
							{
								// End checking for all transactions when any one is true
								isAlert = CheckAlertAddress(alertGroupItem, pingData.Address, pingData.HostName, ref errorKey, ref errorValue);
								if (isAlert) { break; }
							}
						}
					}
				}
			}
			// For alerts treated as page failures, a connection-address match is turned into a
			// trace error: the error code becomes Other and false is returned, so the failure is
			// recorded on the trace itself. Other subtypes keep true. This changes
			// _traceRouteData, so it shows in later HasError and ErrorCode reads.
			if (isAlert && alertGroupItem.DoTreatAsPageFailure)
			{
				isAlert = false;

				AvailableAlertSubtype alertSubtype = (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId;
				if (alertSubtype == AvailableAlertSubtype.AvailabilityAndConnectionAddress)
				{
					_traceRouteData.ErrorCode = AvailableTraceRouteErrorCode.Other;
				}
				else
				{
					isAlert = true;
				}
			}
			return (isAlert);
		}

		public override bool GetAlertAvailability(
			FeederAlertGroupItem alertGroupItem,
			Boolean? forceTransactionValue
			)
		{
			bool available = true;

			// Without a step filter the base decides; with one, the filtered hop's error decides,
			// and if no hop matches the test counts as available.
			if (!alertGroupItem.HasFilterTypeMatchExcludingAny)
			{
				available = base.GetAlertAvailability(alertGroupItem, forceTransactionValue);
			}
			else
			{
				Byte transactionStepIndex = 0;
				PingData pingData = GetPingByStepFilter(alertGroupItem, ref transactionStepIndex);
				if (pingData != null)
				{
					available = !pingData.HasError;
				}
			}
			return (available);
		}

		public override double? GetAlertPingValue(FeederAlertGroupItem alertGroupItem)
		{
			double? value = null;
			if (HasError)
			{
				return value;    // do nothing if there is an error
			}

			// Calls the base-class overload with this record's trace.
			value = GetAlertPingValue(alertGroupItem, _traceRouteData);
			return (value);
		}

		public override bool GetAlertAsn(
			FeederAlertGroupItem alertGroupItem,
			ref UInt32 countTriggers
			)
		{
			bool isAlert = false;
			if (HasError)
			{
				return isAlert;    // do nothing if there is an error
			}

			AvailableAlertSubtype alertSubtype = (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId;
			switch (alertSubtype)
			{
				case AvailableAlertSubtype.TraceRouteAsnPath:
				{
					// Alerts when the trace's ASN path string triggers the alert value; an empty
					// or null path never alerts.
					String asnPath = _traceRouteData.GetAsnPath();
					if (!String.IsNullOrEmpty(asnPath))
					{
						isAlert = alertGroupItem.IsValueTriggered(asnPath);
					}
					break;
				}

				case AvailableAlertSubtype.TraceRouteAsn:
				{
					PingData pingData = _traceRouteData.LastHop;
					if (pingData != null)
					{
						// ASN values are assigned to the last hop from the geography IP range job
						// at the current UTC time, before AsnValue is read.
						pingData.AssignAsnValues(FeederGeographyIpRangeJob.Instance, DateTime.UtcNow);
						int? asn = pingData.AsnValue;
						if (asn != null)
						{
							isAlert = alertGroupItem.IsExactValueTriggered(asn.Value.ToString(), true);
						}
					}
					break;
				}

				case AvailableAlertSubtype.TraceRouteAsnPreviousHopPath:
				{
					String asnPath = _traceRouteData.GetAsnPath();
					if (!String.IsNullOrEmpty(asnPath))
					{
						// The path is split on single spaces and the second-to-last entry is
						// matched; for "100 200 300" it checks "200", and a one-entry path never
						// alerts.
						String[] parts = asnPath.Split(' ');
						int count = parts.Length;

						if (1 < count)
						{
							isAlert = alertGroupItem.IsExactValueTriggered(parts[count - 2], true);
						}
					}
					break;
				}
			}

			if (isAlert)
			{
				// Only incremented, never reset, so a caller can total triggers across several
				// records.
				++countTriggers;
			}
			return (isAlert);
		}
		#endregion

		#region Counters
		public void GetCounters(
			IDictionary<int, bool> dictionaryAsnValues,
			IDictionary<byte, bool> dictionaryCountries,
			IDictionary<short, bool> dictionaryRegions,
			IDictionary<int, bool> dictionaryCities
			)
		{
			// Fills the caller's dictionaries from the trace's hops; this record adds nothing of
			// its own.
			_traceRouteData.GetCounters(dictionaryAsnValues, dictionaryCountries, dictionaryRegions, dictionaryCities);
		}

		/// <summary>
		/// Counts over the trace's hops: the hop count itself, or the number of distinct ASNs,
		/// cities, countries or step addresses. Alerts without a metric type map their Distinct
		/// subtype to a metric; with no hops the result is 0.
		/// </summary>
		public Int32 GetAlertPathValue(FeederAlertGroupItem alertGroupItem)
		{
			Int32 value = 0;
			List<PingData> listPingReplyData = _traceRouteData?.ListPingReplyData;
			int countPingReplys = (listPingReplyData == null ? 0 : listPingReplyData.Count);

			UniqueLongMeasurement aggregator = null;

			if (0 < countPingReplys)
			{
				Nullable<long> counter;
				PingData pingData;

				// Stays Undefined for subtypes not listed below, in which case the loop collects
				// nothing and 0 is returned.
				AvailablePartitionTestReportMetricType metricType = AvailablePartitionTestReportMetricType.Undefined;
				if (alertGroupItem.MetricTypeId != null)
				{
					metricType = (AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value;
				}
				else
				{
					switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
					{
						case AvailableAlertSubtype.TraceRouteDistinctAsn:
						{
							metricType = AvailablePartitionTestReportMetricType.TraceRouteAsn;
							break;
						}
						case AvailableAlertSubtype.TraceRouteDistinctCity:
						{
							metricType = AvailablePartitionTestReportMetricType.TraceRouteCity;
							break;
						}
						case AvailableAlertSubtype.TraceRouteDistinctCountry:
						{
							metricType = AvailablePartitionTestReportMetricType.TraceRouteCountry;
							break;
						}
						case AvailableAlertSubtype.TraceRouteDistinct:
						{
							metricType = AvailablePartitionTestReportMetricType.TraceRouteHopCount;
							break;
						}
					}
				}

				if (metricType == AvailablePartitionTestReportMetricType.TraceRouteHopCount)
				{
					value = countPingReplys;
				}
				else
				{
					for (int i = 0; i < countPingReplys; i++)
					{
						pingData = listPingReplyData[i];
						counter = null;

						switch (metricType)
						{
							case AvailablePartitionTestReportMetricType.TraceRouteAsn:
							{
								counter = pingData.AsnValue;
								break;
							}
							case AvailablePartitionTestReportMetricType.TraceRouteCity:
							{
								counter = pingData.CityId;
								break;
							}
							case AvailablePartitionTestReportMetricType.TraceRouteCountry:
							{
								counter = pingData.CountryId;
								// A country id of 0 is treated as unknown and not counted.
								if (counter == 0L)
									counter = null;
								break;
							}
							case AvailablePartitionTestReportMetricType.TraceRouteStepAddress:
							{
								if (pingData.AddressStruct != null)
								{
									// Addresses are counted by a 64-bit hash, so two addresses
									// with the same hash count once.
									counter = pingData.AddressStruct.Value.GetIPAddressAsHash64();
								}
								break;
							}
						}
						if (counter != null)
						{
							if (aggregator == null)
							{
								// Created on the first non-null value, so a trace with no usable
								// values keeps the result at 0.
								aggregator = new UniqueLongMeasurement(11);
							}
							aggregator.Aggregate(counter.Value);
						}
					}

					if (aggregator != null)
					{
						// The distinct count is clamped to Int16.MaxValue, 32767, before being
						// returned as Int32.
						value = (Int16)(Math.Min(Int16.MaxValue, aggregator.Counter));
					}
				}
			}
			return (value);
		}
		#endregion

		#region Helpers
		private PingData GetPingByStepFilter(
			FeederAlertGroupItem alertGroupItem,
			ref Byte transactionStepIndex,
			Boolean useTransactionStepIndex = false
			)
		{
			// Forwards to the base-class overload with this record's trace.
			return GetPingByStepFilter(alertGroupItem, _traceRouteData, ref transactionStepIndex, useTransactionStepIndex);
		}
		#endregion
	}
}
