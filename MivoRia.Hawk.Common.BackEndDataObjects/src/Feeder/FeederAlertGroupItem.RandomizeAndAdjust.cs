/*
 * Fills a FeederAlertGroupItem with random values for tests, and adds helpers that map its subtype
 * to a tag type, match monitor types and subtypes, append to capped id and filter lists, and clamp
 * report interval counts once. Randomize draws Version first, because nearly every later branch
 * compares a threshold against it. It then sets defaults, fills type-specific fields in a switch
 * on the alert type, draws the shared fields, and runs a second switch that writes the trigger
 * range. Each deeper nested version block runs only when every enclosing threshold is also
 * exceeded. AutoAdjust saves the pre-adjust values in the *Original fields, and a flag keeps a
 * second call from overwriting them with values that are already clamped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederAlertGroupItem : BaseVersionedData,
        ICloneable, IComparable<FeederAlertGroupItem>, IDataValidator, IEquatable<FeederAlertGroupItem>, IIsActive, IJsonReaderWriter, IFeederSyntheticNodeTestDictionaryReaderWriter,
        IFeederSyntheticNodeTestByteDictionaryReaderWriter, IKey, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorContentPivoted, IName, IRandomize
    {
        /// <summary>
        /// Each RandomizeUtility call takes the parameters dictionary and a key constant that
        /// selects the setting for one field, so a test controls the generated values through the
        /// keys it supplies.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version must be drawn before anything else. A test such as "2 < Version" means the
            // block runs for Version 3 and above, so each nested level below narrows to newer
            // versions.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _alertGroupId = RandomizeUtility.RandomInt(parameters, RandomizeAlertGroupId);
            _alertTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAlertTypeId);
            // The subtype is cleared here and chosen again at the line after the range defaults,
            // once the alert type is known. Several branches below set it back to 0.
            _alertSubtypeId = 0;
            _alertTriggerLevelId = RandomizeUtility.RandomByte(parameters, RandomizeAlertTriggerLevelId);
            // The trigger type, operator and node threshold defaults below stay in place unless
            // the alert-type switch draws new values for them.
            _alertTriggerTypeId = (byte)AvailableAlertTriggerType.Percent;
            _triggerOperatorTypeId = (byte)AvailableOperator.None;
            // Endpoints are cleared so ids from an earlier call do not survive on items with
            // Version 22 or lower. This also hands a null list to RandomizeNumericList, which
            // receives the field by reference further down.
            _listEndpointIds = null;
            ClearLight();
            _nodeThresholdTypeId = (byte)AvailableNodeThresholdType.NotUsed;
            // Version 1 or 2 gets a 0 to 0 trigger range. Version 3 and up gets null bounds, and
            // the second switch fills them only with positive values. isActive is drawn from
            // Version 5, and the bit flags from Version 6.
            if (2 < Version)
            {
                _triggerRangeStart = null;
                _triggerRangeEnd = null;
                if (4 < Version)
                {
                    _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
                    if (5 < Version)
                    {
                        _alertGroupItemBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeAlertGroupItemBitFlags);
                    }
                }
            }
            else
            {
                _triggerRangeStart = 0;
                _triggerRangeEnd = 0;
            }
            // The subtype depends on the alert type, so it is drawn here, after the alert type has
            // been set.
            _alertSubtypeId = (ushort)GetRandomizedAlertSubTypeByAlertType((AvailableAlertType)_alertTypeId, parameters);

            // DerivativeTrendShiftHistoricalWindowDefault is used here as a version threshold.
            // Newer items draw the monitor flags as a long, and older ones only from the int
            // range.
            if (DerivativeTrendShiftHistoricalWindowDefault < Version)
            {
                _monitorTypeBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeMonitorTypeBitFlags);
            }
            else
            {
                _monitorTypeBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeMonitorTypeBitFlags);
            }
            
            // This is computed once from the monitor flags drawn just above. It later decides
            // whether random filters are generated.
            bool doForceRealUser = (_monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsRealUser) > 0;
            switch ((AvailableAlertType)_alertTypeId)
            {
                case AvailableAlertType.TransactionError:
                case AvailableAlertType.NextGenMonitor:
                case AvailableAlertType.ServiceAlert:
                case AvailableAlertType.EmailNotification:
                {
                    // These four alert types draw the trigger type, operator and node threshold
                    // type. The other types keep the Percent, None and NotUsed defaults.
                    _alertTriggerTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAlertTriggerTypeId);
                    _triggerOperatorTypeId = RandomizeUtility.RandomByte(parameters, RandomizeTriggerOperatorTypeId);
                    _nodeThresholdTypeId = RandomizeUtility.RandomByte(parameters, RandomizeNodeThresholdTypeId);
                    if ((AvailableAlertType)_alertTypeId == AvailableAlertType.EmailNotification ||
                        (AvailableAlertType)_alertTypeId == AvailableAlertType.NextGenMonitor)
                    {
                        // Email and NextGen items from Version 4 on get an associated object.
                        // Older ones lose the subtype that was just drawn.
                        if (3 < Version)
                        {
                            _associatedObjectId = RandomizeUtility.RandomInt(parameters, RandomizeAssociatedObjectId);
                        }
                        else
                        {
                            _alertSubtypeId = 0;
                        }
                    }
                    else if ((AvailableAlertType)_alertTypeId == AvailableAlertType.ServiceAlert && 17 < Version)
                    {
                        // From Version 18, a ServiceAlert with a positive metric type uses that
                        // metric in place of a subtype, so the subtype drops to 0. A zero or
                        // negative metric becomes null and the subtype is kept.
                        // IsAlertSubtypeMatch relies on this either-or state.
                        _metricTypeId = RandomizeUtility.RandomShort(parameters, RandomizeMetricTypeId);
                        if (0 < _metricTypeId)
                        {
                            _alertSubtypeId = 0;
                        }
                        else
                        {
                            _metricTypeId = null;
                        }
                    }

                    break;
                }
                case AvailableAlertType.DNSAlert:
                {
                    if (14 < Version)
                    {
                        // A drawn record type of 0 means none and is stored as null. Because the
                        // value was just assigned, reading .Value on the next line sees a number.
                        _dnsRecordTypeId = RandomizeUtility.RandomInt(parameters, RandomizeDnsRecordTypeId);
                        if (_dnsRecordTypeId.Value == 0)
                        {
                            _dnsRecordTypeId = null;
                        }

                        // Above JsonSizeV3, the single record type id is turned into a one-bit
                        // mask and then cleared, so only the mask remains. For example, id 5 gives
                        // 1 << 5 = 32. With no id, DoMatchByAsn supplies a preset mask instead.
                        if (JsonSizeV3 < Version)
                        {
                            if (_dnsRecordTypeId != null)
                            {
                                _dnsRecordTypeBitFlags = 1 << _dnsRecordTypeId.Value;

                                _dnsRecordTypeId = null;
                            }
                            else if (DoMatchByAsn)
                            {
                                _dnsRecordTypeBitFlags = MatchByAsnDnsRecordTypeBitFlags;
                            }
                        }

                        // A TTL of 0 is stored as null, and so is treated as unset.
                        _dnsTtl = RandomizeUtility.RandomLong(parameters, RandomizeDnsTtl);
                        if (0 == _dnsTtl)
                        {
                            _dnsTtl = null;
                        }

                        // The DNS name filter is drawn only above the
                        // DerivativeTrendShiftTotalWindowDefault version threshold. This nests
                        // inside the Version 15+ block.
                        if (DerivativeTrendShiftTotalWindowDefault < Version)
                        {
                            DnsNameFilter = RandomizeUtility.RandomString(parameters, RandomizeDnsNameFilter);
                        }
                    }
                    else
                    {
                        _alertSubtypeId = 0;
                    }

                    break;
                }
                case AvailableAlertType.AVAILABILITY_PERCENTAGE:
                case AvailableAlertType.AVAILABILITY_AVERAGE_RESPONSE_TIME:
                {
                    if (16 < Version)
                    {
                        // For AVAILABILITY_PERCENTAGE, the second switch below draws the operator
                        // again with its own key and overwrites this value. Only
                        // AVAILABILITY_AVERAGE_RESPONSE_TIME keeps it.
                        _triggerOperatorTypeId = RandomizeUtility.RandomByte(parameters, RandomizeTriggerOperatorTypeIdGlimpse);
                    }
                    break;
                }
                case AvailableAlertType.TagPercentFailure:
                {
                    // TagPercentFailure draws its trigger type with a dedicated key, while
                    // Location uses the shared key.
                    _alertTriggerTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAlertTriggerTypeIdTagFailure);
                    break;
                }
                case AvailableAlertType.Location:
                {
                    _alertTriggerTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAlertTriggerTypeId);
                    break;
                }
            }

            // The change date comes from the clock, not from the parameters, so two runs with
            // identical settings still differ in this field.
            _changeDate = DateTime.UtcNow;
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            // Filters are generated only for real-user items with Version 17 or above. A filter
            // whose type is already present is dropped, so the list can hold fewer than
            // countFilters entries. For example, a count of 3 with types A, B, A keeps 2 filters.
            if (doForceRealUser && 16 < Version)
            {
                byte countFilters = RandomizeUtility.RandomByte(parameters, RandomizeCountFilters);
                if (0 < countFilters)
                {
                    HashSet<AvailableLightCustomReportNonDateKey> availableLightCustomReportNonDateKeys = new HashSet<AvailableLightCustomReportNonDateKey>();
                    _listFilters = new List<FeederAlertGroupItemFilter>(countFilters);
                    for (byte index = 0; index < countFilters; index++)
                    {
                        FeederAlertGroupItemFilter filter = RandomizeUtility.RandomizeObject<FeederAlertGroupItemFilter>(parameters);
                        if (availableLightCustomReportNonDateKeys.Add(filter.FilterType))
                        {
                            _listFilters.Add(filter);
                        }
                    }
                }
            }

            // The notification groups come from a comma-separated string parsed with the invariant
            // culture, so "3,17" becomes [3, 17]. int.Parse throws a FormatException on any piece
            // that is not a number, including the empty piece in "3,,17".
            string strList = RandomizeUtility.RandomString(parameters, RandomizeNotificationGroupIds);
            if (strList != null)
            {
                string[] strs = strList.Split(',');
                if (0 < strs.Length)
                {
                    _listNotificationGroupIds = new List<int>(strs.Length);
                    foreach (string s in strs)
                    {
                        _listNotificationGroupIds.Add(int.Parse(s, CultureInfo.InvariantCulture));
                    }
                }
            }

            _notificationTypeId = RandomizeUtility.RandomByte(parameters, RandomizeNotificationTypeId);
            _reminderFreqMinutesWarning = RandomizeUtility.RandomShort(parameters, RandomizeReminderFreqMinutesWarning);
            _reminderFreqMinutesCritical = RandomizeUtility.RandomShort(parameters, RandomizeReminderFreqMinutesCritical);
            // Critical is passed first and warning second, both by reference, so VerifyRange can
            // adjust the pair in place. The order of the arguments decides which value it treats
            // as which bound.
            MathUtility.VerifyRange(ref _reminderFreqMinutesCritical, ref _reminderFreqMinutesWarning);
            _reportPriorityId = 0;
            // Critical defaults to 0 and severity to Warning. Only NextGenMonitor items with
            // Version 27 or above draw them.
            _threshold = RandomizeUtility.RandomLong(parameters, RandomizeThreshold);
            ThresholdCritical = 0;
            ThresholdSeverity = (byte)AvailableFeederAlertGroupItemSeverity.Warning;
            if ((AvailableAlertType)_alertTypeId == AvailableAlertType.NextGenMonitor && 26 < Version)
            {
                ThresholdCritical = RandomizeUtility.RandomLong(parameters, RandomizeThresholdCritical);
                if (0 != ThresholdCritical)
                {
                    // A nonzero critical threshold is lifted to at least threshold + 1. For
                    // example, threshold 100 with critical 40 becomes 101, while a critical of 0
                    // stays 0.
                    ThresholdCritical = Math.Max(_threshold + 1, ThresholdCritical);
                }

                if (JsonSizeV6 < Version)
                {
                    ThresholdSeverity = RandomizeUtility.RandomByte(parameters, RandomizeThresholdSeverity);
                }
            }

            _thresholdPercentage = RandomizeUtility.RandomFloat(parameters, RandomizeThresholdPercentage);
            _thresholdReportTimeIntervalCount = RandomizeUtility.RandomShort(parameters, RandomizeThresholdReportTimeIntervalCount);
            _historicalReportTimeIntervalCount = RandomizeUtility.RandomShort(parameters, RandomizeHistoricalReportTimeIntervalCount);
            // The interval counts are kept in order, with the threshold count as the first
            // argument and the historical count as the second.
            MathUtility.VerifyRange(ref _thresholdReportTimeIntervalCount, ref _historicalReportTimeIntervalCount);
            // The OR operator can be set only when both the threshold and the percentage are
            // positive. Because of short-circuiting, the random boolean is not even drawn
            // otherwise.
            _thresholdUsesOrOperator = (0 < _threshold) && (0 < _thresholdPercentage) && RandomizeUtility.RandomBoolean(parameters, RandomizeThresholdUsesOrOperator);

            // make sure in range is minimum <= maximum!
            bool isRange = _alertTriggerLevelId == (byte)AvailableAlertTriggerLevel.Range;
            // These locals reach the fields only in the AVAILABILITY_PERCENTAGE and
            // TransactionError/NextGenMonitor cases, and only when positive. Every other type
            // keeps the null or 0 range set earlier. The end is drawn only for a Range trigger
            // level, and is 0 otherwise.
            float triggerRangeStart = RandomizeUtility.RandomInt(parameters, RandomizeTriggerRangeStart);
            float triggerRangeEnd = isRange ? RandomizeUtility.RandomInt(parameters, RandomizeTriggerRangeEnd) : 0;
            switch ((AvailableAlertType)_alertTypeId)
            {
                case AvailableAlertType.AVAILABILITY_PERCENTAGE:
                {
                    // Availability percentage replaces the operator and both bounds with draws
                    // from its own keys. The pair is ordered only when the trigger level is Range.
                    _triggerOperatorTypeId = RandomizeUtility.RandomByte(parameters, RandomizeTriggerOperatorTypeIdAvailability);
                    triggerRangeStart = RandomizeUtility.RandomInt(parameters, RandomizeTriggerRangeStartAvailability);
                    if (isRange)
                    {
                        triggerRangeEnd = RandomizeUtility.RandomInt(parameters, RandomizeTriggerRangeEndAvailability);
                        MathUtility.VerifyRange(ref triggerRangeEnd, ref triggerRangeStart);
                    }
                    // Only positive bounds are stored, so a 0 leaves the field null on Version 3+
                    // items, or 0 on older ones.
                    if (0 < triggerRangeStart)
                    {
                        _triggerRangeStart = triggerRangeStart;
                    }

                    if (0 < triggerRangeEnd)
                    {
                        _triggerRangeEnd = triggerRangeEnd;
                    }

                    break;
                }
                case AvailableAlertType.TransactionError:
                case AvailableAlertType.NextGenMonitor:
                {
                    // Between operators pass the end first and the start second, and all other
                    // operators pass the start first. This swaps how VerifyRange orders the two
                    // bounds.
                    if ((int)AvailableOperator.BetweenExcludingEndpoints == _triggerOperatorTypeId ||
                        (int)AvailableOperator.BetweenIncludingEndpoints == _triggerOperatorTypeId)
                    {
                        MathUtility.VerifyRange(ref triggerRangeEnd, ref triggerRangeStart);
                    }
                    else
                    {
                        MathUtility.VerifyRange(ref triggerRangeStart, ref triggerRangeEnd);
                    }

                    if (0 < triggerRangeStart)
                    {
                        _triggerRangeStart = triggerRangeStart;
                    }

                    if (0 < triggerRangeEnd)
                    {
                        _triggerRangeEnd = triggerRangeEnd;
                    }

                    break;
                }
                // These types deliberately leave the trigger range and the regex untouched.
                case AvailableAlertType.EmailNotification:
                case AvailableAlertType.ClientSideMonitor:
                case AvailableAlertType.TagPercentFailure:
                    {
                        break;
                    }

                case AvailableAlertType.DNSAlert:
                case AvailableAlertType.ServiceAlert:
                {
                    // Only DNS and service alerts get a regex to match against.
                    TriggerRegexMatch = RandomizeUtility.RandomString(parameters, RandomizeTriggerRegexMatch);
                    break;
                }
            }

            // set data type id
            if (6 < Version)
            {
                // The data type is drawn from Version 7. Its modifier is drawn from Version 8, and
                // only for the Monitor data type.
                _dataTypeId = RandomizeUtility.RandomByte(parameters, RandomizeDataTypeId);

                if (7 < Version)
                {
                    if (_dataTypeId == (byte)AvailableDataType.Monitor)
                    {
                        _dataTypeModifier = RandomizeUtility.RandomByte(parameters, RandomizeDataTypeModifier);
                    }

                    // derivative type
                    if (8 < Version)
                    {
                        // The derivative type is drawn from Version 9, and the filter type from
                        // Version 10.
                        _derivativeTypeId = RandomizeUtility.RandomByte(parameters, RandomizeDerivativeTypeId);

                        if (9 < Version)
                        {
                            // The filter type is drawn with the RandomizeStepType key and cast to
                            // the enum. Any value not listed in the switch leaves FilterTypeValue
                            // unchanged.
                            _filterType = (AvailableAlertGroupItemFilterType)RandomizeUtility.RandomByte(parameters, RandomizeStepType);
                            switch (_filterType)
                            {
                                case AvailableAlertGroupItemFilterType.IpAddress:
                                {
                                    // Builds a dotted four-part address from four separate random
                                    // ints formatted with the invariant culture, so no locale
                                    // changes the separator.
                                    FilterTypeValue = String.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}",
                                        RandomizeUtility.RandomInt(1, 255, true), RandomizeUtility.RandomInt(1, 255, true),
                                        RandomizeUtility.RandomInt(1, 255, true), RandomizeUtility.RandomInt(1, 255, true));
                                    break;
                                }
                                case AvailableAlertGroupItemFilterType.RecipientGroup:
                                {
                                    // A recipient group is stored as the string form of a random
                                    // number between 1 and 5000.
                                    FilterTypeValue = RandomizeUtility.RandomInt(1, 5000, true).ToString(CultureInfo.InvariantCulture);
                                    break;
                                }
                                case AvailableAlertGroupItemFilterType.CustomFilter:
                                {
                                    FilterTypeValue = RandomizeUtility.RandomString(parameters, RandomizeFilterTypeValue);
                                    break;
                                }
                            }

                            if (11 < Version)
                            {
                                // Error-type flags are drawn only for the DeliquencyPercent
                                // trigger type, and a result of 0 is stored as null.
                                if (_alertTriggerTypeId == (byte)AvailableAlertTriggerType.DeliquencyPercent)
                                {
                                    _syntheticErrorTypeBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeSyntheticErrorTypeBitFlags);
                                    if (0 == _syntheticErrorTypeBitFlags)
                                    {
                                        _syntheticErrorTypeBitFlags = null;
                                    }
                                }

                                if (DoCheckForConsecutivity)
                                {
                                    // The draw is clamped to at least 1, so a drawn 0 still yields
                                    // one consecutive run.
                                    _triggerConsecutiveRuns = Math.Max(1, RandomizeUtility.RandomInt(parameters, RandomizeTriggerConsecutiveRuns));
                                }

                                if (17 < Version)
                                {
                                    _scheduleId = RandomizeUtility.RandomInt(parameters, RandomizeScheduleId);
                                    // A schedule id of zero or less is stored as null.
                                    if (0 >= _scheduleId.Value)
                                    {
                                        _scheduleId = null;
                                    }

                                    if (18 < Version)
                                    {
                                        _endpointNotificationTypeId = RandomizeUtility.RandomByte(parameters, RandomizeEndpointNotificationTypeId);

                                        if (19 < Version)
                                        {
                                            // does it have alert instructions?
                                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasAlertInstructions))
                                            {
                                                // Instructions are attached only when the preceding
                                                // coin flip succeeds, and only on Version 20 and
                                                // above.
                                                AlertInstructionsInfo = RandomizeUtility.RandomString(parameters, RandomizeAlertInstructions);
                                            }

                                            if (JsonSizeV1 < Version)
                                            {
                                                // does it have report type?
                                                _reportTypeId = null;
                                                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasReportType))
                                                {
                                                    // The report type was reset to null just above, so
                                                    // it stays null unless the has-report-type flip
                                                    // succeeds.
                                                    _reportTypeId = RandomizeUtility.RandomByte(parameters, RandomizeReportTypeId);
                                                }

                                                if (22 < Version)
                                                {
                                                    // The endpoint list is filled from the endpoint and
                                                    // count keys. It is passed by reference because the
                                                    // helper may create the list, which was set to null
                                                    // at the start of Randomize.
                                                    RandomizeUtility.RandomizeNumericList(ref _listEndpointIds, parameters,
                                                        RandomizeEndpointIds, RandomizeCountEndpoints, true);

                                                    if (JsonSizeV2 < Version)
                                                    {
                                                        // does it have value?
                                                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNameValue))
                                                        {
                                                            NameValue = RandomizeUtility.RandomString(parameters, RandomizeNameValue);
                                                        }

                                                        // The RUM check is computed once here. It gates the
                                                        // dimension type, the unique-user threshold, and the
                                                        // non-RUM display and correlation fields below.
                                                        bool isRUM = SyntheticUtility.HasMonitorType(_monitorTypeBitFlags, AvailableMonitorType.RUM);

                                                        // does it have dimension type id?
                                                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDimensionTypeId))
                                                        {
                                                            if ((AvailableAlertType)_alertTypeId == AvailableAlertType.ClientSideMonitor)
                                                            {
                                                                // The insight indicator key is set only for
                                                                // ClientSideMonitor items, and only when the
                                                                // has-dimension flip succeeds.
                                                                InsightIndicatorKey = RandomizeUtility.RandomString(parameters, RandomizeInsightIndicatorKey);
                                                            }

                                                            if (isRUM)
                                                            {
                                                                // Above JsonSizeV7, the dimension type uses the full
                                                                // ushort range. Older versions draw only from the
                                                                // byte range.
                                                                if (JsonSizeV7 < Version)
                                                                {
                                                                    _dimensionTypeId = RandomizeUtility.RandomUShort(parameters, RandomizeDimensionTypeId);
                                                                }
                                                                else
                                                                {
                                                                    _dimensionTypeId = RandomizeUtility.RandomByte(parameters, RandomizeDimensionTypeId);
                                                                }

                                                                // For a tracepoint dimension, an id of 0 is stored
                                                                // as null and a string key is drawn in its place. A
                                                                // nonzero id gets no newly drawn key.
                                                                if ((ushort)AvailableDimensionType.Tracepoint == _dimensionTypeId)
                                                                {
                                                                    _insightTracepointId = RandomizeUtility.RandomInt(parameters, RandomizeInsightTracepointId);
                                                                    if (0 == _insightTracepointId.Value)
                                                                    {
                                                                        _insightTracepointId = null;
                                                                        InsightTracepointKey = RandomizeUtility.RandomString(parameters, RandomizeInsightTracepointKey);
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        if (isRUM && RandomizeUtility.RandomBoolean(parameters, RandomizeHasThresholdUniqueUsers))
                                                        {
                                                            // The unique-user threshold exists only for RUM
                                                            // items, and only when its own flip succeeds.
                                                            _thresholdUniqueUsers = RandomizeUtility.RandomLong(parameters, RandomizeThresholdUniqueUsers);
                                                        }

                                                        if (DerivativeMedianTrendShiftHistoricalWindowDefault < Version)
                                                        {
                                                            // Display test flags and node-to-node correlation
                                                            // are drawn only for non-RUM items. Correlation
                                                            // further requires
                                                            // IsNodeThresholdNodeAgainstNodeAverage.
                                                            if (!isRUM)
                                                            {
                                                                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDisplayTestTypeBitFlags))
                                                                {
                                                                    DisplayTestTypeBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeDisplayTestTypeBitFlags);
                                                                }

                                                                if (IsNodeThresholdNodeAgainstNodeAverage)
                                                                {
                                                                    ThresholdNodeToNodeCorrelation = RandomizeUtility.RandomInt(parameters, RandomizeThresholdNodeToNodeCorrelation);
                                                                }
                                                            }

                                                            if (JsonSizeV8 < Version)
                                                            {
                                                                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasAnalyticsMetricTypeId))
                                                                {
                                                                    AnalyticsMetricTypeId = RandomizeUtility.RandomShort(parameters, RandomizeAnalyticsMetricTypeId);
                                                                }

                                                                // Warning interval counts and the interval type are
                                                                // drawn only for Version 31+ items whose subtype is
                                                                // RegionalPerformanceMonitoring.
                                                                if (30 < Version && _alertSubtypeId == (ushort) AvailableAlertSubtype.RegionalPerformanceMonitoring)
                                                                {
                                                                    ThresholdWarningReportTimeIntervalCount = RandomizeUtility.RandomShort(parameters, RandomizeThresholdWarningReportTimeIntervalCount);
                                                                    HistoricalWarningReportTimeIntervalCount = RandomizeUtility.RandomShort(parameters, RandomizeHistoricalWarningReportTimeIntervalCount);
                                                                    IntervalTypeId = RandomizeUtility.RandomByte(parameters, RandomizeIntervalTypeId);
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
        /// Maps the five tag subtypes to their tag types, so TagPage yields PageTagFail. Any other
        /// subtype returns 0.
        /// </summary>
        public byte GetTagTypeId()
        {
            byte tagTypeId = 0;
            switch ((AvailableAlertSubtype) _alertSubtypeId)
            {
                case AvailableAlertSubtype.TagTimeSeries:
                {
                    tagTypeId = (byte)AvailableTagType.TestTagFail;
                    break;
                }
                case AvailableAlertSubtype.TagPage:
                {
                    tagTypeId = (byte)AvailableTagType.PageTagFail;
                    break;
                }
                case AvailableAlertSubtype.TagCommand:
                {
                    tagTypeId = (byte)AvailableTagType.CommandTagFail;
                    break;
                }
                case AvailableAlertSubtype.TagLatency:
                {
                    tagTypeId = (byte)AvailableTagType.PageTagLatency;
                    break;
                }
                case AvailableAlertSubtype.TagCount:
                {
                    tagTypeId = (byte)AvailableTagType.PageTagCount;
                    break;
                }
            }
            return tagTypeId;
        }

        public bool IsMonitorTypeTargeted(byte monitorTypeId)
        {
            // Checks the item's monitor flags for the given monitor type id, using the same helper
            // Randomize uses for the RUM check.
            return SyntheticUtility.HasMonitorType(_monitorTypeBitFlags, monitorTypeId);
        }

        /// <summary>
        /// A direct subtype match wins. Otherwise the stored metric type is compared against each
        /// listed metric, stopping at the first hit. A null or empty list matches only through the
        /// subtype. This covers service alerts whose subtype was zeroed in favor of a metric type.
        /// </summary>
        public bool IsAlertSubtypeMatch(AvailableAlertSubtype subType, params AvailablePartitionTestReportMetricType[] metricTypes)
        {
            bool isMatch = _alertSubtypeId == (int) subType;

            if (!isMatch && _metricTypeId != null && _metricTypeId.HasValue)
            {
                int count = metricTypes == null ? 0 : metricTypes.Length;
                int metricType = _metricTypeId.Value;
                for (int index = 0; index < count; index++)
                {
                    isMatch = metricType == (short) metricTypes[index];
                    if (isMatch) break;
                }
            }
            return isMatch;
        }

        /// <summary>
        /// Adds a notification group id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>True if added, false if not (limit reached or id is 0).</returns>
        public bool AddNotificationGroupId(int id)
        {
            if (0 == id)
            {
                return false;
            }

            if (null == _listNotificationGroupIds)
            {
                _listNotificationGroupIds = new List<int>();
            }

            // The count is checked before adding, so the list can grow to exactly JsonSizeV10
            // entries. Only zero is rejected, so duplicate and negative ids are accepted.
            bool isOk = JsonSizeV10 > _listNotificationGroupIds.Count;
            if (isOk)
            {
                _listNotificationGroupIds.Add(id);
            }

            return isOk;
        }

        /// <summary>
        /// Adds an endpoint.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>True if added, false if not (limit reached or id is 0).</returns>
        public bool AddEndpointId(long id)
        {
            if (0 == id)
            {
                return false;
            }

            if (null == _listEndpointIds)
            {
                _listEndpointIds = new List<long>();
            }

            // This uses the same JsonSizeV10 cap and rules as the notification group list, applied
            // to long endpoint ids.
            bool isOk = JsonSizeV10 > _listEndpointIds.Count;
            if (isOk)
            {
                _listEndpointIds.Add(id);
            }

            return isOk;
        }

        /// <summary>
        /// Adds a filter.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns>True if added, false if not (limit reached or filter is null).</returns>
        public bool AddFilter(FeederAlertGroupItemFilter filter)
        {
            if (null == filter)
            {
                return false;
            }

            if (null == _listFilters)
            {
                _listFilters = new List<FeederAlertGroupItemFilter>();
            }

            // The cap is five filters. Unlike Randomize, this method does not reject a filter
            // whose type is already present.
            bool isOk = 5 > _listFilters.Count;
            if (isOk)
            {
                _listFilters.Add(filter);
            }

            return isOk;
        }

        /// <summary>
        /// Auto-adjusts the report priority and caps the report time interval counts, once.
        /// </summary>
        public void AutoAdjust()
        {
            // The guard makes repeat calls no-ops. Without it, a second call would copy the
            // already-clamped values over the saved originals.
            if (_hasAutoAdjusted)
            {
                return;
            }

            _hasAutoAdjusted = true;

            // The originals are saved before any change, so they always hold the values as they
            // were before the first adjustment.
            _reportPriorityIdOriginal = _reportPriorityId;
            _historicalReportTimeIntervalCountOriginal = _historicalReportTimeIntervalCount;
            _thresholdReportTimeIntervalCountOriginal = _thresholdReportTimeIntervalCount;

            // reset the report priority to the default record
            _reportPriorityId = 0;

            // set cutoff to never check past when looking back in minutes
            if (IsTriggerTypeHistorical)
            {
                // The historical cap is 2016, or 10080 when DoUseOneMinuteIntervals is set. For
                // example, a count of 3000 becomes 2016 without one-minute intervals and is kept
                // with them. This cap applies only to historical trigger types.
                short maxHistoricalReportTimeIntervalCount = (short)(2016 * (DoUseOneMinuteIntervals ? 5 : 1));
                if (_historicalReportTimeIntervalCount > maxHistoricalReportTimeIntervalCount)
                {
                    _historicalReportTimeIntervalCount = maxHistoricalReportTimeIntervalCount;
                }
            }

            // The realtime cap is 288, or 1440 with one-minute intervals. It applies to every
            // trigger type, and counts below the cap are left unchanged.
            short maxRealtimeReportTimeIntervalCount = (short)(288 * (DoUseOneMinuteIntervals ? 5 : 1));
            if (_thresholdReportTimeIntervalCount > maxRealtimeReportTimeIntervalCount)
            {
                _thresholdReportTimeIntervalCount = maxRealtimeReportTimeIntervalCount;
            }
        }

        /// <summary>
        /// Gets if the indicated flag is set.
        /// </summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        private bool GetFlags(AvailableAlertGroupItemFlags flags)
        {
            // Returns true when any bit of the given flag value is set in the item's bit flags, so
            // a multi-bit argument matches on any one of its bits.
            return (0 < (_alertGroupItemBitFlags & (int)flags));
        }
    }
}
