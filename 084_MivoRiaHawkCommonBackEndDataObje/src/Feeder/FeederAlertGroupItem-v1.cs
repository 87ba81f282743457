using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Misc;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.BackEndDataObjects.Badge;
using MivoRia.Hawk.Common.Interfaces.Authentication;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public partial class FeederAlertGroupItem : BaseVersionedData, ICloneable, IComparable<FeederAlertGroupItem>, IDataValidator, IEquatable<FeederAlertGroupItem>,
		IIsActive,
		IJsonReaderWriter,
		IFeederSyntheticNodeTestDictionaryReaderWriter,
		IFeederSyntheticNodeTestByteDictionaryReaderWriter,
		IKey,
		IMonitorHeaderContentFooterPivoted,
		IName,
		IRandomize
	{
		#region Private (serialized) methods

		/// <summary>
		/// Clear all three matchers first, so that at most one of them reflects the current trigger
		/// text and an empty trigger leaves none.
		/// </summary>
		private void PrepareMatch()
		{
			_regexMatch = null;
			_listAddressMatch = null;
			_setMatchExactValues = null;
			
			if (!string.IsNullOrEmpty(_triggerRegexMatch))
			{
				bool doRegEx = false;
				var alertType = (AvailableAlertType)_alertTypeId;
				var subType = (AvailableAlertSubtype)_alertSubtypeId;

				switch (alertType)
				{
					case AvailableAlertType.AlertTypeAlarmTabAlert: doRegEx = (subType == AvailableAlertSubtype.AlarmTabAlertAlarmEvent ||
						subType == AvailableAlertSubtype.AlarmTabAlertTraceEvent); break;

					case AvailableAlertType.FirewallExit: doRegEx = DoMatchByAsn; break;

					case AvailableAlertType.AlertTypeBgpEvent: doRegEx = subType == AvailableAlertSubtype.BgpEvent; break;
				}

				// These alert types compare whole values exactly, so the list splits into a set
				// and no regex is built. With an empty or separator-only list the set stays empty
				// and nothing matches.
				if (doRegEx)
				{
					//not regex match, got to do a match exact on all values since it is too expensive to match complex regex
					var arValues = _triggerRegexMatch.Split(SeparatorChars);
					int length = arValues.Length;

					if (0 < length)
					{
						_setMatchExactValues = new HashSet<string>();

						//don't optimize - the optimized regex contains the original elements which we don't want in a just a comparison
						for (int i = 0; i < length; ++i)
						{
							var value = arValues[i].Trim();
							if (!string.IsNullOrEmpty(value))
								_setMatchExactValues.Add(value);
						}
					}
				}
				else
				{
					switch (alertType)
					{
						case AvailableAlertType.FirewallEntry:
						case AvailableAlertType.FirewallExit:

							//NOTE: if this gets changed from unoptimized, check query filter request composition 
							var arValues = _triggerRegexMatch.Split(SeparatorChars);
							int length = arValues.Length;
							if (0 < length)
							{
								_listAddressMatch = new List<RestrictedIPData>(length);

								for (int i = 0; i < length; ++i)
								{
									var value = arValues[i].Trim();
									if (!string.IsNullOrEmpty(value))
									{
										var address = new RestrictedIPData();
										if (address.Parse(value, true) && address.Address != null)
											_listAddressMatch.Add(address);
									}
								}

								// An empty list is reset to null, so a list that is not null
								// always holds at least one address.
								if (_listAddressMatch.Count == 0)
									_listAddressMatch = null;
							}

							if (_listAddressMatch == null && alertType == AvailableAlertType.FirewallExit)
								_regexMatch = _triggerRegexMatch.OptimizeRegularExpression(RegexOptions.IgnoreCase, false);

							break;

						default: _regexMatch = _triggerRegexMatch.OptimizeRegularExpression(RegexOptions.IgnoreCase, false); break;
					}
				}
			}
		}

		/// <summary>
		/// Pass doPrepareMatch false only when PrepareMatch runs later; until then the matchers
		/// still reflect the old trigger text.
		/// </summary>
		private void UpdateTriggerRegexMatch(string value, bool doPrepareMatch)
		{
			ConfigParameter.SetMember(ref _triggerRegexMatch, value, TriggerRegexMatchMaxLength,
				RandomizeTriggerRegexMatchKey);

			if (doPrepareMatch)
				PrepareMatch();
		}

		/// <summary>
		/// At most one matcher is set, and it depends on the filter type. An empty value leaves all
		/// three null.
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
					case AvailableAlertGroupItemFilterType.StepIndex:
						byte stepIndex;
						// Only 1 to 30 is accepted as a step index; 0, values above 30 and
						// non-numeric text leave _transactionStepIndex null, and the filter then
						// matches only the last step.
						if (byte.TryParse(_filterTypeValue, out stepIndex) && 0 < stepIndex && stepIndex <= 30)
							_transactionStepIndex = stepIndex;
						break;

					case AvailableAlertGroupItemFilterType.StepName: _regexStepTypeName = _filterTypeValue.OptimizeRegularExpression(RegexOptions.IgnoreCase, false); break;
					
					case AvailableAlertGroupItemFilterType.StepAddress:
						//NOTE: if this gets changed from unoptimized, check query filter request composition 
						var arValues = _filterTypeValue.Split(SeparatorChars);
						int length = arValues.Length;
						if (0 < length)
						{
							_listAddressStepType = new List<RestrictedIPData>(length);

							for (int i = 0; i < length; ++i)
							{
								var value = arValues[i].Trim();
								if (!string.IsNullOrEmpty(value))
								{
									var address = new RestrictedIPData();
									if (address.Parse(value, true) && address.Address != null)
										_listAddressStepType.Add(address);
								}
							}

							// As with the trigger addresses, a list that is not null always holds
							// at least one address.
							if (_listAddressStepType.Count == 0)
								_listAddressStepType = null;
						}
						break;
				}
			}
		}
		
		private void SetFlags(AvailableAlertGroupItemFlags flags, bool value)
		{
			if (value)
				_alertGroupItemBitFlags |= (int)flags;
			else
				_alertGroupItemBitFlags &= ~(int)flags;
		}

		private void ClearLight()
		{
			_associatedObjectId = 0;
			_alertGroupItemBitFlags = 0;
			_alertInstructions = null;
			_dataTypeId = 1;
			_dataTypeModifier = 0;
			_derivativeTypeId = default(byte);
			_dimensionTypeId = default(byte);
			DisplayTestTypeBitFlags = 0;
			_dnsRecordTypeId = null;
			_dnsRecordTypeBitFlags = 0;
			_dnsTtl = null;
			DnsNameFilter = null;
			_filterType = AvailableAlertGroupItemFilterType.None;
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
			ThresholdCritical = 0;
			ThresholdNodeToNodeCorrelation = 0;
			ThresholdSeverity = 1;
			_thresholdUniqueUsers = null;
			ThresholdWarningReportTimeIntervalCount = 0;
			_triggerConsecutiveRuns = null;
			AnalyticsMetricTypeId = null;

			// Changes to the fields above can change the tracing request, so the cached request is
			// dropped.
			ClearTracingAlertRequest();
		}
		
		#endregion

		#region dns name filter

		/// <summary>
		/// Whether the dns name matches the dns name filter (no filter matches all)
		/// </summary>
		public bool IsMatchDnsName(string dnsName) => _dnsRegexMatch == null || _dnsRegexMatch.IsMatch(dnsName ?? string.Empty);
		
		#endregion

		#region public methods

		/// <summary>
		/// Check whether this trigger value reported enough times to constitute an actionable error and whether it needs promotion
		/// </summary>
		public bool IsThresholdReached(long triggerCounter, double triggerPercentage)
		{
			// A counter of 0 or less never triggers, whatever the percentage.
			bool returnValue = 0 < triggerCounter;

			if (returnValue)
			{
				//it can have threshold in any combination using min value (threshold, critical threshold, percentage threshold, min samples)
				//any combination of these 3 can promote a warning to critical

				//for historical reasons, threshold has default OPERATOR type AND which translates to full legacy backwards compatibility

				if (!_thresholdUsesOrOperator)
				{
					//Operator is AND: need to satisfy all, regardless of whether they are specified or not - unreported is not satisfied!!!
					returnValue = triggerCounter >= _threshold && triggerPercentage >= _thresholdPercentage;
				}
				else //Operator is OR
				{
					//either of the specified ones will satisfy, also, since we default to warning - if neither is set it meets it

					//at least one needs to be set to override default run once success mode, otherwise it needs to meet the minimum
					if (0 < _threshold)
					{
						returnValue = triggerCounter >= _threshold;

						if (!returnValue && 0 < _thresholdPercentage)
							returnValue = triggerPercentage >= _thresholdPercentage;
					}
					else if (0 < _thresholdPercentage)
						returnValue = triggerPercentage >= _thresholdPercentage;
				}
			}

			return returnValue;
		}

		public bool IsThresholdReached(long triggerCounter, out bool isPromotedToCritical)
		{
			// A threshold of 0 or less still needs at least one hit, so a counter of 0 never
			// triggers.
			bool returnValue = triggerCounter >= Math.Max(1, Threshold);
			
			// Promotion to critical needs the warning to be reached first; with ThresholdCritical
			// 5, a counter of 4 stays warning and 5 or more becomes critical.
			isPromotedToCritical = returnValue && IsWarningPromotableToCriticalViaThresholds && 
				triggerCounter >= ThresholdCritical;

			return returnValue;
		}
		
		/// <summary>
		/// Check whether this trigger value is within the limits set - used in simple value and numeric value check for HTTP and DNS response codes
		/// </summary>
		public bool IsValueTriggered(double value)
		{
			bool isCritical = false;
			
			return IsValueTriggered(value, ref isCritical);
		}

		/// <summary>
		/// Check whether this trigger value is within the limits set - used in simple value and numeric value check for HTTP and DNS response codes
		/// </summary>
		public bool IsValueTriggered(double value, ref bool isCritical)
		{
			return IsValueTriggered((AvailableOperatorType)_triggerOperatorTypeId, IsWarningPromotableToCritical, value, ref isCritical, 
				_triggerRangeStart, _triggerRangeEnd);
		}

		/// <summary>
		/// Check whether the incoming address matches this alert item - Firwall entry/exit switcher
		/// Such an item is configured with single and/or range IP address values
		/// </summary>
		public bool IsValueTriggered(IPAddress address)
		{
			if (_listAddressMatch == null)
				return false;

			bool isException;
			bool isMatch = IsMatch(address, out isException);

			bool returnValue = false;
			// When matching throws, the result is false even for NotEquals, so an error never
			// counts as a trigger.
			if (!isException)
				returnValue = IsOperatorTypeNotEquals ? !isMatch : isMatch;

			return returnValue;
		}

		public bool IsMatch(IPAddress address) => IsMatch(address, out _);

		public bool IsMatch(IPAddress address, out bool isException)
		{
			bool isMatch = false;
			isException = false;

			try
			{
				if (_listAddressMatch != null)
				{
					foreach (var item in _listAddressMatch)
					{
						isMatch = item.IsMatch(address);

						if (isMatch)
							break;
					}
				}
				else if (_regexMatch != null)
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
		/// Check whether this trigger value is within the limits set - temporarily this applies to BGP Origin activation - key match
		/// </summary>
		public bool IsValueTriggered(string value)
		{
			// Only the regex is used here; an item with only exact values or addresses never
			// triggers on a string.
			if (_regexMatch == null)
				return false;

			bool isException;
			bool isMatch = IsMatch(value, out isException);

			bool returnValue = false;
			if (!isException)
				returnValue = IsOperatorTypeNotEquals ? !isMatch : isMatch;

			return returnValue;
		}

		/// <summary>
		/// This one does not stidctly check for the reverse bool value because it can be called when we determin OK/NotOK state for a given alert too
		/// </summary>
		public bool IsExactValueTriggered(string value, bool doOperatorTypeNotEqualsCheck = true)
		{
			if (_setMatchExactValues == null || string.IsNullOrEmpty(value))
				return false;

			//NOTE: case insensitive must be supported arriving to this point and value needs to come in normalized
			var returnValue = _setMatchExactValues.Contains(value);

			// When doOperatorTypeNotEqualsCheck is false, the raw membership is returned, so
			// OK/NotOK checks see the match itself and not the inverted value.
			return doOperatorTypeNotEqualsCheck && IsOperatorTypeNotEquals ? !returnValue : returnValue;
		}

		public bool IsMatch(string value) => IsMatch(value, out _);

		public bool IsMatch(string value, out bool isException)
		{
			isException = false;

			if (_regexMatch == null)
				return false;

			var returnValue = false;
			try
			{
				returnValue = _regexMatch.Match(value ?? string.Empty).Success;
			}
			catch (Exception)
			{
				isException = true;
			}

			return returnValue;
		}

		/// <summary>
		/// Check whether this trigger value is within the limits set - this is especially meant for walker ping and traceroute numeric fields and TTL filtering. It will cater for a value
		/// behind the scenes since we need to know which value was exceeded
		/// </summary>
		public bool IsValueTriggeredWithNumericCheck(string value, ref bool isCritical, ref string errorValue)
		{
			if (_regexMatch == null)
				return false;

			bool returnValue = false;
			bool isMatch = false;
			try
			{
				//NOTE: in FQL, RegexMatch gets translated this way: relation.EqualsNotEquals_RegexMatch: pq.Regex == null ? queryRelation : DB.Function.RegExMatch(column, pq.Regex),
				//change this at hawkquerylanguage.cs
				var match = _regexMatch.Match(value ?? string.Empty);
				isMatch = match.Success;

				// Equals triggers on a match. Every other operator triggers on no match, and a
				// match then falls through to the numeric check below.
				switch ((AvailableOperatorType)_triggerOperatorTypeId)
				{
					case AvailableOperatorType.Equals: returnValue = isMatch; break;
					default: returnValue = !isMatch; break;
				}
				
				double numValue;

				//NOTE: group 0 is the whole input in the group collection - this applies to DnsResponseTimeMs with - at the time of writing - only property ["Dns Response Time"] supported
				if (isMatch && !returnValue && 1 < match.Groups.Count && double.TryParse(match.Groups[1].ToString(), out numValue))
				{
					returnValue = IsValueTriggered(numValue, ref isCritical); //Number
					if (returnValue)
						errorValue = numValue.ToString("f3", System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			catch (Exception)
			{
			}

			return returnValue;
		}

		/// <summary>
		/// Whether we have a filter match on the value passed
		/// </summary>
		public bool IsFilterMatch(string name, IPAddress address, byte stepIndex = 0, bool isLastStep = false)
		{
			if (_filterType != AvailableAlertGroupItemFilterType.StepAddress)
				return IsFilterMatch(name, stepIndex, isLastStep);

			// A null address never matches an address filter.
			return address != null ? IsFilterAddressMatch(address.GetAddressBytes()) : false;
		}
		
		/// <summary>
		/// Whether we have a filter match on the value passed
		/// </summary>
		public bool IsFilterMatch(string name, IPAddressStruct? address, byte stepIndex = 0, bool isLastStep = false)
		{
			if (_filterType != AvailableAlertGroupItemFilterType.StepAddress)
				return IsFilterMatch(name, stepIndex, isLastStep);

			return address != null ? IsFilterAddressMatch(address.Value.GetAddressBytes(null)) : false;
		}

		public bool IsPercentageChangeTriggered(double previousValue, double currentValue, ref bool isCritical)
		{
			double? rangeStart = GetPercentageChangedPreviousValue(previousValue, true);
			double? rangeEnd = GetPercentageChangedPreviousValue(previousValue, false);

			return IsValueTriggered((AvailableOperatorType)_triggerOperatorTypeId, IsWarningPromotableToCritical,
				currentValue, ref isCritical, rangeStart, rangeEnd);
		}

		public bool IsDerivativeTrendShiftTriggered(double trendShiftValue, ref bool isCritical)
		{
			// A range start below DerivativeTrendShiftTriggerMin falls back to the default, so a
			// trend shift is never checked against a smaller start.
			double rangeStart = _triggerRangeStart != null && DerivativeTrendShiftTriggerMin <= _triggerRangeStart ? 
				_triggerRangeStart.Value : DerivativeTrendShiftTriggerDefault;

			double? rangeEnd = null;
			// The range end is used only when it lies above the start, and it is capped at 3; with
			// a start of 1 and an end of 5 the end becomes 3.
			if (_triggerRangeEnd != null && rangeStart < _triggerRangeEnd)
				rangeEnd = Math.Min(_triggerRangeEnd.Value, 3f);

			return IsValueTriggered((AvailableOperatorType)_triggerOperatorTypeId, IsWarningPromotableToCritical,
				trendShiftValue, ref isCritical, rangeStart, rangeEnd);
		}

		public bool IsDisplayTestTypeMatch(AvailableDisplayTestType testTypeDisplay) => 
			DisplayTestTypeBitFlags == 0 || 0 < (DisplayTestTypeBitFlags & (1L << (byte)testTypeDisplay));

		public bool IsSyntheticErrorTypeMatch(AvailableSyntheticErrorType errorType)
		{
			bool returnValue = false;
			
			// Null or zero flags mean no error type matches. This is the opposite of the display
			// test type check, where 0 matches all.
			if (0 < _syntheticErrorTypeBitFlags)
			{
				// Error types start at 1 and map to bit 0, so type 1 tests bit 0 and type 3 tests
				// bit 2. A value of 0 or less never matches.
				int index = ((int)errorType) - 1;

				if (0 <= index)
					returnValue = 0 < (_syntheticErrorTypeBitFlags.Value & (1 << (byte)index));
			}

			return returnValue;
		}

		/// <summary>
		/// Caller is expected to have set IsActive, IsNeededForAlertTestReportFileStorage
		/// </summary>
		public bool IsAllowedForRealTimeAlerts(int runMinutes, long monitorTypeBitFlags, ref int maxThresholdWindowMinutes, int maxMinutesAllowed = 60, bool setIsPermittedForRealTimeAlerts = false)
		{
			// All conditions must hold. When setIsPermittedForRealTimeAlerts is true,
			// maxThresholdWindowMinutes is raised only for an item that passes.
			var returnValue = _isActive &&

				runMinutes <= maxMinutesAllowed && //this eliminates most

				//alerts needed for report file
				(!IsNeededForAlertTestReportFileStorage) &&

				//synthetic errors
				(DoTreatAsMovingWindow || 
				SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBgp)) && //RealTimeAlert is the dispositive

				//derivative type - needs to ignore such eventuality - they can not not be serviced now
				(!IsDerivativeTypeTrendShiftAny) &&

				//monitor types
				0 < (monitorTypeBitFlags & _monitorTypeBitFlags) &&

				(!DoTreatAsPageFailure || _alertTypeId == (byte)AvailableAlertType.BgpEvent);

			if (returnValue)
			{
				//we use max value for the whole BADGE when interval count spec is set - so the max value will be DEMINED since - at the time of writing - the max alert window for the tests is 60 minutes
				if (0 < _thresholdReportTimeIntervalCount)
					runMinutes = _thresholdReportTimeIntervalCount * MinAlertIntervalsToCheck;

				returnValue = runMinutes <= maxMinutesAllowed;
				if (returnValue && runMinutes > maxThresholdWindowMinutes)
					maxThresholdWindowMinutes = runMinutes;
			}

			//set the flag - false disables
			if (setIsPermittedForRealTimeAlerts)
				_isPermittedForRealTimeAlerts = returnValue;

			return returnValue;
		}

		/// <summary>
		/// Check whether an alert test is truly reminded
		/// This checks for valid notification states and level transitioning first and the checks the possible frequencies
		/// </summary>
		public bool CheckAlertReminderFrequency(TimeSpan span, AvailableNotificationLevel notificationLevelNew, AvailableNotificationLevel notificationLevelPrev)
		{
			bool returnValue = false;

			int alertReminderFrequencyMinutes;

			// A change of level always notifies, except that OK to OK never does. A repeat at the
			// same level, or critical dropping to warning, notifies only after the reminder
			// minutes have passed; 0 minutes disables that reminder.
			switch (notificationLevelNew)
			{
				case AvailableNotificationLevel.Ok:
					
					switch (notificationLevelPrev)
					{
						case AvailableNotificationLevel.Warning:
						case AvailableNotificationLevel.Critical: returnValue = true; break;
					}
					break;
				
				case AvailableNotificationLevel.Warning:

					switch (notificationLevelPrev)
					{
						case AvailableNotificationLevel.Ok: returnValue = true; break;
						case AvailableNotificationLevel.Critical:
						case AvailableNotificationLevel.Warning:

							alertReminderFrequencyMinutes = ReminderFreqMinutes;
							if (0 < alertReminderFrequencyMinutes)
								returnValue = span.TotalMinutes >= alertReminderFrequencyMinutes;

							break;
					}
					break;

				case AvailableNotificationLevel.Critical:

					switch (notificationLevelPrev)
					{
						case AvailableNotificationLevel.Ok:
						case AvailableNotificationLevel.Warning: returnValue = true; break;
						case AvailableNotificationLevel.Critical:

							alertReminderFrequencyMinutes = _reminderFreqMinutesCritical;
							if (0 < alertReminderFrequencyMinutes)
								returnValue = span.TotalMinutes >= alertReminderFrequencyMinutes;

							// A repeated critical on an item that triggers at warning level may
							// also remind on the warning interval, whichever interval elapses
							// first.
							if (!returnValue && _alertTriggerLevelId == (byte)AvailableAlertTriggerLevel.Warning)
							{
								alertReminderFrequencyMinutes = _reminderFreqMinutesWarning;
								if (0 < alertReminderFrequencyMinutes)
									returnValue = span.TotalMinutes >= alertReminderFrequencyMinutes;
							}

							break;
					}
					break;
			}

			return returnValue;
		}

		/// <summary>
		/// Returns the previous value adjusted by the percentage range of a percentage change operator
		/// </summary>
		private double? GetPercentageChangedPreviousValue(double previousValue, bool useRangeStart)
		{
			double? returnValue = null;

			//NOTE: for operator LessThan & GreaterThan are considered as LessThanOrEqual & GreaterThanOrEqual
			var rangePercentage = useRangeStart ? _triggerRangeStart : _triggerRangeEnd;

			// A previous value of 0 yields null for both range ends, since no percentage of zero
			// can describe a change.
			if (rangePercentage != null && !(0 == previousValue))
			{
				double abs = Math.Abs(rangePercentage.Value);
				returnValue = previousValue;

				if (!(0 == previousValue))
				{
					switch ((AvailableOperatorType)_triggerOperatorTypeId)
					{
						case AvailableOperatorType.PercentageDecreaseLessThan:
						case AvailableOperatorType.PercentageDecreaseGreaterThan:

							//we know that for decrease the range start goes with the lesser absolute threshold value, helping our equation
							returnValue = previousValue * (100.0 - abs) / 100.0;
							break;

						default:
							returnValue = previousValue * (100.0 + abs) / 100.0;
							break;
					}
				}
			}

			return returnValue;
		}

		//THIS WOULD GET CALLED SINCE THE FULL CHECK NEED IS IMPLIED
		private bool IsFilterMatch(string name, byte stepIndex = 0, bool isLastStep = false)
		{
			bool returnValue = false;

			switch (_filterType)
			{
				case AvailableAlertGroupItemFilterType.StepIndex:

					// A configured step index only matches steps from 1 up. With no valid index,
					// the filter applies to the last step only.
					if (_transactionStepIndex != null)
					{
						if (0 < stepIndex)
							returnValue = _transactionStepIndex == stepIndex;
					}
					else if (isLastStep)
					{
						returnValue = true;
					}

					break;

				case AvailableAlertGroupItemFilterType.StepName:

					if (!string.IsNullOrEmpty(name) && _regexStepTypeName != null)
						returnValue = _regexStepTypeName.Match(name).Success;
					break;

				//NOTE: can we cache the so-called binary address??? NO! Cert handling is affected in at least one use case (Monitor tree on select SSL producing a raw string compare)
				case AvailableAlertGroupItemFilterType.StepAddress:

					//NOTE: we did not get a value, since it comes from a GlobalAddress lookup
					break;

				case AvailableAlertGroupItemFilterType.Any:
					returnValue = true;
					break;
			}

			return returnValue;
		}
		
		private bool IsFilterAddressMatch(byte[] addressBytes)
		{
			bool returnValue = false;

			if (_listAddressStepType != null)
			{
				try
				{
					foreach (var item in _listAddressStepType)
					{
						returnValue = item.IsMatch(addressBytes);

						if (returnValue)
							break;
					}
				}
				catch (Exception)
				{
				}
			}

			return returnValue;
		}

		#endregion

		#region alert tracing requests

		//public properties

		public void ClearTracingAlertRequest()
		{
			lock (_lockTracingAlertRequest)
			{
				_jsonTracingAlertRequest = null;
				_mostRecentTracingAlertRequestErrorMsg = null;
			}
		}

		/// <summary>
		/// Legacy endpoints request
		/// </summary>
		public JsonObject JsonTracingAlertRequest
		{
			get
			{
				//we need this to be bullet proof to synchronization even though it is not expected to happen at AP
				if (IsAlertTracing)
				{
					lock (_lockTracingAlertRequest)
					{
						if (_jsonTracingAlertRequest == null)
							_jsonTracingAlertRequest = ComposeTracingAlertRequest();
					}
				}
				else
				{
					// When the item is not a tracing alert, the cache and the error are cleared
					// outside the lock.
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
		/// We are going to treat this interval as the T=Now - TimeFrameMinutes, 5 minutes being the absolute minimum
		/// </summary>
		public int TracingAlertTimeFrameMinutes => Math.Max(5, Math.Min(TimeFrameMinutesMax, 
			_thresholdReportTimeIntervalCountOriginal * MinAlertIntervalsToCheck));

		//private
		private JsonObject ComposeTracingAlertRequest()
		{
			_mostRecentTracingAlertRequestErrorMsg = null;

			// Each early return leaves the reason in _mostRecentTracingAlertRequestErrorMsg,
			// unless a helper returned false without setting it.
			if (!IsAlertTracing)
			{
				_mostRecentTracingAlertRequestErrorMsg = $"Not a tracing alert: {(AvailableAlertType)_alertTypeId}"; 
				return null;
			}

			if (CountFilters == 0)
			{
				_mostRecentTracingAlertRequestErrorMsg = "Missing filters";
				return null;
			}

			//metric
			string metricName;
			string metricType;
			if (!GetTracingAlertRequestMetric(out metricName, out metricType))
				return null;

			//query filters
			List<JsonObject> listQueryFilters;
			if (!GetTracingAlertRequestQueryFilters(out listQueryFilters))
				return null;

			//metricThresholdComparison
			JsonObject metricThresholdComparisonJson;
			if (!GetTracingAlertRequestMetricThresholdComparison(out metricThresholdComparisonJson))
				return null;
			
			//dimensions
			var listDimensions = GetTracingAlertRequestDimensions();
			
			return new JsonObject(new Dictionary<string, JsonObject>
			{
				{ TracingAlertsKeyQueryFilters, new JsonObject(listQueryFilters) },
				{ TracingAlertsKeyDimensions, new JsonObject(listDimensions) },

				//metric object
				{ TracingAlertsKeyMetrics, new JsonObject(new List<JsonObject>
					{
						new JsonObject(new Dictionary<string, JsonObject>
						{
							{ "name", new JsonObject(metricName) },
							{ TracingAlertsKeyMetricType, new JsonObject(metricType) },
							{ TracingAlertsKeyMetricThresholdComparison, metricThresholdComparisonJson }
						})
					}) 
				},

				{ TracingAlertsKeyTimeFrameMinutes, new JsonObject((long)TracingAlertTimeFrameMinutes) }
			});
		}

		#endregion
	}
}
