/*
 * Evaluates a test's alert group items against this result, records the ones that fire, and keeps
 * global variables and runtime fields for the result. Every CheckAlerts overload ends in the core
 * overload, which wraps the content data and calls CheckAlertsPrivate twice: first for every alert
 * type except page failure, then for page failures only. Each item must pass the storage-only
 * flag, the monitor-type mask and the step filter before its type-specific check runs. Items that
 * fire go to AddTriggeredAlertGroupItem, keyed by item id. DNS and connect/receive/first-byte
 * degradation flags build up across both passes through ref parameters.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Net;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	public abstract partial class PrimaryBaseSyntheticNodeTestResultsData
	{
		/// <summary>
		/// Runs only the page-failure check and hands back just the error code; the key, value and
		/// step outputs land in locals and are discarded. The step index starts at 0 here, while
		/// the PageFailure case in CheckAlertsPrivate may start it at 1.
		/// </summary>
		public Boolean HasPageFailure(FeederAlertGroupItem alertGroupItem, out UInt16 errorCode)
		{
			String errorKey = null;
			Byte transactionStepIndex = 0;
			String errorValue = null;

			errorCode = 0;

			return CheckAlertPageFailure(alertGroupItem, ref errorCode, ref errorKey, ref transactionStepIndex, ref errorValue);
		}

		/// <summary>
		/// Stores at most one triggered entry per alert group item id, so the first trigger wins
		/// and later triggers for the same id are ignored.
		/// </summary>
		public void AddTriggeredAlertGroupItem
			(
			Int32 alertGroupItemId, 
			Byte alertTypeId, 
			UInt16 alertSubTypeId, 
			Boolean isCritical, 
			Boolean hasTriggerValue, 
			Single triggerValue,
			UInt16 errorCode,
			String errorKey,
			String errorValue,
			HostFailureData hostFailureData,
			Byte transactionStepIndex,
			String transactionStepName = null,
			IPAddress errorAddress = null, 
			List<SyntheticNodeTriggeredAlertBottleneckData> listBottleneckData = null
			)
		{
			// The dictionary is created on first use, so results where no alert fires never
			// allocate it.
			if (_dictionaryTriggeredAlertGroupItems == null)
			{
				_dictionaryTriggeredAlertGroupItems = new Dictionary<Int32, SyntheticNodeTriggeredAlertGroupItemData>();
			}

			// Dictionary.Add throws on an existing key, so this check must cover every id already
			// stored.
			if (!IsAlertAlreadyTriggered(alertGroupItemId))
			{
				_dictionaryTriggeredAlertGroupItems.Add(alertGroupItemId, new SyntheticNodeTriggeredAlertGroupItemData(alertGroupItemId, alertTypeId, alertSubTypeId, isCritical, hasTriggerValue, triggerValue, errorCode, errorKey, errorValue, hostFailureData, transactionStepIndex, transactionStepName, errorAddress, listBottleneckData));
			}
		}

		/// <summary>
		/// Derives the monitor type from the test's bit flags and checks step 0 with content match
		/// and alert creation allowed; the degradation outputs are discarded.
		/// </summary>
		public void CheckAlerts(SyntheticNodeTest test)
		{
			AvailableMonitorType monitorType = SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(test.MonitorTypeBitFlags, false);
			Boolean hasDegradationDns, hasDegradationConnectReceiveOrFirstByte;

			CheckAlerts(test, monitorType, 0, true, true, out hasDegradationDns, out hasDegradationConnectReceiveOrFirstByte);
		}

		/// <summary>
		/// Same as the overload above, but the caller supplies the monitor type.
		/// </summary>
		public void CheckAlerts(SyntheticNodeTest test, AvailableMonitorType monitorType)
		{
			Boolean hasDegradationDns, hasDegradationConnectReceiveOrFirstByte;

			CheckAlerts(test, monitorType, 0, true, true, out hasDegradationDns, out hasDegradationConnectReceiveOrFirstByte);
		}

		/// <summary>
		/// Used per transaction step; content match and alert creation stay enabled, and the
		/// degradation flags are returned.
		/// </summary>
		public void CheckAlerts(SyntheticNodeTest test, AvailableMonitorType monitorType, Byte transactionStepIndex, out Boolean hasDegradationDns, out Boolean hasDegradationConnectReceiveOrFirstByte)
		{
			CheckAlerts(test, monitorType, transactionStepIndex, true, true, out hasDegradationDns, out hasDegradationConnectReceiveOrFirstByte);
		}

		public void CheckAlerts(SyntheticNodeTest test, AvailableMonitorType monitorType, Byte transactionStepIndex, Boolean allowAlertContentMatch, Boolean allowAlertCreation, out Boolean hasDegradationDns, out Boolean hasDegradationConnectReceiveOrFirstByte)
		{
			IList<FeederAlertGroupItem> listAlertGroupItems;
			Object docSource;

			// The flags are cleared first, so a test without alert items reports no degradation.
			hasDegradationDns = false;
			hasDegradationConnectReceiveOrFirstByte = false;

			listAlertGroupItems = test.ListAlertGroupItems;
			Int32 cAlertGroupItems = (listAlertGroupItems == null) ? 0 : listAlertGroupItems.Count;
			if (0 == cAlertGroupItems)
			{
				return;
			}
			// Both content forms travel together so content-match checks can use the object form
			// or the binary form.
			docSource = new ContentDataBoth() { ContentDataObject = this.ContentData, ContentDataBinary = this.ContentDataBinary };

			// Page-failure items are evaluated only after every other alert type. Any
			// non-page-failure alert that fires in this call is therefore already recorded before
			// page failures are checked.
			CheckAlertsPrivate(test, transactionStepIndex, allowAlertContentMatch, allowAlertCreation,
				ref hasDegradationDns, ref hasDegradationConnectReceiveOrFirstByte, listAlertGroupItems, docSource, false);

			CheckAlertsPrivate(test, transactionStepIndex, allowAlertContentMatch, allowAlertCreation,
				ref hasDegradationDns, ref hasDegradationConnectReceiveOrFirstByte, listAlertGroupItems, docSource, true);
		}

		/// <summary>
		/// A null test leaves every field unchanged. The expected runtime is copied only for the
		/// first step, and the actual runtime only when one is supplied, after the test adjusts it.
		/// The report window and location are copied every time.
		/// </summary>
		public void AssignSyntheticNodeTestMembers(SyntheticNodeTest test, Boolean isFirstStep, DateTime? actualRuntime = null)
		{
			if (test != null)
			{
				if (isFirstStep)
				{
					_expectedRuntime = test.ExpectedRuntime;
				}

				if (actualRuntime != null)
				{
					this._actualRuntime = test.GetAdjustedActualRuntime((DateTime)actualRuntime);
				}

				this._reportWindowTime = test.ReportWindowTime;
				this._syntheticLocationId = test.SyntheticLocationId;
			};
		}

		/// <summary>
		/// Returns how many calls to AddGlobalVariable returned true, which counts updates of
		/// existing names as well as new names. For example, three entries where one has an empty
		/// value give 2.
		/// </summary>
		public Int32 AddGlobalVariables(IDictionary<String, JsonObject> dictionary)
		{
			if (dictionary == null || dictionary.Count == 0)
			{
				return 0;
			}

			Int32 cAdded = 0;
			foreach (KeyValuePair<String, JsonObject> pair in dictionary)
			{
				if (AddGlobalVariable(pair.Key, pair.Value.StringObject))
				{
					cAdded++;
				}
			}
			return cAdded;
		}

		/// <summary>
		/// String-valued twin of the overload above, with the same counting rule.
		/// </summary>
		public Int32 AddGlobalVariables(IDictionary<String, String> dictionary)
		{
			if (dictionary == null || dictionary.Count == 0)
			{
				return 0;
			}

			Int32 cAdded = 0;
			foreach (KeyValuePair<String, String> pair in dictionary)
			{
				if (AddGlobalVariable(pair.Key, pair.Value))
				{
					cAdded++;
				}
			}
			return cAdded;
		}

		public Boolean AddGlobalVariable(String keyName, String value)
		{
			// A null or empty name or value is rejected without touching the collections.
			if (String.IsNullOrEmpty(keyName) || String.IsNullOrEmpty(value))
			{
				return false;
			}

			Boolean isAdded = true;
			GlobalVariableData globalVariable = null;

			// The list and the dictionary are created together and hold the same objects. The list
			// keeps insertion order and the dictionary gives lookup by name.
			if (_listGlobalVariables == null)
			{
				_listGlobalVariables = new List<GlobalVariableData>();
				_dictionaryGlobalVariables = new Dictionary<String, GlobalVariableData>();
			}

			if (!_dictionaryGlobalVariables.TryGetValue(keyName, out globalVariable))
			{
				// At most 32 distinct names are kept. With 32 stored, a new name returns false,
				// while an existing name is still updated in place and returns true.
				if (_dictionaryGlobalVariables.Count < 32)
				{
					globalVariable = new GlobalVariableData(keyName, value, (DateTime?)null, false, 0L, (Int32?)null, (Int16?)null);
					_dictionaryGlobalVariables[keyName] = globalVariable;
					_listGlobalVariables.Add(globalVariable);
				}
				else
				{
					isAdded = false;
				}
			}
			else
			{
				globalVariable.Value = value;
			}
			return isAdded;
		}

		/// <summary>
		/// Drops both service sets by setting them to null.
		/// </summary>
		public void ClearServicesUsed()
		{
			SetInternetServicesUsed = null;
			SetStackMapServicesUsed = null;
		}

		private void CheckAlertsPrivate(SyntheticNodeTest test, Byte transactionStepIndex, Boolean allowAlertContentMatch, Boolean allowAlertCreation, ref Boolean hasDegradationDns, ref Boolean hasDegradationConnectReceiveOrFirstByte, IList<FeederAlertGroupItem> listAlertGroupItems, Object docSource, Boolean doPageFailuresOnly)
		{
			Int32 cAlertGroupItems = listAlertGroupItems.Count;
			FeederAlertGroupItem alertGroupItem;
			// Host and tag failure data are built on the first HostFailure or TagFailure item in a
			// pass and reused by later items in that same pass.
			HostFailureData hostFailureData = null;
			TagFailureData tagFailureData = null;
			Boolean isTriggered, isCritical, hasTriggerValue;
			Single triggerValue;
			Boolean isHostFailure;
			UInt16 errorCode;
			String errorKey, errorValue, transactionStepName;
			IPAddress errorAddress;
			Byte alertTransactionStepIndex = 0;
			AvailableAlertType availableAlertType;
			Int64 monitorTypeBitFlags;
			List<SyntheticNodeTriggeredAlertBottleneckData> listBottleneckData = null;

			for (Int32 i = 0; i < cAlertGroupItems; i++)
			{
				alertGroupItem = listAlertGroupItems[i];
				// Items flagged for alert test report file storage are never evaluated here.
				if (alertGroupItem.IsNeededForAlertTestReportFileStorage)
				{
					continue;
				}

				// A mask of 0 or less applies the item to every monitor type. A positive mask must
				// share a bit with the test's mask: item 0b0110 with test 0b0001 is skipped, and
				// with test 0b0100 it is kept.
				monitorTypeBitFlags = alertGroupItem.MonitorTypeBitFlags;
				if (0 < monitorTypeBitFlags && (monitorTypeBitFlags & test.MonitorTypeBitFlags) == 0)
				{
					continue;
				}

				availableAlertType = (AvailableAlertType)alertGroupItem.AlertTypeId;
				// Selects which pass handles the item, so each item is evaluated in exactly one of
				// the two passes.
				if (doPageFailuresOnly && availableAlertType != AvailableAlertType.PageFailure)
				{
					continue;
				}
				if (!doPageFailuresOnly && availableAlertType == AvailableAlertType.PageFailure)
				{
					continue;
				}

				// Step-filtered items are checked on every step, but only while not yet triggered
				// and only when the filter matches. Their step index is stored 1-based, so step 0
				// becomes 1. Results that are not step data bypass the filter check. Unfiltered
				// items run only on step 0.
				alertTransactionStepIndex = 0;
				if (alertGroupItem.HasFilterTypeMatch)
				{
					ITestResultsStepData stepData = (this as ITestResultsStepData);
					if (stepData != null && (IsAlertAlreadyTriggered(alertGroupItem.Id) || !alertGroupItem.IsFilterMatch(stepData.StepName, stepData.Address, (Byte)(transactionStepIndex + 1), stepData.NextStepData == null)))
					{
						continue;
					}
					alertTransactionStepIndex = (Byte)(transactionStepIndex + 1);
				}
				else if (0 < transactionStepIndex)
				{
					continue;
				}

				// Every output is reset per item, so values from the previous item cannot reach
				// AddTriggeredAlertGroupItem.
				isTriggered = false;
				isCritical = false;
				isHostFailure = false;
				hasTriggerValue = false;
				triggerValue = 0f;
				errorCode = 0;
				errorKey = null;
				errorValue = null;
				errorAddress = null;
				transactionStepName = null;
				listBottleneckData = null;

				switch (availableAlertType)
				{
					case AvailableAlertType.Address:
						// Runs unless the item filters by address; the exception is subtype 151,
						// which still runs for emulated results.
						if (alertGroupItem.FilterType != AvailableAlertGroupItemFilterType.Address || (alertGroupItem.AlertSubtypeId == 151 && this is SyntheticNodeEmulatedTestResultsData))
						{
							isTriggered = this.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref alertTransactionStepIndex);
						}
						break;

					case AvailableAlertType.ByteLength:
						isTriggered = CheckAlertByteLength(alertGroupItem, this, test, ref isCritical, ref triggerValue);
						if (isTriggered)
						{
							hasTriggerValue = true;
						}
						break;

					case AvailableAlertType.ContentMatch:
						// Content match needs the caller's permission and a single-URL or
						// transactional test.
						if (allowAlertContentMatch && (test.IsSingleUrlTest || test.IsTransactionalTest))
						{
							isTriggered = CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
						}
						break;

					case AvailableAlertType.ContentZone:
						isTriggered = CheckAlertContentZone(alertGroupItem, this, ref isCritical, ref triggerValue);
						if (isTriggered)
						{
							hasTriggerValue = true;
						}
						break;

					case AvailableAlertType.Dns:
						isTriggered = CheckAlertDns(alertGroupItem, this, ref alertTransactionStepIndex);
						break;

					case AvailableAlertType.CustomTestData:
						isTriggered = CheckAlertCustomTestData(alertGroupItem, this, ref isCritical, ref triggerValue);
						if (isTriggered && alertGroupItem.AlertSubtypeId == 91)
						{
							hasTriggerValue = true;
						}
						break;

					case AvailableAlertType.HostFailure:
						if (hostFailureData == null)
						{
							SetupHostTagFailureData(alertGroupItem, this, out hostFailureData, out tagFailureData);
						}
						// Only host failures pass the host failure data on to the triggered alert;
						// every other type passes null.
						isTriggered = CheckAlertHostFailure(hostFailureData);
						isHostFailure = isTriggered;
						break;

					case AvailableAlertType.HttpHeader:
						// HTTP header alerts are not checked for HTML content tests.
						if (!test.IsHtmlContentTest)
						{
							isTriggered = CheckAlertHttpHeader(alertGroupItem);
						}
						break;

					case AvailableAlertType.PageFailure:
						// Transactional items that use the transaction value start at step 1; the
						// check may then move the index.
						if (test.IsTransactionalTest && alertGroupItem.UseTransactionValue)
						{
							alertTransactionStepIndex = 1;
						}
						isTriggered = CheckAlertPageFailure(alertGroupItem, ref errorCode, ref errorValue, ref alertTransactionStepIndex, ref transactionStepName);
						// Timeouts set the connect degradation flag before the error-type match
						// below. The flag therefore stays set even when the alert is then
						// suppressed.
						if (isTriggered && this is BaseSyntheticNodeTestResultsData)
						{
							WinHttpErrorCode winHttpErrorCode = (WinHttpErrorCode)errorCode;
							if (winHttpErrorCode == WinHttpErrorCode.Timeout || winHttpErrorCode == WinHttpErrorCode.ReceiveTimeout)
							{
								hasDegradationConnectReceiveOrFirstByte = true;
							}
						}
						// When the item matches the error type derived from the error code, the
						// alert is suppressed.
						if (alertGroupItem.IsSyntheticErrorTypeMatch(GetErrorType(errorCode)))
						{
							isTriggered = false;
						}
						break;

					case AvailableAlertType.Path:
						isTriggered = CheckAlertPath(alertGroupItem, this, ref isCritical, ref triggerValue);
						if (isTriggered)
						{
							hasTriggerValue = true;
						}
						break;

					case AvailableAlertType.Ping:
						isTriggered = CheckAlertPing(alertGroupItem, this, ref isCritical, ref triggerValue);
						if (isTriggered)
						{
							hasTriggerValue = true;
							// A triggered ping alert also marks connect degradation.
							hasDegradationConnectReceiveOrFirstByte = true;
						}
						break;

					case AvailableAlertType.Requests:
						isTriggered = CheckAlertRequests(alertGroupItem, this, ref isCritical, ref triggerValue);
						if (isTriggered)
						{
							hasTriggerValue = true;
						}
						break;

					case AvailableAlertType.ResponseTime:
						// Only subtype 63 on transactional tests that use the transaction value
						// starts at step 1.
						if (test.IsTransactionalTest && alertGroupItem.UseTransactionValue && alertGroupItem.AlertSubtypeId == 63)
						{
							alertTransactionStepIndex = 1;
						}
						isTriggered = CheckAlertResponseTime(alertGroupItem, this, test, ref isCritical, ref triggerValue, ref errorKey, ref errorValue, ref alertTransactionStepIndex, ref transactionStepName, ref errorAddress, ref listBottleneckData);
						if (isTriggered)
						{
							hasTriggerValue = true;
							// Degradation flags are set only for trigger levels 0 and 1. Alerts at
							// other levels are still recorded but set no flags.
							if (alertGroupItem.AlertTriggerLevelId == 0 || alertGroupItem.AlertTriggerLevelId == 1)
							{
								switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
								{
									case AvailableAlertSubtype.ResponseTimeDns:
										hasDegradationDns = true;
										break;

									case AvailableAlertSubtype.ResponseTimeConnect:
									case AvailableAlertSubtype.ResponseTimeSsl:
									case AvailableAlertSubtype.ResponseTimeSend:
									case AvailableAlertSubtype.ResponseTimeWait:
									case AvailableAlertSubtype.ResponseTimeLoad:
									case AvailableAlertSubtype.ResponseTimeFirstByte:
									case AvailableAlertSubtype.ResponseTimeContentLoad:
									case AvailableAlertSubtype.ResponseTimeClient:
										hasDegradationConnectReceiveOrFirstByte = true;
										break;

									// DNS trace results count a slow response as DNS degradation;
									// other results count it as connect degradation only when load
									// time is a large enough share of total time.
									case AvailableAlertSubtype.ResponseTimeResponse:
										if (this is SyntheticNodeDnsTraceTestResultsData)
										{
											hasDegradationDns = true;
										}
										else if (IsLoadTimePctOfTotalTimeEnoughToTriggerDebugOnError())
										{
											hasDegradationConnectReceiveOrFirstByte = true;
										}
										break;

									case AvailableAlertSubtype.ResponseTimeTransaction:
										if (IsLoadTimePctOfTotalTimeEnoughToTriggerDebugOnError())
										{
											hasDegradationConnectReceiveOrFirstByte = true;
										}
										break;
								}
							}
						}
						break;

					case AvailableAlertType.Score:
						isTriggered = CheckAlertScore(alertGroupItem, this, ref isCritical, ref triggerValue);
						if (isTriggered)
						{
							hasTriggerValue = true;
						}
						break;

					case AvailableAlertType.ScriptFailure:
						isTriggered = CheckAlertScriptFailure(alertGroupItem, this, ref isCritical, ref triggerValue);
						if (isTriggered)
						{
							hasTriggerValue = true;
						}
						break;

					case AvailableAlertType.TagFailure:
						if (hostFailureData == null)
						{
							SetupHostTagFailureData(alertGroupItem, this, out hostFailureData, out tagFailureData);
						}
						isTriggered = CheckAlertTagFailure(alertGroupItem, tagFailureData, ref isCritical);
						break;

					case AvailableAlertType.Wifi:
						isTriggered = CheckAlertWifi(alertGroupItem, this, ref isCritical, ref triggerValue);
						if (isTriggered)
						{
							hasTriggerValue = true;
						}
						break;
				}

				// With creation disabled, the checks still run and still set the degradation
				// flags, but nothing is recorded.
				if (isTriggered && allowAlertCreation)
				{
					AddTriggeredAlertGroupItem(alertGroupItem.Id, alertGroupItem.AlertTypeId, alertGroupItem.AlertSubtypeId, isCritical, hasTriggerValue, triggerValue, errorCode, errorKey, errorValue, isHostFailure ? hostFailureData : null, alertTransactionStepIndex, transactionStepName, errorAddress, listBottleneckData);
				}
			}
		}

		/// <summary>
		/// Only emulated results can qualify; any other result returns false. Load 600 ms of a 1000
		/// ms total gives 60, which is compared with MinRootLoadTimePctToTriggerDebugOnError. A
		/// zero total gives 0. The 100d factor makes the math double, so the product cannot
		/// overflow Int32.
		/// </summary>
		private Boolean IsLoadTimePctOfTotalTimeEnoughToTriggerDebugOnError()
		{
			Boolean isEnough = false;
			SyntheticNodeEmulatedTestResultsData emulatedData = (this as SyntheticNodeEmulatedTestResultsData);
			if (emulatedData != null)
			{
				Int32 totalTimeMSec = TotalTimeMSecTransaction;
				Int32 loadTimeMSec = emulatedData.ResponseTimeMSecLoadTransaction;
				Double loadTimePct = (0 < totalTimeMSec) ? (100d * loadTimeMSec / totalTimeMSec) : 0d;
				isEnough = loadTimePct >= SyntheticNodeUtility.MinRootLoadTimePctToTriggerDebugOnError;
			}
			return isEnough;
		}

		/// <summary>
		/// Results that have an error never trigger. Only the DNSIPVersion subtype is checked, and
		/// every other subtype returns false.
		/// </summary>
		protected virtual Boolean CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref String errorKey, ref String errorValue, ref Byte transactionStepIndex)
		{
			if (HasError)
			{
				return false;
			}
			Boolean triggered = false;

			AvailableAlertSubtype alertSubtype = (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId;
			switch (alertSubtype)
			{
				case AvailableAlertSubtype.DNSIPVersion:
					triggered = CheckAlertAddress(alertGroupItem, this.Address, Host, ref errorKey, ref errorValue);
					break;
			}
			return triggered;
		}

		/// <summary>
		/// A non-MinValue input is returned unchanged. Otherwise the code walks this step and each
		/// following NextStepData and keeps the latest ActualRuntime, so runtimes t1 &lt; t2 give
		/// t2. The walk stops at a null step or at one that is not a
		/// PrimaryBaseSyntheticNodeTestResultsData. If every runtime is MinValue, ReportWindowTime
		/// is used instead.
		/// </summary>
		protected DateTime GetLastStepActualRuntimeCorrection(DateTime lastActualRuntime)
		{
			DateTime runtimeCorrection = lastActualRuntime;
			if (runtimeCorrection == DateTime.MinValue)
			{
				PrimaryBaseSyntheticNodeTestResultsData nextStepData = this;
				ITestResultsStepData stepData = (nextStepData as ITestResultsStepData);
				if (stepData != null)
				{
					do
					{
						DateTime nextStepActualRuntime = nextStepData.ActualRuntime;
						if (nextStepActualRuntime > runtimeCorrection)
						{
							runtimeCorrection = nextStepActualRuntime;
						}
						stepData = stepData.NextStepData;
						if (stepData != null)
						{
							nextStepData = (stepData as PrimaryBaseSyntheticNodeTestResultsData);
						}
						else
						{
							nextStepData = null;
						}
					} while (nextStepData != null);
				}
				if (runtimeCorrection == DateTime.MinValue)
				{
					runtimeCorrection = this.ReportWindowTime;
				}
			}
			return runtimeCorrection;
		}

		/// <summary>
		/// Clears the expected runtime, which AssignSyntheticNodeTestMembers sets only on the first
		/// step.
		/// </summary>
		protected void ClearNonPrimaryStepMembers()
		{
			_expectedRuntime = null;
		}

		/// <summary>
		/// Only results implementing the debug-on-error interface lose their ping, trace route and
		/// DNS trace; other results are untouched.
		/// </summary>
		protected void ClearNonFinalStepMembers()
		{
			IDebugOnErrorTestResultsData debugOnErroData = (this as IDebugOnErrorTestResultsData);
			if (debugOnErroData != null)
			{
				debugOnErroData.Ping = null;
				debugOnErroData.TraceRoute = null;
				debugOnErroData.DnsTrace = null;
			}
		}
	}
}
