/*
 * Turns stored synthetic test results into linked raw-data records, picks ping entries by
 * transaction step, checks that results are complete, and moves the results to and from binary and
 * JSON dictionary forms. The aggregation methods take a caller-supplied raw record as the head and
 * append freshly created records to it, one per transaction step or per DNS trace level. Binary
 * Write and Read must keep the same field order, because every Version threshold appends fields to
 * the end of the stream. Read calls Clear first, so fields not present in an older version keep
 * their cleared defaults. The JSON form uses short keys with fixed defaults and has no version
 * gates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	public abstract partial class PrimaryBaseSyntheticNodeTestResultsData : BaseVersionedData, IComparable<PrimaryBaseSyntheticNodeTestResultsData>, IDataValidator, IEquatable<PrimaryBaseSyntheticNodeTestResultsData>, IIsSsl, IKey, IRandomize, ITestResultsGlobalVariableData, ITestResultsData, IResultsData, IBinaryReaderWriter, IBinaryReader, IBinaryWriter, IJsonReaderWriterDictionary, IJsonReaderDictionary, IJsonWriterDictionary, IMonitorContent, ICloneable, IVersionValidator, IWifiData
	{
		/// <summary>
		/// Transactional monitor types go to step-chain aggregation and DNSExperience goes to DNS
		/// trace level aggregation; any other monitor type leaves the raw data untouched.
		/// </summary>
		private static void AggregateNextSteps(AvailableMonitorType monitorType, PrimaryBaseSyntheticNodeTestResultsData primarySnData, BaseSyntheticNodeRawData rawData, SyntheticNodeMonitorRawData monitorRawData, SyntheticNodeSummaryDataSettings settings)
		{
			if (SyntheticUtility.IsSyntheticTransactionalMonitorType(monitorType))
			{
				AggregateNextSteps(primarySnData, rawData, monitorRawData, settings);
			}
			else if (monitorType == AvailableMonitorType.DNSExperience)
			{
				AggregateNextStepsDnsExperience(primarySnData, rawData, settings);
			}
		}

		private static void AggregateNextSteps(PrimaryBaseSyntheticNodeTestResultsData primarySnData, BaseSyntheticNodeRawData rawData, SyntheticNodeMonitorRawData monitorRawData, SyntheticNodeSummaryDataSettings settings)
		{
			// Only results that carry step data can be chained; otherwise the caller's raw record
			// is left as it is.
			ITestResultsStepData testResultsSnStepDataNext = primarySnData as ITestResultsStepData;
			if (testResultsSnStepDataNext == null)
			{
				return;
			}
			// The caller's raw record is the head of the chain, and each new step record is linked
			// after it.
			ISyntheticTestRawStepData syntheticTestRawStepDataNext = rawData as ISyntheticTestRawStepData;
			// With zero or one transaction step no chain is built; the head only takes over the
			// step name.
			if (1 >= testResultsSnStepDataNext.CountTransactionSteps)
			{
				if (syntheticTestRawStepDataNext != null)
				{
					syntheticTestRawStepDataNext.StepName = testResultsSnStepDataNext.StepName;
				}
				return;
			}
			// The walk starts with primarySnData itself, so the first appended record describes
			// that result, and it follows NextStepData until that becomes null.
			while (testResultsSnStepDataNext != null)
			{
				// Each step result in the NextStepData chain must be this class, because the cast
				// throws otherwise.
				PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResultsData = (PrimaryBaseSyntheticNodeTestResultsData)testResultsSnStepDataNext;
				// Every step gets its own fresh raw record, configured with the same settings and
				// the same shared monitorRawData before FinalizeRawData runs.
				rawData = primaryBaseSyntheticNodeTestResultsData.CreateRawData();
				if (settings != null)
				{
					rawData.AssignSummaryDataSettings(settings);
				}
				ISyntheticTestRawStepData syntheticTestRawStepData = rawData as ISyntheticTestRawStepData;
				if (syntheticTestRawStepData != null)
				{
					rawData.Update(primaryBaseSyntheticNodeTestResultsData, false);
					rawData.MonitorRawData = monitorRawData;
					rawData.FinalizeRawData();
					syntheticTestRawStepDataNext.NextStepData = syntheticTestRawStepData;
					syntheticTestRawStepDataNext = syntheticTestRawStepData;
					// The tail pointer and the result cursor advance together, so record n is
					// always built from step n.
					testResultsSnStepDataNext = testResultsSnStepDataNext.NextStepData;
					continue;
				}
				// If a created record does not support step data, the chain stops there and the
				// records built so far stay linked.
				break;
			}
		}

		private static void AggregateNextStepsDnsExperience(PrimaryBaseSyntheticNodeTestResultsData primarySnData, BaseSyntheticNodeRawData rawData, SyntheticNodeSummaryDataSettings settings)
		{
			// Only DNS trace results with their DnsTrace value are aggregated.
			if (!(primarySnData is SyntheticNodeDnsTraceTestResultsData { DnsTrace: var dnsTraceDataStepNext } syntheticNodeDnsTraceTestResultsData))
			{
				return;
			}
			// There is nothing to chain when there is no trace, or when the trace has a single
			// level and no CNAME follow-up trace.
			if (dnsTraceDataStepNext == null || (1 >= dnsTraceDataStepNext.CountLevels && dnsTraceDataStepNext.LastLevelCNameDnsTrace == null))
			{
				return;
			}
			// The caller's raw record is the head of the level chain. Its reference persists
			// across outer iterations, so levels from CNAME follow-up traces continue the same
			// chain.
			SyntheticNodeDnsTraceRawData syntheticNodeDnsTraceRawData = rawData as SyntheticNodeDnsTraceRawData;
			// The outer loop follows each CNAME follow-up trace in turn, and the inner loop emits
			// one raw record per level of the current trace.
			for (; dnsTraceDataStepNext != null; dnsTraceDataStepNext = dnsTraceDataStepNext.LastLevelCNameDnsTrace)
			{
				List<DnsTraceDataLevel> listLevels = dnsTraceDataStepNext.ListLevels;
				int count = listLevels.Count;
				for (int i = 0; i < count; i++)
				{
					DnsTraceDataLevel dnsTraceDataLevelStepNext = listLevels[i];
					// Records are always created from the top-level results object, even while
					// walking a follow-up trace.
					rawData = syntheticNodeDnsTraceTestResultsData.CreateRawData();
					if (settings != null)
					{
						rawData.AssignSummaryDataSettings(settings);
					}
					if (rawData is SyntheticNodeDnsTraceRawData syntheticNodeDnsTraceRawData2)
					{
						// Only the last level of each trace also receives the trace itself. For
						// example, with 3 levels, i = 0 and 1 pass null and i = 2 passes the
						// trace.
						syntheticNodeDnsTraceRawData2.Update(dnsTraceDataLevelStepNext, (i < count - 1) ? null : dnsTraceDataStepNext);
						syntheticNodeDnsTraceRawData.NextLevelRawData = syntheticNodeDnsTraceRawData2;
						syntheticNodeDnsTraceRawData = syntheticNodeDnsTraceRawData2;
						continue;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Convenience form for callers that do not need the resolved step index.
		/// </summary>
		protected static PingData GetPingByTransactionStepIndex(FeederAlertGroupItem alertGroupItem, List<PingData> listPings, byte count)
		{
			byte transactionStepIndex = 0;
			return GetPingByTransactionStepIndex(alertGroupItem, listPings, count, ref transactionStepIndex);
		}

		/// <summary>
		/// The step index is one-based, and count is taken as the number of usable entries in
		/// listPings. The resolved index is returned through the ref parameter.
		/// </summary>
		protected static PingData GetPingByTransactionStepIndex(FeederAlertGroupItem alertGroupItem, List<PingData> listPings, byte count, ref byte transactionStepIndex, bool useTransactionStepIndex = false)
		{
			// With no steps there is nothing to pick, so the result is null and the ref index is
			// left unchanged.
			if (count == 0)
			{
				return null;
			}
			PingData result = null;
			// The alert group item's own step index wins unless the caller asks to use the index
			// passed in by ref.
			if (alertGroupItem.TransactionStepIndex.HasValue || useTransactionStepIndex)
			{
				if (!useTransactionStepIndex)
				{
					transactionStepIndex = alertGroupItem.TransactionStepIndex.GetValueOrDefault();
				}
				// An index outside 1..count gives null. For example, with count 2, index 2 gives
				// listPings[1], while index 0 or 3 gives null.
				if (0 < transactionStepIndex && transactionStepIndex <= count)
				{
					result = listPings[transactionStepIndex - 1];
				}
			}
			else
			{
				// Without a step index the last entry is used, and the ref value then holds its
				// zero-based position. For example, count 4 sets it to 3 and returns listPings[3].
				transactionStepIndex = (byte)(count - 1);
				result = listPings[transactionStepIndex];
			}
			return result;
		}

		private static float ConvertToAlertTriggerValue(double value)
		{
			// Clamps to the float range so that a large double becomes ±float.MaxValue instead of
			// infinity when cast; NaN passes through unchanged.
			return (float)Math.Min(3.4028234663852886E+38, Math.Max(-3.4028234663852886E+38, value));
		}

		public virtual bool IsDataValid()
		{
			// A result needs a positive location id, a machine name, and both the report window
			// time and the actual runtime set away from DateTime.MinValue.
			if (0 < _syntheticLocationId && !string.IsNullOrEmpty(_syntheticMachineName) && !_reportWindowTime.Equals(DateTime.MinValue) && !_actualRuntime.Equals(DateTime.MinValue))
			{
				// From version 2 on, the expected runtime must not equal DateTime.MinValue; a null
				// expected runtime still passes, because a nullable with no value is not equal to
				// MinValue.
				if (2 <= Version)
				{
					return !_expectedRuntime.Equals(DateTime.MinValue);
				}
				return true;
			}
			return false;
		}

		public override void Write(BinaryWriter writer)
		{
			// The base fields come first, and the fields below must follow in exactly the order
			// that Read consumes them.
			base.Write(writer);
			writer.Write(_totalTimeMSec);
			writer.Write(_syntheticLocationId);
			writer.SerializeV1(_syntheticMachineName);
			writer.SerializeDateTime(_reportWindowTime);
			writer.SerializeDateTime(_actualRuntime);
			writer.SerializeDictionary(_dictionaryTriggeredAlertGroupItems);
			// Each threshold ends the stream for older versions. For example, version 5 writes
			// everything up to _jsonData and then stops.
			byte version = Version;
			if (version <= 1)
			{
				return;
			}
			writer.WriteNullable(_expectedRuntime);
			if (version <= 2)
			{
				return;
			}
			writer.SerializeNullable(_groupNumber);
			if (version <= 3)
			{
				return;
			}
			writer.WriteNullable(_noSqlProcessingTime);
			if (version <= 4)
			{
				return;
			}
			writer.Serialize(_jsonData);
			if (version <= 5)
			{
				return;
			}
			// The global variable count is written as a single byte, followed by each variable.
			byte countGlobalVariables = CountGlobalVariables;
			writer.Write(countGlobalVariables);
			if (0 < countGlobalVariables)
			{
				foreach (GlobalVariableData listGlobalVariable in _listGlobalVariables)
				{
					listGlobalVariable.WriteLightNew(writer, secure: true);
				}
			}
			if (version <= 6)
			{
				return;
			}
			writer.SerializeV1(_monitorVersion);
			// From version 8 on, each further version appends one more group, so version 16 and
			// higher also writes the stack map services set.
			if (version > 7)
			{
				writer.Serialize(_wifiData);
				if (version > 8)
				{
					writer.SerializeV1(_errorMessage);
					if (version > 9)
					{
						writer.Write(SyntheticLocationIdSecondary);
						if (version > 10)
						{
							writer.Write((byte)CaptureDataFlags);
							writer.SerializeDateTime(SslCertificateValidTo);
							if (version > 11)
							{
								writer.SerializeV1(_sslCertificateIssuer);
								if (version > 12)
								{
									writer.Write(NodeProcessingTimeMSec);
									writer.SerializeNullableDateTime(RealTimeProcessingTime);
									if (version > 13)
									{
										writer.SerializeShortHashSet(_setInternetServicesUsed);
										if (version > 14)
										{
											writer.SerializeV1(_tracingId);
											if (version > 15)
											{
												writer.SerializeIntHashSet(SetStackMapServicesUsed);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		public override void Read(BinaryReader reader)
		{
			// Clearing first means fields that an older version does not carry come out as
			// defaults rather than values left over from an earlier read.
			Clear();
			base.Read(reader);
			TotalTimeMSec = reader.ReadInt32();
			_syntheticLocationId = reader.ReadInt16();
			reader.DeserializeV1(out _syntheticMachineName);
			reader.DeserializeDateTime(out _reportWindowTime);
			reader.DeserializeDateTime(out _actualRuntime);
			reader.DeserializeDictionary(out _dictionaryTriggeredAlertGroupItems);
			// The version gates use Version as it stands after base.Read.
			byte version = Version;
			if (version <= 1)
			{
				return;
			}
			_expectedRuntime = reader.ReadDateTimeNullable();
			if (version <= 2)
			{
				return;
			}
			reader.DeserializeNullable(out _groupNumber);
			if (version <= 3)
			{
				return;
			}
			_noSqlProcessingTime = reader.ReadDateTimeNullable();
			if (version <= 4)
			{
				return;
			}
			reader.Deserialize(out _jsonData);
			if (version <= 5)
			{
				return;
			}
			// A zero count leaves the global variable list null, as Clear set it.
			byte b = reader.ReadByte();
			if (0 < b)
			{
				_listGlobalVariables = new List<GlobalVariableData>(b);
				for (byte b2 = 0; b2 < b; b2 = (byte)(b2 + 1))
				{
					GlobalVariableData globalVariableData = new GlobalVariableData();
					globalVariableData.ReadLightNew(reader, secure: false, handleDisposed: true);
					_listGlobalVariables.Add(globalVariableData);
				}
			}
			if (version <= 6)
			{
				return;
			}
			reader.DeserializeV1(out _monitorVersion);
			if (version > 7)
			{
				reader.Deserialize(out _wifiData);
				if (version > 8)
				{
					reader.DeserializeV1(out _errorMessage);
					if (version > 9)
					{
						// The secondary location id is written as an Int32 and read back with
						// ReadInt32, unlike the primary id, which is read as Int16.
						SyntheticLocationIdSecondary = reader.ReadInt32();
						if (version > 10)
						{
							CaptureDataFlags = (AvailableSyntheticNodeCaptureDataFlags)reader.ReadByte();
							SslCertificateValidTo = reader.DeserializeDateTime();
							if (version > 11)
							{
								reader.DeserializeV1(out _sslCertificateIssuer);
								if (version > 12)
								{
									NodeProcessingTimeMSec = reader.ReadInt32();
									RealTimeProcessingTime = reader.DeserializeNullableDateTime();
									if (version > 13)
									{
										_setInternetServicesUsed = reader.DeserializeShortHashSet();
										if (version > 14)
										{
											reader.DeserializeV1(out _tracingId);
											if (version > 15)
											{
												SetStackMapServicesUsed = reader.DeserializeIntHashSet();
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			base.Write(writer);
			// Each entry pairs a short key with the value and its default. The keys must match the
			// ones Read looks up.
			JsonSerializationBuilder jsonSerializationBuilder = new JsonSerializationBuilder(writer);
			jsonSerializationBuilder.AddEntry("TT", _totalTimeMSec, 0).AddEntry("SLDI", SyntheticLocationIdSecondary, 0)
				.AddEntry("SLI", _syntheticLocationId, (short)0)
				.AddEntry("SMN", _syntheticMachineName, null)
				.AddEntry("RWT", _reportWindowTime, default(DateTime))
				.AddEntry("ART", _actualRuntime, default(DateTime))
				.AddEntry("ERT", _expectedRuntime, null)
				.AddEntry("NT", NodeProcessingTimeMSec, 0)
				.AddEntry("NSPT", _noSqlProcessingTime, null)
				.AddEntry("GN", _groupNumber, null)
				.AddEntry("TAGI", _dictionaryTriggeredAlertGroupItems, null)
				.AddEntry("JS", _jsonData, null)
				.AddEntry("GV", _listGlobalVariables, null)
				.AddEntry("MV", _monitorVersion, null)
				.AddEntry("WD", _wifiData, null)
				.AddEntry("EM", _errorMessage, null)
				.AddEntry("CF", (byte)CaptureDataFlags, (byte)0)
				.AddEntry("SCV", SslCertificateValidTo, default(DateTime))
				.AddEntry("SCI", _sslCertificateIssuer, null)
				.AddEntry("RTPT", RealTimeProcessingTime, null)
				.AddEntry("IS", InternetServicesUsed, null)
				.AddEntry("TI", _tracingId, null)
				.AddEntry("SMS", StackMapServicesUsed, null);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			base.Read(reader);
			// Unlike binary Read, Clear is not called here; each missing key falls back to the
			// same default that Write declares.
			JsonDeserializer jsonDeserializer = new JsonDeserializer(reader);
			_totalTimeMSec = jsonDeserializer.GetInt("TT", 0);
			_syntheticLocationId = jsonDeserializer.GetShort("SLI", 0);
			SyntheticLocationIdSecondary = jsonDeserializer.GetInt("SLDI", 0);
			SyntheticMachineName = jsonDeserializer.GetString("SMN", null);
			_reportWindowTime = jsonDeserializer.GetDateTime("RWT", default(DateTime));
			_actualRuntime = jsonDeserializer.GetDateTime("ART", default(DateTime));
			_expectedRuntime = jsonDeserializer.GetDateTimeNullable("ERT", null);
			NodeProcessingTimeMSec = jsonDeserializer.GetInt("NT", 0);
			_noSqlProcessingTime = jsonDeserializer.GetDateTimeNullable("NSPT", null);
			_groupNumber = jsonDeserializer.GetByteNullable("GN", null);
			jsonDeserializer.GetDictionaryWithObjects("TAGI", ref _dictionaryTriggeredAlertGroupItems);
			_jsonData = jsonDeserializer.GetJsonObject("JS", null);
			jsonDeserializer.GetListWithObjects("GV", out _listGlobalVariables);
			MonitorVersion = jsonDeserializer.GetString("MV", null);
			_wifiData = jsonDeserializer.GetObject("WD", default(WifiData));
			ErrorMessage = jsonDeserializer.GetString("EM", null);
			CaptureDataFlags = (AvailableSyntheticNodeCaptureDataFlags)jsonDeserializer.GetByte("CF", 0);
			SslCertificateValidTo = jsonDeserializer.GetDateTime("SCV", default(DateTime));
			SslCertificateIssuer = jsonDeserializer.GetString("SCI", null);
			RealTimeProcessingTime = jsonDeserializer.GetDateTimeNullable("RTPT", null);
			// The sets are carried as arrays in JSON and are assigned through the array-typed
			// properties.
			jsonDeserializer.GetArray("IS", out short[] value);
			InternetServicesUsed = value;
			TracingId = jsonDeserializer.GetString("TI");
			jsonDeserializer.GetArray("SMS", out int[] value2);
			StackMapServicesUsed = value2;
		}

		public virtual void Clear()
		{
			// Resets every field to the value that Read and IsDataValid treat as unset.
			_totalTimeMSec = 0;
			_syntheticLocationId = 0;
			SyntheticLocationIdSecondary = 0;
			_syntheticMachineName = null;
			_reportWindowTime = (_actualRuntime = DateTime.MinValue);
			_expectedRuntime = null;
			NodeProcessingTimeMSec = 0;
			_noSqlProcessingTime = null;
			_groupNumber = null;
			_jsonData = null;
			_jsonDataString = null;
			_monitorVersion = null;
			_wifiData = null;
			_errorMessage = null;
			CaptureDataFlags = AvailableSyntheticNodeCaptureDataFlags.None;
			_sslCertificateIssuer = null;
			SslCertificateValidTo = DateTime.MinValue;
			RealTimeProcessingTime = null;
			// The triggered alert group dictionary is emptied in place rather than replaced, so an
			// existing instance is kept for later reads.
			_dictionaryTriggeredAlertGroupItems?.Clear();
			_listGlobalVariables = null;
			_setInternetServicesUsed = null;
			_tracingId = null;
			StackMapServicesUsed = null;
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			// The format argument is not used here; the overload writes the content, and the table
			// is closed afterwards.
			HtmlWriter rwHtml = new HtmlWriter();
			GetMonitorContent(rwHtml);
			rwHtml.TableEnd();
			return rwHtml.ToString();
		}

		public int CompareTo(PrimaryBaseSyntheticNodeTestResultsData other)
		{
			// Orders results by report window time only; other fields do not break ties here.
			return _reportWindowTime.CompareTo(other._reportWindowTime);
		}

		public virtual int CompareToBeyondReportWindowTime(PrimaryBaseSyntheticNodeTestResultsData other)
		{
			// Ties are broken in turn by actual runtime, the primary location id and the secondary
			// location id.
			int num = _actualRuntime.CompareTo(other._actualRuntime);
			if (num == 0)
			{
				num = _syntheticLocationId.CompareTo(other._syntheticLocationId);
				if (num == 0)
				{
					num = SyntheticLocationIdSecondary.CompareTo(other.SyntheticLocationIdSecondary);
				}
			}
			return num;
		}

		public virtual bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
		{
			// Scalar fields, and the counts of triggered alert items and global variables, are
			// compared first, so the item loops below only run when both sides have the same
			// counts.
			if (base.Equals(other) && _totalTimeMSec.Equals(other._totalTimeMSec) && NodeProcessingTimeMSec.Equals(other.NodeProcessingTimeMSec) && string.Equals(_syntheticMachineName, other._syntheticMachineName) && _actualRuntime.Equals(other._actualRuntime) && _reportWindowTime.Equals(other._reportWindowTime) && _expectedRuntime.Equals(other._expectedRuntime) && CountTriggeredAlertGroupItems.Equals(other.CountTriggeredAlertGroupItems) && _groupNumber.Equals(other._groupNumber) && ObjectUtility.Equals(_monitorVersion, other._monitorVersion) && ObjectUtility.Equals(_wifiData, other._wifiData) && string.Equals(_errorMessage, other._errorMessage) && _syntheticLocationId.Equals(other._syntheticLocationId) && SyntheticLocationIdSecondary.Equals(other.SyntheticLocationIdSecondary) && _noSqlProcessingTime.Equals(other._noSqlProcessingTime) && ObjectUtility.Equals(_jsonData, other._jsonData) && CaptureDataFlags.Equals(other.CaptureDataFlags) && string.Equals(_sslCertificateIssuer, other._sslCertificateIssuer) && SslCertificateValidTo.Equals(other.SslCertificateValidTo) && CountGlobalVariables.Equals(other.CountGlobalVariables) && RealTimeProcessingTime.Equals(other.RealTimeProcessingTime) && ObjectUtility.Equals(_setInternetServicesUsed, other._setInternetServicesUsed, true) && string.Equals(_tracingId, other._tracingId) && ObjectUtility.Equals(SetStackMapServicesUsed, other.SetStackMapServicesUsed, true))
			{
				bool flag = true;
				if (0 < CountTriggeredAlertGroupItems)
				{
					foreach (KeyValuePair<int, SyntheticNodeTriggeredAlertGroupItemData> dictionaryTriggeredAlertGroupItem in _dictionaryTriggeredAlertGroupItems)
					{
						// Triggered alert items are matched by key, so their order in the
						// dictionary does not matter.
						if (!other._dictionaryTriggeredAlertGroupItems.TryGetValue(dictionaryTriggeredAlertGroupItem.Key, out var value) || !dictionaryTriggeredAlertGroupItem.Value.Equals(value))
						{
							flag = false;
							break;
						}
					}
				}
				byte countGlobalVariables = CountGlobalVariables;
				if (flag && 0 < countGlobalVariables)
				{
					for (byte b = 0; b < countGlobalVariables; b = (byte)(b + 1))
					{
						// Global variables are compared by position; the equal count checked above
						// keeps the index within the other list.
						if (!_listGlobalVariables[b].Equals(other._listGlobalVariables[b]))
						{
							flag = false;
							break;
						}
					}
				}
				return flag;
			}
			return false;
		}

		public void RandomizeGlobalVariables(IDictionary<string, RandomizeParameter> parameters)
		{
			// A randomized count of zero leaves any existing global variable list unchanged.
			byte b = RandomizeUtility.RandomByte(parameters, RandomizeCountGlobalVariables);
			if (0 < b)
			{
				_listGlobalVariables = new List<GlobalVariableData>(b);
				for (byte b2 = 0; b2 < b; b2 = (byte)(b2 + 1))
				{
					// Each variable is filled through RandomizeLight with the same parameter set.
					GlobalVariableData globalVariableData = new GlobalVariableData();
					globalVariableData.RandomizeLight(parameters);
					_listGlobalVariables.Add(globalVariableData);
				}
			}
		}
	}
}
