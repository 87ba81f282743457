/*
 * Compares two alert group items field by field, picking which fields to check from how each side
 * was loaded. Two flags drive the choice: whether either object was read from binary, and the
 * highest synthetic node test version found on either side. Scalar fields come first, then
 * version-gated fields that return false early, and last the notification group, filter and
 * endpoint lists element by element. The list loops rely on earlier count comparisons to keep
 * indexing into the other object's lists in range.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederAlertGroupItem:
        BaseVersionedData,
        ICloneable,
        IComparable<FeederAlertGroupItem>,
        IDataValidator,
        IEquatable<FeederAlertGroupItem>,
        IIsActive,
        IJsonReaderWriter, IJsonReader, IJsonWriter,
        IFeederSyntheticNodeTestDictionaryReaderWriter,
        IFeederSyntheticNodeTestByteDictionaryReaderWriter,
        IKey,
        IMonitorHeaderContentFooterPivoted,
        IMonitorHeaderPivoted,
        IMonitorHeader,
        IMonitorContentPivoted,
        IMonitorContent,
        IMonitorFooter,
        IName,
        IRandomize
    {
        /// <summary>
        /// Returns true when every field that applies to both objects' load format matches; other
        /// must not be null, since its fields are read directly.
        /// </summary>
        public bool EqualsLight(FeederAlertGroupItem other)
        {
            // The binary-only secondary fields (filters, endpoints, metric and schedule ids) are
            // compared when at least one side was read from binary.
            var secondaryFields = _isReadFromBinary || other._isReadFromBinary;
            var containsSyntheticNodeTestFields = _syntheticNodeTestVersion.HasValue || other._syntheticNodeTestVersion.HasValue;
            // The larger version wins and a missing version counts as zero; for example, 18 on one
            // side and none on the other gives 18, which skips the consecutive runs check below.
            // It stays null when neither side has a version, and every version comparison then
            // short-circuits on containsSyntheticNodeTestFields.
            var syntheticNodeTestVersion = !containsSyntheticNodeTestFields ? (byte?) null : Math.Max(_syntheticNodeTestVersion.GetValueOrDefault(), other._syntheticNodeTestVersion.GetValueOrDefault());
            // Comparing the notification group counts here keeps the later element loop within the
            // bounds of other's list.
            var result = _alertSubtypeId.Equals(other._alertSubtypeId)
                         && _alertTriggerLevelId.Equals(other._alertTriggerLevelId)
                         && _alertTriggerTypeId.Equals(other._alertTriggerTypeId)
                         && _alertTypeId.Equals(other._alertTypeId)
                         && _historicalReportTimeIntervalCount.Equals(other._historicalReportTimeIntervalCount)
                         && HistoricalWarningReportTimeIntervalCount.Equals(other.HistoricalWarningReportTimeIntervalCount)
                         && _id.Equals(other._id)
                         && IntervalTypeId.Equals(other.IntervalTypeId)
                         && CountNotificationGroupIds.Equals(other.CountNotificationGroupIds)
                         && _monitorTypeBitFlags.Equals(other._monitorTypeBitFlags)
                         && _associatedObjectId.Equals(other._associatedObjectId)
                         && _notificationTypeId.Equals(other._notificationTypeId)
                         && _reminderFreqMinutesWarning.Equals(other._reminderFreqMinutesWarning)
                         && _reminderFreqMinutesCritical.Equals(other._reminderFreqMinutesCritical)
                         && _threshold.Equals(other._threshold);
            // Critical threshold and severity are checked only when both sides came from binary;
            // result is already true at this point, so overwriting it loses nothing.
            if (result && _isReadFromBinary && other._isReadFromBinary)
                result = ThresholdCritical.Equals(other.ThresholdCritical)
                         && ThresholdSeverity.Equals(other.ThresholdSeverity);
            // Trigger consecutive runs are skipped when the synthetic version is below 19 and must
            // match in every other case.
            result = result
                         && _thresholdPercentage.Equals(other._thresholdPercentage)
                         && _thresholdReportTimeIntervalCount.Equals(other._thresholdReportTimeIntervalCount)
                         && ThresholdWarningReportTimeIntervalCount.Equals(other.ThresholdWarningReportTimeIntervalCount)
                         && _thresholdUsesOrOperator.Equals(other._thresholdUsesOrOperator)
                         && _triggerOperatorTypeId.Equals(other._triggerOperatorTypeId)
                         && ObjectUtility.Equals(_triggerRangeStart, other._triggerRangeStart)
                         && ObjectUtility.Equals(_triggerRangeEnd, other._triggerRangeEnd)
                         && string.Equals(_triggerRegexMatch, other._triggerRegexMatch)
                         && ((containsSyntheticNodeTestFields && syntheticNodeTestVersion < 19) || ObjectUtility.Equals(_triggerConsecutiveRuns, other._triggerConsecutiveRuns))
                         && ObjectUtility.Equals(_syntheticErrorTypeBitFlags, other._syntheticErrorTypeBitFlags);

            // The remaining bit flags and data type fields are compared whatever the load format.
            result = result
                         && _alertGroupItemBitFlags.Equals(other._alertGroupItemBitFlags)
                         && _dataTypeId.Equals(other._dataTypeId)
                         && _dataTypeModifier.Equals(other._dataTypeModifier);

            // Analytics, insight, name and unique user fields are compared only when neither side
            // carries synthetic node test data, and any mismatch ends the comparison at once.
            if (!containsSyntheticNodeTestFields && (
                     !ObjectUtility.Equals(AnalyticsMetricTypeId, other.AnalyticsMetricTypeId) ||
                     !_derivativeTypeId.Equals(other._derivativeTypeId) ||
                     !string.Equals(_nameValue, other._nameValue) ||
                     !_dimensionTypeId.Equals(other._dimensionTypeId) ||
                     !string.Equals(_insightIndicatorKey, other._insightIndicatorKey) ||
                     !ObjectUtility.Equals(_insightTracepointId, other._insightTracepointId) ||
                     !string.Equals(_insightTracepointKey, other._insightTracepointKey) ||
                     !ObjectUtility.Equals(_thresholdUniqueUsers, other._thresholdUniqueUsers) ||
                     !DisplayTestTypeBitFlags.Equals(other.DisplayTestTypeBitFlags)
                 )) return false;

            if (!containsSyntheticNodeTestFields && !ThresholdNodeToNodeCorrelation.Equals(other.ThresholdNodeToNodeCorrelation))
                return false;

            // Filter type and value are compared when there is no synthetic data or the version is
            // 16 or higher.
            if ((!containsSyntheticNodeTestFields || syntheticNodeTestVersion >= 16) && (
                _filterType != other._filterType || !string.Equals(_filterTypeValue, other._filterTypeValue)
                )) return false;

            // DNS record type and TTL follow the same pattern with the JsonSizeV2 threshold; the
            // name filter and record type flags below use JsonSizeV3 and 31.
            if ((!containsSyntheticNodeTestFields || syntheticNodeTestVersion >= JsonSizeV2) && (!ObjectUtility.Equals(_dnsRecordTypeId, other._dnsRecordTypeId) ||
                                                                                 !ObjectUtility.Equals(_dnsTtl, other._dnsTtl)))
                return false;
            if ((!containsSyntheticNodeTestFields || syntheticNodeTestVersion >= JsonSizeV3) && !string.Equals(_dnsNameFilter, other._dnsNameFilter)) return false;
            if ((!containsSyntheticNodeTestFields || syntheticNodeTestVersion >= 31) && (!_dnsRecordTypeBitFlags.Equals(other._dnsRecordTypeBitFlags))) return false;

            // Filter and endpoint counts are compared under the same conditions as their element
            // loops, which keeps those loops in range.
            if (!containsSyntheticNodeTestFields && secondaryFields &&
                (
                    !CountFilters.Equals(other.CountFilters) ||
                    !CountEndpointIds.Equals(other.CountEndpointIds) ||
                    !ObjectUtility.Equals(_metricTypeId, other._metricTypeId) ||
                    !ObjectUtility.Equals(_scheduleId, other._scheduleId)
                )
               ) return false;

            // Endpoint notification type and alert instructions are compared only when neither
            // side carries synthetic node test data.
            if (!containsSyntheticNodeTestFields
                &&
                !_endpointNotificationTypeId.Equals(other._endpointNotificationTypeId)) return false;

            if (!containsSyntheticNodeTestFields && !string.Equals(_alertInstructions, other._alertInstructions))
                return false;

            // Report type is skipped only for synthetic data older than JsonSizeV12.
            if (!(containsSyntheticNodeTestFields && syntheticNodeTestVersion < JsonSizeV12))
                result = result && ObjectUtility.Equals(_reportTypeId, other._reportTypeId);

            // Each loop stops at the first unequal element and leaves result false, so later loops
            // are skipped.
            var count = CountNotificationGroupIds;
            if (result)
            {
                for (var index = 0; index < count; index++)
                {
                    result = _listNotificationGroupIds[index].Equals(other._listNotificationGroupIds[index]);
                    if (!result) break;
                }
            }

            count = CountFilters;
            if (result && !containsSyntheticNodeTestFields && secondaryFields)
            {
                for (var index = 0; index < count; index++)
                {
                    result = _listFilters[index].Equals(other._listFilters[index]);
                    if (!result) break;
                }
            }

            count = CountEndpointIds;
            // Endpoint elements also require this object's base Version to be above 20; other's
            // Version is not consulted.
            if (result && !containsSyntheticNodeTestFields && secondaryFields && Version > 20)
            {
                for (var index = 0; index < count; index++)
                {
                    result = _listEndpointIds[index].Equals(other._listEndpointIds[index]);
                    if (!result) break;
                }
            }

            return result;
        }
    }
}
