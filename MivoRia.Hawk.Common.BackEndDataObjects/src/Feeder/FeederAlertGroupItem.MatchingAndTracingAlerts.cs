/*
 * Turns the configured trigger text and filter value into prepared matchers: a case-insensitive
 * regex, a list of parsed IP ranges, or a set of exact strings. It then answers whether incoming
 * values, addresses, counters, filters and notification-level changes trigger this alert item. The
 * matching and filter methods read only the prepared fields, so PrepareMatch and
 * PrepareFilterTypeValue must run again whenever _triggerRegexMatch or _filterTypeValue changes.
 * The tracing-alert region builds a JSON request lazily under _lockTracingAlertRequest and caches
 * it, together with the latest error message, until ClearTracingAlertRequest or a non-tracing
 * state discards them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

using System.Globalization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable, IComparable<FeederAlertGroupItem>, IDataValidator, IEquatable<FeederAlertGroupItem>, IIsActive, IJsonReaderWriter, IFeederSyntheticNodeTestDictionaryReaderWriter, IFeederSyntheticNodeTestByteDictionaryReaderWriter, IKey, IMonitorHeaderContentFooterPivoted, IName, IRandomize
	{
		/// <summary>
		/// Rebuilds the trigger matchers from _triggerRegexMatch. At most one of
		/// _setMatchExactValues, _listAddressMatch and _regexMatch ends up non-null, and the alert
		/// type and subtype decide which one.
		/// </summary>
		private void PrepareMatch()
		{
			// Resetting first means an empty trigger leaves every matcher null, so each
			// IsValueTriggered overload then returns false.
			_regexMatch = null;
			_listAddressMatch = null;
			_setMatchExactValues = null;
			if (!string.IsNullOrEmpty(_triggerRegexMatch))
			{
				const RegexOptions Options = RegexOptions.IgnoreCase;

				AvailableAlertType alertType = (AvailableAlertType)_alertTypeId;
				AvailableAlertSubtype alertSubtype = (AvailableAlertSubtype)_alertSubtypeId;
				// The exact-value set is used for NodeRemediated with the TCP or DNS setup-time
				// subtypes, for DnsNodeAlert when DoMatchByAsn is set, and for NodeException with
				// the DNS-time subtype.
				bool doTreatAsSetExactMatch = false;
				switch (alertType)
				{
					case AvailableAlertType.NodeRemediated:
						doTreatAsSetExactMatch =
							AvailableAlertSubtype.NodeSetupTcpTime == alertSubtype ||
							AvailableAlertSubtype.NodeSetupDnsTime == alertSubtype;
						break;
					case AvailableAlertType.DnsNodeAlert:
						doTreatAsSetExactMatch = DoMatchByAsn;
						break;
					case AvailableAlertType.NodeException:
						doTreatAsSetExactMatch = AvailableAlertSubtype.NodeExceptionDnsTime == alertSubtype;
						break;
				}
				if (doTreatAsSetExactMatch)
				{
					// Entries are trimmed and blank ones are dropped. Duplicates collapse in the
					// HashSet. If every entry is blank, the set is empty but not null.
					string[] values = _triggerRegexMatch.Split(SeparatorChars);
					int length = values.Length;
					if (0 < length)
					{
						_setMatchExactValues = new HashSet<string>();
						for (int i = 0; i < length; i++)
						{
							string value = values[i].Trim();
							if (!string.IsNullOrEmpty(value))
							{
								_setMatchExactValues.Add(value);
							}
						}
					}
				}
				else if (AvailableAlertType.DnsRecordResolvesToNoIp == alertType ||
					AvailableAlertType.DnsNodeAlert == alertType)
				{
					// Each trimmed entry is kept only if RestrictedIPData.Parse succeeds and
					// yields a non-null Address. Entries that fail to parse are skipped silently.
					string[] values = _triggerRegexMatch.Split(SeparatorChars);
					int length = values.Length;
					if (0 < length)
					{
						_listAddressMatch = new List<RestrictedIPData>(length);
						for (int i = 0; i < length; i++)
						{
							string value = values[i].Trim();
							if (!string.IsNullOrEmpty(value))
							{
								RestrictedIPData restrictedIPData = new RestrictedIPData();
								if (restrictedIPData.Parse(value, true))
								{
									if (null != restrictedIPData.Address)
									{
										_listAddressMatch.Add(restrictedIPData);
									}
								}
							}
						}
						// An empty list is reset to null so that IsMatch(IPAddress) falls through
						// to the regex branch, and so the DnsNodeAlert fallback below can apply.
						if (0 == _listAddressMatch.Count)
						{
							_listAddressMatch = null;
						}
					}
					// For DnsNodeAlert, text that contains no parsable address is used as a regex
					// instead. DnsRecordResolvesToNoIp in the same case gets no matcher at all.
					if (null == _listAddressMatch &&
						AvailableAlertType.DnsNodeAlert == alertType)
					{
						_regexMatch = StringUtility.OptimizeRegularExpression(_triggerRegexMatch, Options, false);
					}
				}
				else
				{
					// Every other alert type matches through the case-insensitive regex.
					_regexMatch = StringUtility.OptimizeRegularExpression(_triggerRegexMatch, Options, false);
				}
			}
		}
		/// <summary>
		/// Stores the value through ConfigParameter.SetMember using the max length and randomize
		/// key. When doPrepareMatch is false, the matchers keep reflecting the previous text until
		/// PrepareMatch runs.
		/// </summary>
		private void UpdateTriggerRegexMatch(string value, bool doPrepareMatch)
		{
			ConfigParameter.SetMember(ref _triggerRegexMatch, value, TriggerRegexMatchMaxLength, RandomizeTriggerRegexMatchKey, default(ConfigParameter.SetMemberOptions));
			if (doPrepareMatch)
			{
				PrepareMatch();
			}
		}
		/// <summary>
		/// Rebuilds the filter matcher for the current _filterType. Filter types other than the
		/// three handled here leave all three filter fields null.
		/// </summary>
		private void PrepareFilterTypeValue()
		{
			_listAddressStepType = null;
			_regexStepTypeName = null;
			_transactionStepIndex = null;
			if (!string.IsNullOrEmpty(_filterTypeValue))
			{
				switch (_filterType)
				{
					case AvailableAlertGroupItemFilterType.TransactionStepIndex:
						{
							byte transactionStepIndex;
							// Only indices 1 through 30 are accepted. An input of "0", "31" or
							// text that is not a number leaves _transactionStepIndex null, and
							// IsFilterMatch then matches the last step only.
							if (byte.TryParse(_filterTypeValue, out transactionStepIndex) &&
								0 < transactionStepIndex && transactionStepIndex <= 30)
							{
								_transactionStepIndex = transactionStepIndex;
							}
						}
						break;
					case AvailableAlertGroupItemFilterType.TransactionStepType:
						_regexStepTypeName = StringUtility.OptimizeRegularExpression(_filterTypeValue, RegexOptions.IgnoreCase, false);
						break;
					case AvailableAlertGroupItemFilterType.NodeCidr:
						{
							// Parses entries the same way as the trigger address list. If none
							// survive, the list is set back to null and no NodeCidr filter will
							// match.
							string[] values = _filterTypeValue.Split(SeparatorChars);
							int length = values.Length;
							if (0 < length)
							{
								_listAddressStepType = new List<RestrictedIPData>(length);
								for (int i = 0; i < length; i++)
								{
									string value = values[i].Trim();
									if (!string.IsNullOrEmpty(value))
									{
										RestrictedIPData restrictedIPData = new RestrictedIPData();
										if (restrictedIPData.Parse(value, true))
										{
											if (null != restrictedIPData.Address)
											{
												_listAddressStepType.Add(restrictedIPData);
											}
										}
									}
								}
								if (0 == _listAddressStepType.Count)
								{
									_listAddressStepType = null;
								}
							}
						}
						break;
				}
			}
		}
		/// <summary>
		/// Sets or clears every bit present in the flags mask, so a multi-bit value changes all of
		/// its bits together.
		/// </summary>
		private void SetFlags(AvailableAlertGroupItemFlags flags, bool value)
		{
			if (value)
			{
				_alertGroupItemBitFlags |= (int)flags;
			}
			else
			{
				_alertGroupItemBitFlags &= ~(int)flags;
			}
		}
		/// <summary>
		/// Resets the listed configuration fields to their defaults: data type 1, severity 1,
		/// active true, and everything else zero or null. It ends by dropping the cached tracing
		/// request so a stale one is not served. The trigger text and its prepared matchers are
		/// left as they are.
		/// </summary>
		private void ClearLight()
		{
			_associatedObjectId = 0;
			_alertGroupItemBitFlags = 0;
			_alertInstructions = null;
			_dataTypeId = 1;
			_dataTypeModifier = 0.0f;
			_derivativeTypeId = 0;
			_dimensionTypeId = 0;
			DisplayTestTypeBitFlags = 0L;
			_dnsRecordTypeId = null;
			_dnsRecordTypeBitFlags = 0L;
			_dnsTtl = null;
			DnsNameFilter = null;
			_filterType = default(AvailableAlertGroupItemFilterType);
			_filterTypeValue = null;
			HistoricalWarningReportTimeIntervalCount = 0;
			_isActive = true;
			_insightIndicatorKey = null;
			_insightTracepointId = null;
			_insightTracepointKey = null;
			IntervalTypeId = null;
			_listFilters = null;
			_metricTypeId = null;
			_nameValue = null;
			_scheduleId = null;
			_syntheticErrorTypeBitFlags = null;
			ThresholdCritical = 0L;
			ThresholdNodeToNodeCorrelation = 0;
			ThresholdSeverity = 1;
			_thresholdUniqueUsers = null;
			ThresholdWarningReportTimeIntervalCount = 0;
			_triggerConsecutiveRuns = null;
			AnalyticsMetricTypeId = null;
			ClearTracingAlertRequest();
		}
		/// <summary>
		/// Without a DNS regex every name matches. A null name is tested as an empty string.
		/// </summary>
		public bool IsMatchDnsName(string dnsName)
		{
			return (null != _dnsRegexMatch) ?
				_dnsRegexMatch.IsMatch(dnsName ?? string.Empty) : true;
		}
		/// <summary>
		/// A counter of zero or less never reaches the threshold. In AND mode both the count and
		/// the percentage must reach their limits; in OR mode each positive limit can trigger
		/// alone. Example: _threshold 5, _thresholdPercentage 20, counter 3, percentage 25 gives
		/// false in AND mode and true in OR mode. In OR mode with neither limit positive, any
		/// positive counter reaches.
		/// </summary>
		public bool IsThresholdReached(long triggerCounter, double triggerPercentage)
		{
			bool isThresholdReached = 0L < triggerCounter;
			if (isThresholdReached)
			{
				if (!_thresholdUsesOrOperator)
				{
					isThresholdReached = (triggerCounter >= _threshold &&
						triggerPercentage >= _thresholdPercentage);
				}
				else if (0L < _threshold)
				{
					isThresholdReached = (triggerCounter >= _threshold);
					if (!isThresholdReached && 0.0f < _thresholdPercentage)
					{
						isThresholdReached = (triggerPercentage >= _thresholdPercentage);
					}
				}
				else if (0.0f < _thresholdPercentage)
				{
					isThresholdReached = (triggerPercentage >= _thresholdPercentage);
				}
			}
			return isThresholdReached;
		}
		/// <summary>
		/// triggerCounter is sum of all trigger Warning values, not just critical;
		/// this is because critical is a superset and asked to be treated as a superset.
		/// </summary>
		public bool IsThresholdReached(long triggerCounter, out bool isPromotedToCritical)
		{
			// The threshold is floored at 1, so a counter of 0 never reaches it. Example:
			// Threshold 3, ThresholdCritical 5, promotable: a counter of 5 is reached and
			// critical, while 4 is reached but not critical.
			bool isThresholdReached = (triggerCounter >= Math.Max(1L, Threshold));
			isPromotedToCritical = (isThresholdReached && IsWarningPromotableToCriticalViaThresholds) ?
				triggerCounter >= ThresholdCritical : false;
			return isThresholdReached;
		}
		/// <summary>
		/// Uses the configured operator and range but discards the critical flag.
		/// </summary>
		public bool IsValueTriggered(double value)
		{
			bool isCritical = false;
			return IsValueTriggered(
				(AvailableOperatorType)_triggerOperatorTypeId,
				IsWarningPromotableToCritical,
				value,
				ref isCritical,
				_triggerRangeStart, _triggerRangeEnd);
		}
		/// <summary>
		/// Passes isCritical through, so the caller receives any promotion to critical.
		/// </summary>
		public bool IsValueTriggered(double value, ref bool isCritical)
		{
			return IsValueTriggered(
				(AvailableOperatorType)_triggerOperatorTypeId,
				IsWarningPromotableToCritical,
				value,
				ref isCritical,
				_triggerRangeStart, _triggerRangeEnd);
		}
		/// <summary>
		/// Only items with an address list can trigger by address. A match that throws yields false
		/// even under a not-equals operator, so a failure never counts as a mismatch.
		/// </summary>
		public bool IsValueTriggered(IPAddress address)
		{
			if (null == _listAddressMatch)
			{
				return false;
			}
			bool isException;
			bool isAddressMatch = IsMatch(address, out isException);
			bool isValueTriggered = false;
			if (!isException)
			{
				isValueTriggered = IsOperatorTypeNotEquals ? !isAddressMatch : isAddressMatch;
			}
			return isValueTriggered;
		}
		public bool IsMatch(IPAddress address)
		{
			bool isException;
			return IsMatch(address, out isException);
		}
		/// <summary>
		/// The address list takes priority, and the regex on the address text is used only when
		/// there is no list. Any exception, such as a null address on the regex path, is reported
		/// through isException and returns false.
		/// </summary>
		public bool IsMatch(IPAddress address, out bool isException)
		{
			bool isMatch = false;
			isException = false;
			try
			{
				// match by IP range
				if (null != _listAddressMatch)
				{
					foreach (RestrictedIPData restrictedIPData in _listAddressMatch)
					{
						isMatch = restrictedIPData.IsMatch(address);
						if (isMatch)
						{
							break;
						}
					}
				}
				// match by REGEX on the IP
				else if (null != _regexMatch)
				{
					isMatch = _regexMatch.IsMatch(address.ToString());
				}
			}
			catch (Exception)
			{
				isException = true;
			}
			return isMatch;
		}
		/// <summary>
		/// Mirrors the address overload: no regex means no trigger, and an exception during
		/// matching never triggers, even under a not-equals operator.
		/// </summary>
		public bool IsValueTriggered(string value)
		{
			if (null == _regexMatch)
			{
				return false;
			}
			bool isException;
			bool isPatternMatch = IsMatch(value, out isException);
			bool isValueTriggered = false;
			if (!isException)
			{
				isValueTriggered = IsOperatorTypeNotEquals ? !isPatternMatch : isPatternMatch;
			}
			return isValueTriggered;
		}
		/// <summary>
		/// A null or empty value never triggers, even under a not-equals operator. The lookup uses
		/// the HashSet's default ordinal comparison, so it is case-sensitive. Passing false for the
		/// check returns plain membership.
		/// </summary>
		public bool IsExactValueTriggered(string value, bool doOperatorTypeNotEqualsCheck = true)
		{
			if (null == _setMatchExactValues || string.IsNullOrEmpty(value))
			{
				return false;
			}
			bool isExactValueMatch = _setMatchExactValues.Contains(value);
			bool isExactValueTriggered = (doOperatorTypeNotEqualsCheck && IsOperatorTypeNotEquals ?
				!isExactValueMatch : isExactValueMatch);
			return isExactValueTriggered;
		}
		public bool IsMatch(string value)
		{
			bool isException;
			return IsMatch(value, out isException);
		}

		/// <summary>
		/// A null value is matched as an empty string. Exceptions such as regex timeouts are caught
		/// and reported through isException.
		/// </summary>
		public bool IsMatch(string value, out bool isException)
		{
			isException = false;
			if (null == _regexMatch)
			{
				return false;
			}
			bool isMatch = false;
			try
			{
				isMatch = _regexMatch.Match(value ?? string.Empty).Success;
			}
			catch (Exception)
			{
				isException = true;
			}
			return isMatch;
		}

		/// <summary>
		/// The regex decides first: for IsEqualTo and IsNot a match triggers, and for any other
		/// operator the absence of a match triggers. When the value matched but did not trigger and
		/// the regex has a capturing group, group 1 is parsed as a number and checked against the
		/// numeric range. Example: group 1 is "12.5" and the range triggers, so errorValue becomes
		/// "12.500". An exception returns whatever was decided before it occurred.
		/// </summary>
		public bool IsValueTriggeredWithNumericCheck(string value, ref bool isCritical, ref string errorValue)
		{
			if (null == _regexMatch)
			{
				return false;
			}
			bool isValueTriggered = false;
			bool isMatch = false;
			try
			{
				Match match = _regexMatch.Match(value ?? string.Empty);
				isMatch = match.Success;
				switch ((AvailableOperatorType)_triggerOperatorTypeId)
				{
				case AvailableOperatorType.IsEqualTo:
				// following line should never really happen
				case AvailableOperatorType.IsNot:
					isValueTriggered = isMatch;
					break;
				default:
					isValueTriggered = !isMatch;
					break;
				}
				// Groups[0] is always the whole match, so a count above 1 means at least one
				// capturing group exists.
				if (isMatch && !isValueTriggered && 1 < match.Groups.Count)
				{
					if (double.TryParse(match.Groups[1].ToString(), out double doubleValue))
					{
						isValueTriggered = IsValueTriggered(doubleValue, ref isCritical);
						if (isValueTriggered)
						{
							errorValue = doubleValue.ToString("f3", CultureInfo.InvariantCulture);
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return isValueTriggered;
		}

		/// <summary>
		/// A NodeCidr filter judges only the address, and a null address never matches. Every other
		/// filter type ignores the address.
		/// </summary>
		public bool IsFilterMatch(string name, IPAddress address, byte stepIndex = 0, bool isLastStep = false)
		{
			if (AvailableAlertGroupItemFilterType.NodeCidr == _filterType)
			{
				return null != address && IsFilterAddressMatch(address.GetAddressBytes());
			}
			else
			{
				return IsFilterMatch(name, stepIndex, isLastStep);
			}
		}
		/// <summary>
		/// Same dispatch for the nullable struct address; a missing value never matches a NodeCidr
		/// filter.
		/// </summary>
		public bool IsFilterMatch(string name, IPAddressStruct? address, byte stepIndex = 0, bool isLastStep = false)
		{
			if (AvailableAlertGroupItemFilterType.NodeCidr == _filterType)
			{
				return address.HasValue &&
					IsFilterAddressMatch(((IPAddressStruct)address).GetAddressBytes());
			}
			else
			{
				return IsFilterMatch(name, stepIndex, isLastStep);
			}
		}
		/// <summary>
		/// Turns the configured percentage range into absolute bounds around the previous value,
		/// then compares the current value against them. Example: IsPercentageIncreaseGreaterThan
		/// with range start 10 and previous value 200 gives a bound of 220.
		/// </summary>
		public bool IsPercentageChangeTriggered(double previousValue, double currentValue, ref bool isCritical)
		{
			double? percentageChangedPreviousValueRangeStart =
				GetPercentageChangedPreviousValue(previousValue, true);
			double? percentageChangedPreviousValueRangeEnd =
				GetPercentageChangedPreviousValue(previousValue, false);
			return IsValueTriggered(
				(AvailableOperatorType)_triggerOperatorTypeId, IsWarningPromotableToCritical, currentValue, ref isCritical,
				percentageChangedPreviousValueRangeStart, percentageChangedPreviousValueRangeEnd);
		}
		/// <summary>
		/// A missing start, or one below DerivativeTrendShiftTriggerMin, becomes
		/// DerivativeTrendShiftTriggerDefault. The end is kept only when it exceeds the adjusted
		/// start, and it is capped at 3.0; otherwise the range is open-ended.
		/// </summary>
		public bool IsDerivativeTrendShiftTriggered(double trendShiftValue, ref bool isCritical)
		{
			double adjustedTriggerRangeStart =
				(null != _triggerRangeStart && _triggerRangeStart.Value >= DerivativeTrendShiftTriggerMin) ?
					_triggerRangeStart.Value :
					DerivativeTrendShiftTriggerDefault;
			double? adjustedTriggerRangeEnd =
				(null != _triggerRangeEnd && _triggerRangeEnd.Value > adjustedTriggerRangeStart) ?
				(double?)Math.Min(_triggerRangeEnd.Value, 3.0f) : null;
			return IsValueTriggered(
				(AvailableOperatorType)_triggerOperatorTypeId, IsWarningPromotableToCritical, trendShiftValue, ref isCritical,
				adjustedTriggerRangeStart, adjustedTriggerRangeEnd);
		}

		/// <summary>
		/// Zero flags match every display type. Otherwise the bit at the enum value's position is
		/// tested; for example, value 3 tests mask 0x08.
		/// </summary>
		public bool IsDisplayTestTypeMatch(AvailableDisplayTestType testTypeDisplay)
		{
			return (0L == DisplayTestTypeBitFlags) || (0L < (DisplayTestTypeBitFlags & (0x01L << ((byte)testTypeDisplay))));
		}

		/// <summary>
		/// Null or zero flags match nothing. The enum is one-based, so value 1 tests bit 0, and
		/// value 0 gives a negative shift and no match.
		/// </summary>
		public bool IsSyntheticErrorTypeMatch(AvailableSyntheticErrorType errorType)
		{
			bool isMatch = false;
			if (0 < _syntheticErrorTypeBitFlags)
			{
				int shift = (((int)errorType) - 1);
				if (0 <= shift)
				{
					// since syntheticErrorTypes list should not be empty at this point here
					isMatch = (0 < (((int)_syntheticErrorTypeBitFlags) & (0x01 << ((byte)shift))));
				}
			}
			return isMatch;
		}

		/// <summary>
		/// if test execution takes more than maxMinutesAllowed (60)
		/// then we do not allow its data for real-time alerts.
		/// </summary>
		/// <param name="monitorTypeBitFlags">from SyntheticUtility</param>
		/// <param name="maxMinutesAllowed">the most time we allow the test to take before we cancel processing its alerts in real-time</param>
		public bool IsAllowedForRealTimeAlerts(int runMinutes, long monitorTypeBitFlags, ref int maxThresholdWindowMinutes, 
			int maxMinutesAllowed = 60, bool setIsPermittedForRealTimeAlerts = false)
		{
			// Every condition must hold: the item is active, the run fits the limit, it is not
			// trend-shift or report-file based, a page-failure item must be PageResponseCodes, it
			// is a moving window or a synthetic BGP monitor, and the monitor type bits overlap.
			bool isPermittedForRealTimeAlerts =
				_isActive &&
				runMinutes <= maxMinutesAllowed &&
				!IsNeededForAlertTestReportFileStorage &&
				!IsDerivativeTypeTrendShiftAny &&
				// Don't allow custom alerts for pageload sub-metric unless it is PageResponseCodes type
				(!DoTreatAsPageFailure || _alertTypeId == (byte)AvailableAlertType.PageResponseCodes) &&
				(DoTreatAsMovingWindow ||
				SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBgp)) &&
				0L < (monitorTypeBitFlags & _monitorTypeBitFlags);
			if (isPermittedForRealTimeAlerts)
			{
				// A positive interval count replaces the run time with the threshold window
				// length, which is then checked against the limit again.
				if (0 < _thresholdReportTimeIntervalCount)
				{
					runMinutes = _thresholdReportTimeIntervalCount * MinAlertIntervalsToCheck;
				}
				isPermittedForRealTimeAlerts = (runMinutes <= maxMinutesAllowed);
				// Raises maxThresholdWindowMinutes across calls to the largest permitted window.
				// Example: a window of 40 with a limit of 60 is permitted and lifts a current
				// maximum of 30 to 40.
				if (isPermittedForRealTimeAlerts && runMinutes > maxThresholdWindowMinutes)
				{
					maxThresholdWindowMinutes = runMinutes;
				}
			}
			// Caches the verdict on the item only when the caller asks for it.
			if (setIsPermittedForRealTimeAlerts)
			{
				_isPermittedForRealTimeAlerts = isPermittedForRealTimeAlerts;
			}
			return isPermittedForRealTimeAlerts;
		}

		/// <summary>
		/// Decides from the level transition and the elapsed span whether a notification or
		/// reminder is due. A change of level generally fires at once, and staying at the same
		/// level waits for the matching reminder frequency.
		/// </summary>
		public bool CheckAlertReminderFrequency(TimeSpan span,
			AvailableNotificationLevel notificationLevelNew,
			AvailableNotificationLevel notificationLevelPrev)
		{
			bool isReminderDue = false;
			switch (notificationLevelNew)
			{
				case AvailableNotificationLevel.Critical:
					// Moving to Critical from Ok or Warning is due at once. Staying at Critical is
					// never due here.
					if ((AvailableNotificationLevel.Ok == notificationLevelPrev) ||
						(AvailableNotificationLevel.Warning == notificationLevelPrev))
					{
						isReminderDue = true;
					}
					break;
				case AvailableNotificationLevel.Ok:
					// Moving to Ok from Critical is due at once. From Ok or Warning it waits for
					// ReminderFreqMinutes when that is positive, and from any other level it is
					// never due.
					if ((AvailableNotificationLevel.Ok != notificationLevelPrev) &&
						(AvailableNotificationLevel.Warning != notificationLevelPrev))
					{
						if (AvailableNotificationLevel.Critical == notificationLevelPrev)
						{
							isReminderDue = true;
						}
					}
					else
					{
						int reminderFreqMinuters = ReminderFreqMinutes;
						if (0 < reminderFreqMinuters)
						{
							isReminderDue = span.TotalMinutes >= (double)reminderFreqMinuters;
						}
					}
					break;
				case AvailableNotificationLevel.Warning:
					// Moving to Warning from Ok or Critical is due at once. Staying at Warning
					// checks the critical reminder frequency first, then the warning frequency
					// only when _alertTriggerLevelId is 0. Example: span 30, critical frequency 0,
					// warning frequency 20 gives due.
					switch (notificationLevelPrev)
					{
						case AvailableNotificationLevel.Ok:
						case AvailableNotificationLevel.Critical:
							isReminderDue = true;
							break;
						case AvailableNotificationLevel.Warning:
							{
								int reminderFreqMinutersCritical = _reminderFreqMinutesCritical;
								if (0 < reminderFreqMinutersCritical)
								{
									isReminderDue = span.TotalMinutes >= reminderFreqMinutersCritical;
								}
							}
							if (!isReminderDue && 0 == _alertTriggerLevelId)
							{
								int reminderFreqMinutesWarning = _reminderFreqMinutesWarning;
								if (0 < reminderFreqMinutesWarning)
								{
									isReminderDue = span.TotalMinutes >= reminderFreqMinutesWarning;
								}
							}
							break;
					}
					break;
			}
			return isReminderDue;
		}

		/// <summary>
		/// Returns null when the chosen range end is unset or the previous value is 0. The sign of
		/// the range is ignored. Example: a percentage decrease of 25 applied to 80 gives 60.
		/// Operators other than the four percentage ones return the previous value unchanged.
		/// </summary>
		private double? GetPercentageChangedPreviousValue(double previousValue, bool useRangeStart)
		{
			double? percentageChangedPreviousValue = null;
			double? triggerRange = useRangeStart ? _triggerRangeStart : _triggerRangeEnd;
			if (triggerRange.HasValue &&
				0.0 != previousValue)
			{
				double percentageChange = Math.Abs(triggerRange.Value);
				percentageChangedPreviousValue = previousValue;
				if (0.0 != previousValue)
				{
					switch ((AvailableOperatorType)_triggerOperatorTypeId)
					{
						case AvailableOperatorType.IsPercentageDecreaseGreaterThan:
						case AvailableOperatorType.IsPercentageDecreaseLessThan:
							percentageChangedPreviousValue =
								previousValue * (100.0 - percentageChange) / 100.0;
							break;
						case AvailableOperatorType.IsPercentageIncreaseGreaterThan:
						case AvailableOperatorType.IsPercentageIncreaseLessThan:
							percentageChangedPreviousValue =
								previousValue * (100.0 + percentageChange) / 100.0;
							break;
					}
				}
			}
			return percentageChangedPreviousValue;
		}

		/// <summary>
		/// Only three filter types can match here; any other type, including a NodeCidr type that
		/// reaches this method, yields false.
		/// </summary>
		private bool IsFilterMatch(string name, byte stepIndex = 0, bool isLastStep = false)
		{
			bool isMatch = false;
			switch (_filterType)
			{
			case AvailableAlertGroupItemFilterType.TransactionStepIndex:
				// A configured index needs a positive stepIndex equal to it. With no usable index
				// configured, only the last step matches.
				if (_transactionStepIndex.HasValue)
				{
					if (0 < stepIndex)
					{
						isMatch = (_transactionStepIndex.Value == stepIndex);
					}
				}
				else if (isLastStep)
				{
					isMatch = true;
				}
				break;
			case AvailableAlertGroupItemFilterType.TransactionStepType:
				// A null or empty name, or a missing step-type regex, never matches.
				if (!string.IsNullOrEmpty(name) && _regexStepTypeName != null)
				{
					isMatch = _regexStepTypeName.Match(name).Success;
				}
				break;
			case AvailableAlertGroupItemFilterType.HighestSeverityNodeOnly:
				isMatch = true;
				break;
			}
			return isMatch;
		}

		/// <summary>
		/// Returns true on the first range that contains the address. An exception from a range
		/// check is swallowed and leaves the result false.
		/// </summary>
		private bool IsFilterAddressMatch(byte[] addressBytes)
		{
			bool isMatch = false;
			if (null != _listAddressStepType)
			{
				try
				{
					foreach (RestrictedIPData restrictedIPData in _listAddressStepType)
					{
						isMatch = restrictedIPData.IsMatch(addressBytes);
						if (isMatch)
						{
							break;
						}
					}
				}
				catch (Exception)
				{
				}
			}
			return isMatch;
		}

#region TracingAlerts
		/// <summary>
		/// Composes the request only once per cache lifetime, under the lock. A failed compose
		/// caches null, so it is retried on every get. When the item is not a tracing alert, both
		/// the cache and the error message are dropped.
		/// </summary>
		public JsonObject JsonTracingAlertRequest
		{
			get
			{
				if (IsAlertTracing)
				{
					lock (_lockTracingAlertRequest)
					{
						if (null == _jsonTracingAlertRequest)
						{
							_jsonTracingAlertRequest = ComposeTracingAlertRequest();
						}
					}
				}
				else
				{
					_jsonTracingAlertRequest = null;
					_mostRecentTracingAlertRequestErrorMsg = null;
				}
				return _jsonTracingAlertRequest;
			}
		}
		public string MostRecentTracingAlertRequestErrorMsg
		{
			get
			{
				lock (_lockTracingAlertRequest)
				{
					return _mostRecentTracingAlertRequestErrorMsg;
				}
			}
		}

		/// <summary>
		/// Clamps the window to between 5 minutes and TimeFrameMinutesMax, so a product of 0 still
		/// gives 5.
		/// </summary>
		public int TracingAlertTimeFrameMinutes
		{
			get
			{
				// allow between 5 and max minutes
				return Math.Max(5, Math.Min(TimeFrameMinutesMax,
					_thresholdReportTimeIntervalCountOriginal * MinAlertIntervalsToCheck));
			}
		}
		/// <summary>
		/// Forces the next JsonTracingAlertRequest read to compose a fresh request.
		/// </summary>
		public void ClearTracingAlertRequest()
		{
			lock (_lockTracingAlertRequest)
			{
				_jsonTracingAlertRequest = null;
				_mostRecentTracingAlertRequestErrorMsg = null;
			}
		}
		/// <summary>
		/// Runs while the getter holds the lock. The checks run in order and the first failure
		/// returns null. The type and filter-count checks record an error message; the rest leave
		/// it to their helpers. On success it builds query filters, dimensions, a single metric
		/// holding its name, type and threshold comparison, and the time frame.
		/// </summary>
		private JsonObject ComposeTracingAlertRequest()
		{
			_mostRecentTracingAlertRequestErrorMsg = null;
			if (!IsAlertTracing)
			{
				_mostRecentTracingAlertRequestErrorMsg = string.Format("Not a tracing alert: {0}", (AvailableAlertType)_alertTypeId);
				return null;
			}
			if (0 == CountFilters)
			{
				_mostRecentTracingAlertRequestErrorMsg = "Missing filters";
				return null;
			}
			string insightIndicatorKey;
			string metricType;
			if (!GetTracingAlertRequestMetric(out insightIndicatorKey, out metricType))
			{
				return null;
			}
			List<JsonObject> jsonObjectsQueryFilters;
			if (!GetTracingAlertRequestQueryFilters(out jsonObjectsQueryFilters))
			{
				return null;
			}
			JsonObject jsonThresholdComparison;
			if (!GetTracingAlertRequestMetricThresholdComparison(out jsonThresholdComparison))
			{
				return null;
			}
			List<JsonObject> jsonDimensions = GetTracingAlertRequestDimensions();
			Dictionary<string, JsonObject> jsonProperties = new Dictionary<string, JsonObject>()
			{
				{ TracingAlertsKeyQueryFilters, new JsonObject(jsonObjectsQueryFilters) },
				{
					TracingAlertsKeyDimensions, new JsonObject(jsonDimensions)
				},
				{
					TracingAlertsKeyMetrics, new JsonObject(new List<JsonObject>()
					{
						new JsonObject(new Dictionary<string, JsonObject>()
						{
							{ "name", new JsonObject(insightIndicatorKey) },
							{ TracingAlertsKeyMetricType, new JsonObject(metricType) },
							{ TracingAlertsKeyMetricThresholdComparison, jsonThresholdComparison }
						})
					})
				},
				{ TracingAlertsKeyTimeFrameMinutes, new JsonObject(TracingAlertTimeFrameMinutes) }
			};
			return new JsonObject(jsonProperties);
		}

#endregion TracingAlerts


	}
}
