/*
 * Checks single alert group items against values measured by a synthetic test, and turns
 * multi-step transaction results and multi-level DNS traces into linked chains of raw data. It
 * also writes and reads the class fields as a versioned binary stream and as a JSON dictionary.
 * Each alert check returns false unless the item is a value trigger. Otherwise it asks the data,
 * or a specific subclass of it, for a value and lets the item decide whether that value triggers
 * and whether it is critical. Binary Write and Read must stay mirrored field by field, because
 * each version only appends fields inside its own nested branch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
	/// <summary>Encapsulates the primary test results from a synthetic test.</summary>
	public abstract partial class PrimaryBaseSyntheticNodeTestResultsData
		: BaseVersionedData, IComparable<PrimaryBaseSyntheticNodeTestResultsData>, IDataValidator,
			IEquatable<PrimaryBaseSyntheticNodeTestResultsData>, IIsSsl, IKey, IRandomize, ITestResultsGlobalVariableData,
			ITestResultsData, IResultsData, IBinaryReaderWriter, IJsonReaderWriterDictionary, IMonitorContent, ICloneable,
			IVersionValidator, IWifiData {

		/// <summary>
		/// The request count is copied into triggerValue before the threshold test, so the caller
		/// gets the value even when nothing triggers. If a triggered item must be treated as a page
		/// failure and the data is a BaseSyntheticNodeTestResultsData, the two request subtypes
		/// record an error code on the final waterfall metric and report no alert. Any other
		/// subtype stays triggered. For data of another type, the triggered result is returned
		/// unchanged.
		/// </summary>
		protected static bool CheckAlertRequests(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref bool isCritical, ref float triggerValue) {
			if (alertGroupItem.AlertTriggerTypeId != (byte) AvailableAlertTriggerType.Value) return false;
			bool isTriggered = false;
			int? value = data.GetAlertRequestsValue(alertGroupItem);
			if (value != null) {
				triggerValue = value.Value;
				isTriggered = alertGroupItem.IsValueTriggered(triggerValue, ref isCritical);
				if (isTriggered && alertGroupItem.DoTreatAsPageFailure) {
					BaseSyntheticNodeTestResultsData bsntrd = data as BaseSyntheticNodeTestResultsData;
					if (bsntrd != null) {
						SyntheticNodeWaterfallMetric wmetric = bsntrd.PageMetric.GetFinalMetric();
						// The result is reset here, so only the default branch restores a
						// triggered alert. The known subtypes show up as a page error code
						// instead.
						isTriggered = false;
						switch (alertGroupItem.AlertSubtypeId) {
							case (byte) AvailableAlertSubtype.HttpRequestsBeyondThreshold: {
								wmetric.ErrorCode = (int) HawkErrorCode.SyntheticTransaction_RequestsThresholdTriggered;
								break;
							}
							case (byte) AvailableAlertSubtype.HttpRequestsQuota:
								wmetric.ErrorCode = (int) HawkErrorCode.SyntheticTransaction_QuotaTriggered;
								break;
							default:
								isTriggered       = true;
								break;
						}
					}
				}
			}
			return isTriggered;
		}

		/// <summary>
		/// Unlike the request check, triggerValue is written only when the item triggers. The
		/// double value is first clamped into float range by ConvertToAlertTriggerValue, so a huge
		/// content-zone value cannot turn into infinity.
		/// </summary>
		protected static bool CheckAlertContentZone(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref bool isCritical, ref float triggerValue) {
			if (alertGroupItem.AlertTriggerTypeId != (byte) AvailableAlertTriggerType.Value) return false;
			bool isTriggered = false;
			double? value = data.GetAlertContentZoneValue(alertGroupItem);
			if (value != null) {
				double tmpValue = value.Value;
				isTriggered = alertGroupItem.IsValueTriggered(tmpValue, ref isCritical);
				if (isTriggered) triggerValue = ConvertToAlertTriggerValue(tmpValue);
			}
			return isTriggered;
		}

		/// <summary>
		/// Only DNS trace results can trigger this check. The item test is delegated to that
		/// subclass, and transactionStepIndex is passed by reference so the subclass can report
		/// which step it matched.
		/// </summary>
		private static bool CheckAlertDns(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref byte transactionStepIndex) {
			if (alertGroupItem.AlertTriggerTypeId != (byte) AvailableAlertTriggerType.Value) return false;
			SyntheticNodeDnsTraceTestResultsData sndt = data as SyntheticNodeDnsTraceTestResultsData;
			if (sndt == null) return false;
			return sndt.CheckAlertDns(alertGroupItem, ref transactionStepIndex);
		}

		/// <summary>
		/// Only trace-route results can trigger this check. As in CheckAlertRequests, triggerValue
		/// takes the path value before the threshold test, so it is set whenever a value exists.
		/// </summary>
		protected static bool CheckAlertPath(FeederAlertGroupItem alertGroupItem, PrimaryBaseSyntheticNodeTestResultsData data, ref bool isCritical, ref float triggerValue) {
			if (alertGroupItem.AlertTriggerTypeId != (byte) AvailableAlertTriggerType.Value) return false;
			SyntheticNodeTraceRouteTestResultsData sntrt = data as SyntheticNodeTraceRouteTestResultsData;
			if (sntrt == null) return false;
			bool isTriggered = false;
			int? value       = sntrt.GetAlertPathValue(alertGroupItem);
			if (value != null) {
				triggerValue = value.Value;
				isTriggered  = alertGroupItem.IsValueTriggered(triggerValue, ref isCritical);
			}
			return isTriggered;
		}

		#region Static methods

		/// <summary>
		/// Picks the chain builder by monitor type. Transactional monitors get one raw data item
		/// per step, and SyntheticDNS gets one per trace level. Any other monitor type leaves
		/// rawData as it is.
		/// </summary>
		private static void AggregateNextSteps(
				AvailableMonitorType monitorType,
				PrimaryBaseSyntheticNodeTestResultsData primarySnData,
				BaseSyntheticNodeRawData rawData,
				SyntheticNodeMonitorRawData monitorRawData,
				SyntheticNodeSummaryDataSettings settings) {
			if (monitorType.IsSyntheticTransactionalMonitorType()) {
				AggregateNextSteps(primarySnData, rawData, monitorRawData, settings);
			} else if (monitorType == AvailableMonitorType.SyntheticDNS) {
				AggregateNextStepsDnsExperience(primarySnData, rawData, settings);
			}
		}

		/// <summary>
		/// Walks the result steps through NextStepData, starting with primarySnData itself. For
		/// each step it builds and finalizes a raw data item and hangs it on the previous raw
		/// item's NextStepData. So the caller's rawData becomes the head of the chain and must
		/// implement ISyntheticTestRawStepData.
		/// </summary>
		private static void AggregateNextSteps(
				PrimaryBaseSyntheticNodeTestResultsData primarySnData,
				BaseSyntheticNodeRawData rawData,
				SyntheticNodeMonitorRawData monitorRawData,
				SyntheticNodeSummaryDataSettings settings) {
			// when transaction; continue until no more transaction steps
			ITestResultsStepData stepData = primarySnData as ITestResultsStepData;
			if (stepData == null) return;
			ISyntheticTestRawStepData rawStepData = rawData as ISyntheticTestRawStepData;
			// update previous raw data
			if (1 < stepData.CountTransactionSteps) {
				ISyntheticTestRawStepData nextRawStepData;
				while (stepData != null) {
					PrimaryBaseSyntheticNodeTestResultsData tmpPrimarySnData = (PrimaryBaseSyntheticNodeTestResultsData) stepData;
					// Each step builds its own raw object through CreateRawData, so its subclass
					// decides the concrete raw type. The summary settings are applied before
					// Update, so they are already in place while the step values are taken over.
					rawData = tmpPrimarySnData.CreateRawData();
					if (settings != null) rawData.AssignSummaryDataSettings(settings);
					nextRawStepData = rawData as ISyntheticTestRawStepData;
					// A raw type without step support ends the chain at the last linked item
					// rather than throwing.
					if (nextRawStepData == null) break;
					rawData.Update(tmpPrimarySnData, false);
					rawData.MonitorRawData = monitorRawData;
					// Each item is bound to the shared monitor raw data and finalized before it is
					// linked, so every item in the chain is complete when it is reached.
					rawData.FinalizeRawData();
					rawStepData.NextStepData = nextRawStepData;
					rawStepData              = nextRawStepData;
					stepData                 = stepData.NextStepData;
				}
			}
			else if (rawStepData != null) {
				rawStepData.StepName = stepData.StepName;
			}
		}

		/// <summary>
		/// Creates one raw item per DNS trace level and links the items through NextLevelRawData,
		/// starting from the caller's rawData. It then follows LastLevelCNameDnsTrace to append the
		/// levels of each CNAME follow-up trace. Every raw item is created from the primary DNS
		/// trace result, and only the level passed to Update differs.
		/// </summary>
		private static void AggregateNextStepsDnsExperience(
				PrimaryBaseSyntheticNodeTestResultsData primarySnData,
				BaseSyntheticNodeRawData rawData,
				SyntheticNodeSummaryDataSettings settings) {
			// when multiple DNS trace level; continue until no more levels
			SyntheticNodeDnsTraceTestResultsData primaryDnsTraceData = primarySnData as SyntheticNodeDnsTraceTestResultsData;
			if (primaryDnsTraceData == null) return;
			DnsTraceData dnsTraceData = primaryDnsTraceData.DnsTrace;
			// Because && binds tighter than ||, the method returns for a missing trace, or for a
			// trace with at most one level and no CNAME follow-up. One level plus a CNAME trace
			// still builds a chain.
			if (dnsTraceData == null || 1 >= dnsTraceData.CountLevels && dnsTraceData.LastLevelCNameDnsTrace == null) return;
			// update previous raw data
			SyntheticNodeDnsTraceRawData nextRawData;
			SyntheticNodeDnsTraceRawData rawDataDnsTraceData = rawData as SyntheticNodeDnsTraceRawData;
			while (dnsTraceData != null) {
				List<DnsTraceDataLevel> listLevels = dnsTraceData.ListLevels;
				// Only the last level of each trace gets the whole trace object. With c = 3,
				// levels 0 and 1 get null and level 2 gets dnsTraceData.
				for (int c = listLevels.Count, i = 0; i < c; i++) {
					DnsTraceDataLevel level = listLevels[i];
					rawData = primaryDnsTraceData.CreateRawData();
					if (settings != null) rawData.AssignSummaryDataSettings(settings);
					nextRawData = rawData as SyntheticNodeDnsTraceRawData;
					// This break leaves only the level loop. The outer loop still moves on to the
					// CNAME trace.
					if (nextRawData == null) break;
					nextRawData.Update(level, i >= c - 1 ? dnsTraceData : null);
					rawDataDnsTraceData.NextLevelRawData = nextRawData;
					rawDataDnsTraceData = nextRawData;
				}
				// Moves on to the CNAME follow-up trace, if there is one. The loop ends when no
				// further trace is linked.
				dnsTraceData = dnsTraceData.LastLevelCNameDnsTrace;
			}
		}

		/// <summary>
		/// Convenience overload that discards the chosen step index. It uses the item's own step
		/// index, or the last ping when the item has none.
		/// </summary>
		protected static PingData GetPingByTransactionStepIndex(FeederAlertGroupItem alertGroupItem, List<PingData> listPings, byte count) {
			byte transactionStepIndexDummy = 0;
			return GetPingByTransactionStepIndex(alertGroupItem, listPings, count, ref transactionStepIndexDummy, false);
		}

		/// <summary>
		/// The item or caller index counts from 1 and selects listPings[index - 1], and an index
		/// outside 1..count yields null. With useTransactionStepIndex set, the caller's index is
		/// used even if the item has one. Example with count = 3: item index 2 gives listPings[1],
		/// and index 0 or 4 gives null. With no index anywhere, transactionStepIndex becomes 2, a
		/// 0-based value, and listPings[2] is returned. listPings needs at least count entries.
		/// </summary>
		protected static PingData GetPingByTransactionStepIndex(FeederAlertGroupItem alertGroupItem, List<PingData> listPings, byte count, ref byte transactionStepIndex, bool useTransactionStepIndex = false) {
			if (count == 0) return null;
			PingData pingData = null;
			// check local value
			if (alertGroupItem.TransactionStepIndex.HasValue | useTransactionStepIndex) {
				if (!useTransactionStepIndex) transactionStepIndex = alertGroupItem.TransactionStepIndex.GetValueOrDefault();
				if (0 < transactionStepIndex && transactionStepIndex <= count) pingData = listPings[transactionStepIndex - 1];
			}
			else {
				transactionStepIndex = (byte) (count - 1);
				pingData             = listPings[transactionStepIndex];
			}
			return pingData;
		}

		/// <summary>
		/// Clamps to the float range before the cast, so 1e40 becomes float.MaxValue instead of
		/// positive infinity.
		/// </summary>
		private static float ConvertToAlertTriggerValue(double value) {
			return (float) Math.Min(float.MaxValue, Math.Max(float.MinValue, value));
		}

		#endregion

		#region Virtual members

		/// <summary>
		/// A result needs a positive location id, a machine name, and set report-window and actual
		/// run times. The expected run time is required only from version 2 on, so older records
		/// stay valid without it.
		/// </summary>
		public virtual bool IsDataValid() {
			return 0 < _syntheticLocationId && !string.IsNullOrEmpty(_syntheticMachineName) && !_reportWindowTime.Equals(DateTime.MinValue) &&
					!_actualRuntime.Equals(DateTime.MinValue) && (2 > Version || !_expectedRuntime.Equals(DateTime.MinValue));
		}

		/// <summary>
		/// The fixed fields are written after the base class data. Each later field sits inside the
		/// branch of the version that added it. A new field must go innermost under a new version
		/// and be read at the same place in Read, or every field after it is misread.
		/// </summary>
		public override void Write(BinaryWriter writer) {
			base.Write(writer);
			writer.Write(_totalTimeMSec);
			writer.Write(_syntheticLocationId);
			writer.WriteVarString1(_syntheticMachineName);
			writer.WriteDateTime(_reportWindowTime);
			writer.WriteDateTime(_actualRuntime);
			// dictionary of triggered alert group items since Version 1
			writer.WriteDictionary1(_dictionaryTriggeredAlertGroupItems);
			// since Version 2
			byte version = Version;
			if (2 <= version) {
				writer.WriteNullable(_expectedRuntime);
				// since Version 3
				if (3 <= version) {
					writer.WriteNullable(_groupNumber);
					// since Version 4
					if (4 <= version) {
						writer.WriteNullable(_noSqlProcessingTime);
						// since Version 5
						if (5 <= version) {
							writer.WriteObject(_jsonData);
							// since Version 6
							if (6 <= version) {
								// The global variables are written as a one-byte count followed by
								// one light record per variable. Read rebuilds the list from
								// exactly this count.
								byte count = CountGlobalVariables;
								writer.Write(count);
								if (0 < count)
									foreach (GlobalVariableData globalVariable in _listGlobalVariables)
										globalVariable.WriteLightNew(writer);
								// since Version 7
								if (7 <= version) {
									writer.WriteVarString1(_monitorVersion);
									// since Version 8
									if (8 <= version) {
										writer.WriteObject(_wifiData);
										// since Version 9
										if (9 <= version) {
											writer.WriteVarString1(_errorMessage);
											// since Version 10
											if (10 <= version) {
												writer.Write(SyntheticLocationIdSecondary);
												// since Version 11
												if (11 <= version) {
													// The capture flags take a single byte on the
													// stream, which Read casts back to the enum.
													writer.Write((byte) CaptureDataFlags);
													writer.WriteDateTime(SslCertificateValidTo);
													// since Version 12
													if (12 <= version) {
														writer.WriteVarString1(_sslCertificateIssuer);
														// since Version 13
														if (13 <= version) {
															writer.Write(NodeProcessingTimeMSec);
															writer.WriteNullable(RealTimeProcessingTime);
															// since Version 14
															if (14 <= version) {
																writer.WriteShortCollection1(_setInternetServicesUsed);
																// since Version 15
																if (15 <= version) {
																	writer.WriteVarString1(_tracingId);
																	// since Version 16
																	if (16 <= version) {
																		writer.WriteIntCollection1(SetStackMapServicesUsed);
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
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Clear runs first, so fields that an older version does not contain fall back to their
		/// defaults instead of keeping earlier values. Version is checked only after base.Read has
		/// run.
		/// </summary>
		public override void Read(BinaryReader reader) {
			Clear();
			base.Read(reader);
			TotalTimeMSec = reader.ReadInt32();
			// The primary location id is read as 16 bits, while the secondary id later on is read
			// as 32 bits. The widths must match what Write emits.
			_syntheticLocationId = reader.ReadInt16();
			reader.ReadVarString1(ref _syntheticMachineName);
			reader.ReadDateTime(ref _reportWindowTime);
			reader.ReadDateTime(ref _actualRuntime);
			// dictionary of triggered alert group items since Version 1
			reader.ReadDictionary1(ref _dictionaryTriggeredAlertGroupItems, 0);
			// since Version 2
			byte version = Version;
			if (2 <= version) {
				reader.ReadNullable(out _expectedRuntime);
				// since Version 3
				if (3 <= version) {
					reader.ReadNullable(out _groupNumber);
					// since Version 4
					if (4 <= version) {
						reader.ReadNullable(out _noSqlProcessingTime);
						// since Version 5
						if (5 <= version) {
							reader.ReadObject(ref _jsonData, false);
							// since Version 6
							if (6 <= version) {
								// The list is created only for a non-zero count. With zero
								// variables it stays null, as Clear left it.
								byte count = reader.ReadByte();
								if (0 < count) {
									_listGlobalVariables = new(count);
									for (byte i = 0; i < count; ++i) {
										GlobalVariableData globalVariable = new();
										globalVariable.ReadLightNew(reader, false);
										_listGlobalVariables.Add(globalVariable);
									}
								}
								// since Version 7
								if (7 <= version) {
									reader.ReadVarString1(ref _monitorVersion);
									// since Version 8
									if (8 <= version) {
										reader.ReadObject(ref _wifiData, false);
										// since Version 9
										if (9 <= version) {
											reader.ReadVarString1(ref _errorMessage);
											// since Version 10
											if (10 <= version) {
												SyntheticLocationIdSecondary = reader.ReadInt32();
												// since Version 11
												if (11 <= version) {
													CaptureDataFlags = (AvailableSyntheticNodeCaptureDataFlags) reader.ReadByte();
													SslCertificateValidTo = reader.ReadDateTime();
													// since Version 12
													if (12 <= version) {
														reader.ReadVarString1(ref _sslCertificateIssuer);
														// since Version 13
														if (13 <= version) {
															NodeProcessingTimeMSec = reader.ReadInt32();
															RealTimeProcessingTime = reader.ReadNullableDateTime();
															// since Version 14
															if (14 <= version) {
																// The internet services are stored as a set of
																// shorts, and from version 16 on the stack-map
																// services as a set of ints. Both match the
																// collection writers used in Write.
																_setInternetServicesUsed = reader.ReadShortHashSet1();
																// since Version 15
																if (15 <= version) {
																	reader.ReadVarString1(ref _tracingId);
																	// since Version 16
																	if (16 <= version) {
																		SetStackMapServicesUsed = reader.ReadIntHashSet1();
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
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike the binary form, every field is written whatever the Version. Some entries come
		/// from properties rather than backing fields, such as InternetServicesUsed and
		/// StackMapServicesUsed.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> writer) {
			base.Write(writer);
			JsonSerializationBuilder builder = new(writer);
			builder.AddEntry(JsonKeyTotalTimeMSec,                _totalTimeMSec)
				.AddEntry(JsonKeySyntheticLocationDestinationId,  SyntheticLocationIdSecondary)
				.AddEntry(JsonKeySyntheticLocationId,  _syntheticLocationId)
				.AddEntry(JsonKeySyntheticMachineName, _syntheticMachineName)
				.AddEntry(JsonKeyReportWindowTime,     _reportWindowTime)
				.AddEntry(JsonKeyActualRuntime,        _actualRuntime)
				.AddEntry(JsonKeyExpectedRuntime,      _expectedRuntime)
				.AddEntry(JsonKeyNodeProcessingTimeMSec, NodeProcessingTimeMSec)
				.AddEntry(JsonKeyNoSqlProcessingTime,  _noSqlProcessingTime)
				.AddEntry(JsonKeyGroupNumber,          _groupNumber)
				.AddEntry(JsonKeyTriggerAlertGroupItems, _dictionaryTriggeredAlertGroupItems)
				.AddEntry(JsonKeyJsonData,             _jsonData)
				.AddEntry(JsonKeyGlobalVariables,      _listGlobalVariables)
				.AddEntry(JsonKeyMonitorVersion,       _monitorVersion)
				.AddEntry(JsonKeyWifiData,             _wifiData)
				.AddEntry(JsonKeyErrorMessage,         _errorMessage)
				.AddEntry(JsonKeyCaptureDataFlags, (byte) CaptureDataFlags)
				.AddEntry(JsonKeySslCertificateValidTo,  SslCertificateValidTo)
				.AddEntry(JsonKeySslCertificateIssuer, _sslCertificateIssuer)
				.AddEntry(JsonKeyRealTimeProcessingTime, RealTimeProcessingTime)
				.AddEntry(JsonKeyInternetServices,     InternetServicesUsed)
				.AddEntry(JsonKeyTracingId,            _tracingId)
				.AddEntry(JsonKeyStackMapServices,     StackMapServicesUsed);
		}

		/// <summary>
		/// Every field that the JSON Write emits is reassigned here. This Read does not call Clear,
		/// because the deserializer's result replaces each value. Some values go through properties
		/// rather than fields, so any logic in those setters runs on load.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> reader) {
			base.Read(reader);
			JsonDeserializer deserializer = new(reader);
			_totalTimeMSec = deserializer.GetInt(JsonKeyTotalTimeMSec, 0);
			_syntheticLocationId = deserializer.GetShort(JsonKeySyntheticLocationId, 0);
			SyntheticLocationIdSecondary = deserializer.GetInt(JsonKeySyntheticLocationDestinationId, 0);
			SyntheticMachineName         = deserializer.GetString(JsonKeySyntheticMachineName);
			_reportWindowTime            = deserializer.GetDateTime(JsonKeyReportWindowTime);
			_actualRuntime               = deserializer.GetDateTime(JsonKeyActualRuntime);
			_expectedRuntime             = deserializer.GetDateTimeNullable(JsonKeyExpectedRuntime);
			NodeProcessingTimeMSec       = deserializer.GetInt(JsonKeyNodeProcessingTimeMSec);
			_noSqlProcessingTime         = deserializer.GetDateTimeNullable(JsonKeyNoSqlProcessingTime);
			_groupNumber                 = deserializer.GetByteNullable(JsonKeyGroupNumber);
			deserializer.GetDictionaryWithObjects(JsonKeyTriggerAlertGroupItems, out _dictionaryTriggeredAlertGroupItems, null);
			_jsonData               = deserializer.GetJsonObject(JsonKeyJsonData);
			deserializer.GetListWithObjects(JsonKeyGlobalVariables, out _listGlobalVariables);
			MonitorVersion          = deserializer.GetString(JsonKeyMonitorVersion);
			_wifiData               = deserializer.GetObject<WifiData>(JsonKeyWifiData);
			ErrorMessage            = deserializer.GetString(JsonKeyErrorMessage);
			CaptureDataFlags        = (AvailableSyntheticNodeCaptureDataFlags) deserializer.GetByte(JsonKeyCaptureDataFlags);
			SslCertificateValidTo   = deserializer.GetDateTime(JsonKeySslCertificateValidTo);
			SslCertificateIssuer    = deserializer.GetString(JsonKeySslCertificateIssuer);
			RealTimeProcessingTime  = deserializer.GetDateTimeNullable(JsonKeyRealTimeProcessingTime);
			// The service ids come in as arrays and are handed to the properties, which fill the
			// sets used by the binary form.
			short[] internetServicesUsed;
			deserializer.GetArray(JsonKeyInternetServices, out internetServicesUsed);
			InternetServicesUsed = internetServicesUsed;
			TracingId = deserializer.GetString(JsonKeyTracingId);
			int[] stackMapServicesUsed;
			deserializer.GetArray(JsonKeyStackMapServices, out stackMapServicesUsed);
			StackMapServicesUsed = stackMapServicesUsed;
		}

		/// <summary>
		/// The triggered alert dictionary is emptied in place rather than set to null, so an
		/// existing instance is kept. Every other field goes back to null, zero or
		/// DateTime.MinValue. IsDataValid counts those values as missing.
		/// </summary>
		public virtual void Clear() {
			_totalTimeMSec = 0;
			_syntheticLocationId       = 0;
			SyntheticLocationIdSecondary = 0;
			_syntheticMachineName      = null;
			_reportWindowTime          = DateTime.MinValue;
			_actualRuntime             = DateTime.MinValue;
			_expectedRuntime           = null;
			NodeProcessingTimeMSec     = 0;
			_noSqlProcessingTime       = null;
			_groupNumber               = null;
			_jsonData                  = null;
			_jsonDataString            = null;
			_monitorVersion            = null;
			_wifiData                  = null;
			_errorMessage              = null;
			CaptureDataFlags           = 0;
			_sslCertificateIssuer      = null;
			SslCertificateValidTo      = DateTime.MinValue;
			RealTimeProcessingTime        = null;
			_dictionaryTriggeredAlertGroupItems?.Clear();
			_listGlobalVariables          = null;
			_setInternetServicesUsed   = null;
			_tracingId                    = null;
			StackMapServicesUsed       = null;
		}

		/// <summary>
		/// The format argument is not used, and the content is always built as HTML. The overload
		/// writes the rows, and the table is closed here before the text is returned.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format) {
			HtmlWriter sb = new HtmlWriter();
			GetMonitorContent(sb);
			sb.TableEnd();
			return sb.ToString();
		}

		#endregion

		#region IComparable<PrimaryBaseSyntheticNodeTestResultsData> members

		/// <summary>
		/// Orders only by report window time. Results from the same window compare as equal here,
		/// so callers that need a full order use CompareToBeyondReportWindowTime.
		/// </summary>
		public int CompareTo(PrimaryBaseSyntheticNodeTestResultsData other) {
			return _reportWindowTime.CompareTo(other._reportWindowTime);
		}

		/// <summary>
		/// Tie-breaker that ignores the report window. It compares actual run time first, then the
		/// primary location id, then the secondary location id. Zero means all three match.
		/// </summary>
		public virtual int CompareToBeyondReportWindowTime(PrimaryBaseSyntheticNodeTestResultsData other) {
			int tmp = _actualRuntime.CompareTo(other._actualRuntime);
			if (0 == tmp) {
				tmp = _syntheticLocationId.CompareTo(other._syntheticLocationId);
				if (0 == tmp) tmp = SyntheticLocationIdSecondary.CompareTo(other.SyntheticLocationIdSecondary);
			}
			return tmp;
		}

		#endregion
	}
}
