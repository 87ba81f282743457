/*
 * Compares two alert group items field by field and gates each group of fields on how the items
 * were loaded. Loading from binary on either side, and the higher synthetic node test version of
 * the pair, decide which fields count. A single boolean chain settles the scalar fields first.
 * Only if that passes are the notification group ids, filters and endpoint ids compared element by
 * element.
 */
#region Using

using MivoRia.Common.Core.Utility;
using System;

#endregion Using

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederAlertGroupItem :
        IFeederSyntheticNodeTestDictionaryReaderWriter,
        IFeederSyntheticNodeTestByteDictionaryReaderWriter
    {
        #region Equality

        /// <summary>
        /// Compares the most recent data
        /// </summary>
        public bool EqualsLight(FeederAlertGroupItem other)
        {
            // True when at least one side was read from binary. Together with the version check
            // below, it decides whether filter and endpoint data are compared at all.
            bool parseFull = this._isReadFromBinary || other._isReadFromBinary;
            // A version on either side switches off the analytics, endpoint notification and
            // instruction comparisons. It also enables the version-gated checks.
            bool parseAtleast12 = this._syntheticNodeTestVersion != null || other._syntheticNodeTestVersion != null;
            // The higher of the two versions, with a missing one counted as 0, so fields known to
            // either side are compared. When neither side has a version this stays null, and each
            // `null < n` test below is false. Those gated fields are then still compared. Example:
            // versions 19 and null give 19. Filter and consecutive-run checks apply, and the check
            // gated at 31 is skipped.
            byte? MaxSyntheticNodeTestVersion = parseAtleast12 ? Math.Max(this._syntheticNodeTestVersion ?? 0, other._syntheticNodeTestVersion ?? 0) : (byte?)null;

            // Critical threshold and severity are compared only when both items were read from
            // binary. The filter and endpoint counts, metric type and schedule are compared only
            // when there is no version and at least one side came from binary.
            if (this._alertSubtypeId.Equals(other._alertSubtypeId)
                && this._alertTriggerLevelId.Equals(other._alertTriggerLevelId)                
                && this._alertTriggerTypeId.Equals(other._alertTriggerTypeId)
                && this._alertTypeId.Equals(other._alertTypeId)

                && this._historicalReportTimeIntervalCount.Equals(other._historicalReportTimeIntervalCount)
                && this.HistoricalWarningReportTimeIntervalCount.Equals(other.HistoricalWarningReportTimeIntervalCount)
                && this._id.Equals(other._id)
                && this.IntervalTypeId.Equals(other.IntervalTypeId)
                && this.CountNotificationGroupIds.Equals(other.CountNotificationGroupIds)
                && this._monitorTypeBitFlags.Equals(other._monitorTypeBitFlags)
                && this._associatedObjectId.Equals(other._associatedObjectId)

                && this._notificationTypeId.Equals(other._notificationTypeId)
                && this._reminderFreqMinutesWarning.Equals(other._reminderFreqMinutesWarning)
                && this._reminderFreqMinutesCritical.Equals(other._reminderFreqMinutesCritical)

                && this._threshold.Equals(other._threshold)
                && (!this._isReadFromBinary || !other._isReadFromBinary || (this.ThresholdCritical.Equals(other.ThresholdCritical) && this.ThresholdSeverity.Equals(other.ThresholdSeverity)))
                && this._thresholdPercentage.Equals(other._thresholdPercentage)
                && this._thresholdReportTimeIntervalCount.Equals(other._thresholdReportTimeIntervalCount)
                && this.ThresholdWarningReportTimeIntervalCount.Equals(other.ThresholdWarningReportTimeIntervalCount)

                && this._thresholdUsesOrOperator.Equals(other._thresholdUsesOrOperator)
                && this._triggerOperatorTypeId.Equals(other._triggerOperatorTypeId)

                && ObjectUtility.Equals<float>(this._triggerRangeStart, other._triggerRangeStart)
                && ObjectUtility.Equals<float>(this._triggerRangeEnd, other._triggerRangeEnd)

                && string.Equals(this._triggerRegexMatch, other._triggerRegexMatch)
                && (MaxSyntheticNodeTestVersion < 19 || ObjectUtility.Equals<int>(this._triggerConsecutiveRuns, other._triggerConsecutiveRuns))
                && ObjectUtility.Equals<int>(this._syntheticErrorTypeBitFlags, other._syntheticErrorTypeBitFlags)
                && this._alertGroupItemBitFlags.Equals(other._alertGroupItemBitFlags)

                && this._dataTypeId.Equals(other._dataTypeId)
                && this._dataTypeModifier.Equals(other._dataTypeModifier)

                && (parseAtleast12
                   || (ObjectUtility.Equals<short>(this.AnalyticsMetricTypeId, other.AnalyticsMetricTypeId)
                        && this._derivativeTypeId.Equals(other._derivativeTypeId)
                        && string.Equals(this._nameValue, other._nameValue)
                        && this._dimensionTypeId.Equals(other._dimensionTypeId)
                        && string.Equals(this._insightIndicatorKey, other._insightIndicatorKey)
                        && ObjectUtility.Equals<int>(this._insightTracepointId, other._insightTracepointId)
                        && string.Equals(this._insightTracepointKey, other._insightTracepointKey)
                        && ObjectUtility.Equals<long>(this._thresholdUniqueUsers, other._thresholdUniqueUsers)
                        && this.DisplayTestTypeBitFlags.Equals(other.DisplayTestTypeBitFlags)
                        && this.ThresholdNodeToNodeCorrelation.Equals(other.ThresholdNodeToNodeCorrelation)))

                && (MaxSyntheticNodeTestVersion < 16 || (this._filterType.Equals(other._filterType) && string.Equals(this._filterTypeValue, other._filterTypeValue)))

                && (MaxSyntheticNodeTestVersion < JsonSizeV2 || (ObjectUtility.Equals<int>(this._dnsRecordTypeId, other._dnsRecordTypeId) && ObjectUtility.Equals<long>(this._dnsTtl, other._dnsTtl)))
                && (MaxSyntheticNodeTestVersion < JsonSizeV3 || string.Equals(this._dnsNameFilter, other._dnsNameFilter))
                && (MaxSyntheticNodeTestVersion < 31 || (this._dnsRecordTypeBitFlags.Equals(other._dnsRecordTypeBitFlags)))
                && (parseAtleast12 || !parseFull || (this.CountFilters.Equals(other.CountFilters) && this.CountEndpointIds.Equals(other.CountEndpointIds) && ObjectUtility.Equals<short>(this._metricTypeId, other._metricTypeId) && ObjectUtility.Equals<int>(this._scheduleId, other._scheduleId)))
                && (parseAtleast12 || (this._endpointNotificationTypeId.Equals(other._endpointNotificationTypeId)))
                && (parseAtleast12 || (string.Equals(this._alertInstructions, other._alertInstructions)))

                && (MaxSyntheticNodeTestVersion < JsonSizeV12 || ObjectUtility.Equals<byte>(this._reportTypeId, other._reportTypeId))
            )
            {
                // Counts were already found equal in the condition above. Indexing the other
                // item's lists by this item's count therefore relies on both lists holding at
                // least that many entries.
                int count = this.CountNotificationGroupIds;

                // Starts true so that empty lists count as equal. Each loop below runs only while
                // the result is still true, and each stops at the first mismatch.
                bool equals = true;
                if (equals && 0 < count)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        equals = this._listNotificationGroupIds[i].Equals(other._listNotificationGroupIds[i]);
                        if (!equals)
                        {
                            break;
                        }
                    }
                }

                // Filters are compared only under the same condition that admitted their counts
                // above: no version on either side and at least one item read from binary.
                count = this.CountFilters;
                if (equals && !parseAtleast12 && parseFull && 0 < count)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        equals = this._listFilters[i].Equals(other._listFilters[i]);
                        if (!equals)
                        {
                            break;
                        }
                    }
                }

                // Endpoint ids add one more gate on this item's Version being above 20. Below
                // that, only the equality of their counts, checked earlier, decides.
                count = this.CountEndpointIds;
                if (equals && !parseAtleast12 && parseFull && this.Version > 20 && 0 < count)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        equals = this._listEndpointIds[i].Equals(other._listEndpointIds[i]);
                        if (!equals)
                        {
                            break;
                        }
                    }
                }

                // Reached only after every scalar check passed. The result is decided by the list
                // comparisons alone.
                return equals;
            }
            // Any scalar or gated field mismatch ends here without looking at the lists.
            return false;
        }
        #endregion Equality
        
    }
}
