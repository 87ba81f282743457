/*
 * Range-checks the fields of an alert group item one after another and throws
 * ArgumentOutOfRangeException at the first failure, so later fields are not examined once one
 * fails. Enum and flag fields are cast to int or long before comparison, and string fields are
 * limited by length, with null counted as zero. Both AlertGroupId and Id must be at least 1. The
 * single-string exception constructor used here sets ParamName, so a text such as 'Id < 1' appears
 * there rather than as the message.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    using System;
    using Domain.Entities.Hawk.Interfaces;

    internal class FeederAlertGroupItemValidator : IValidator<IFeederAlertGroupItem>
    {
        /// <summary>
        /// A null item fails with NullReferenceException when AlertGroupId is read, before any
        /// range check runs.
        /// </summary>
        public void Validate(IFeederAlertGroupItem value)
        {
            // An AlertGroupId of 0 is rejected, so the group id must be set to 1 or more.
            if (value.AlertGroupId < 1)
                throw new ArgumentOutOfRangeException("AlertGroupId < 1");

            if (value.AlertGroupId > int.MaxValue)
                throw new ArgumentOutOfRangeException("AlertGroupId > int.max");

            // Taken together, these two checks accept 0 through 254 inclusive: a negative cast
            // value throws the first, and 255 throws the second.
            if ((int)value.AlertGroupItemBitFlags != 0 && (int)value.AlertGroupItemBitFlags < 0)
                throw new ArgumentOutOfRangeException("AlertGroupItemBitFlags < 0");

            if ((int)value.AlertGroupItemBitFlags > 254)
                throw new ArgumentOutOfRangeException("AlertGroupItemBitFlags > 254");

            // Same pattern as above: AlertSubtypeId is accepted from 0 to 201, so 202 throws
            // 'AlertSubtypeId > 201'.
            if ((int)value.AlertSubtypeId != 0 && (int)value.AlertSubtypeId < 0)
                throw new ArgumentOutOfRangeException("AlertSubtypeId < 0");

            if ((int)value.AlertSubtypeId > 201)
                throw new ArgumentOutOfRangeException("AlertSubtypeId > 201");

            if ((int)value.AlertTriggerLevelId != 0 && (int)value.AlertTriggerLevelId < 0)
                throw new ArgumentOutOfRangeException("AlertTriggerLevelId < 0");

            // AlertTriggerLevelId accepts only 0, 1 or 2.
            if ((int)value.AlertTriggerLevelId > 2)
                throw new ArgumentOutOfRangeException("AlertTriggerLevelId > 2");

            if ((int)value.AlertTriggerTypeId != 0 && (int)value.AlertTriggerTypeId < 0)
                throw new ArgumentOutOfRangeException("AlertTriggerTypeId < 0");

            if ((int)value.AlertTriggerTypeId > 3)
                throw new ArgumentOutOfRangeException("AlertTriggerTypeId > 3");

            if ((int)value.AlertTypeId != 0 && (int)value.AlertTypeId < 0)
                throw new ArgumentOutOfRangeException("AlertTypeId < 0");

            if ((int)value.AlertTypeId > 22)
                throw new ArgumentOutOfRangeException("AlertTypeId > 22");

            if (value.AssociatedObjectId != 0 && value.AssociatedObjectId < int.MinValue)
                throw new ArgumentOutOfRangeException("AssociatedObjectId < int.min");

            if (value.AssociatedObjectId != 0 && value.AssociatedObjectId > int.MaxValue)
                throw new ArgumentOutOfRangeException("AssociatedObjectId > int.max");

            // With the default unchecked conversion, a ulong above long.MaxValue, such as 2^63,
            // becomes negative as a long and is rejected as '< 0'. The next check caps the rest at
            // 255, leaving 0 to 255.
            if ((ulong)value.DataTypeIdForSerialization != 0 && (long)(ulong)value.DataTypeIdForSerialization < 0)
                throw new ArgumentOutOfRangeException("DataTypeIdForSerialization < 0");

            if ((long)(ulong)value.DataTypeIdForSerialization > 255)
                throw new ArgumentOutOfRangeException("DataTypeIdForSerialization > byte.max");

            if ((long)value.DataTypeModifier != 0 && (long)value.DataTypeModifier < float.MinValue)
                throw new ArgumentOutOfRangeException("DataTypeModifier < float.min");

            if ((long)value.DataTypeModifier != 0 && (long)value.DataTypeModifier > float.MaxValue)
                throw new ArgumentOutOfRangeException("DataTypeModifier > float.max");

            // String limits count characters through Length and treat null as length 0, so a null
            // filter passes; 255 characters pass and 256 throw.
            if ((value.DnsNameFilter?.Length ?? 0) > 255)
                throw new ArgumentOutOfRangeException("DnsNameFilter > byte.max");

            if ((int)value.DnsRecordTypeId != 0 && (int)value.DnsRecordTypeId < 0)
                throw new ArgumentOutOfRangeException("DnsRecordTypeId < 0");

            // Once both checks have run, DnsRecordTypeId is accepted from 0 to 32769 inclusive.
            if ((int)value.DnsRecordTypeId > 32769)
                throw new ArgumentOutOfRangeException("DnsRecordTypeId > 32769");

            if (value.DnsTtl != 0 && value.DnsTtl < long.MinValue)
                throw new ArgumentOutOfRangeException("DnsTtl < long.min");

            if (value.DnsTtl > long.MaxValue)
                throw new ArgumentOutOfRangeException("DnsTtl > long.max");

            if ((int)value.EndpointNotificationTypeId != 0 && (int)value.EndpointNotificationTypeId < 0)
                throw new ArgumentOutOfRangeException("EndpointNotificationTypeId < 0");

            if ((int)value.EndpointNotificationTypeId > 3)
                throw new ArgumentOutOfRangeException("EndpointNotificationTypeId > 3");

            if ((int)value.FilterType != 0 && (int)value.FilterType < 0)
                throw new ArgumentOutOfRangeException("FilterType < 0");

            // FilterType accepts 0 to 4; the same two-check pattern keeps negative values out.
            if ((int)value.FilterType > 4)
                throw new ArgumentOutOfRangeException("FilterType > 4");

            if ((value.FilterTypeValue?.Length ?? 0) > 255)
                throw new ArgumentOutOfRangeException("FilterTypeValue > byte.max");

            if (value.HistoricalReportTimeIntervalCount != 0 && value.HistoricalReportTimeIntervalCount < short.MinValue)
                throw new ArgumentOutOfRangeException("HistoricalReportTimeIntervalCount < short.min");

            if (value.HistoricalReportTimeIntervalCount > short.MaxValue)
                throw new ArgumentOutOfRangeException("HistoricalReportTimeIntervalCount > short.max");

            // Like AlertGroupId, Id must be 1 or more. An Id of 0 or below fails here, after all
            // preceding fields have passed.
            if (value.Id < 1)
                throw new ArgumentOutOfRangeException("Id < 1");

            if (value.Id > int.MaxValue)
                throw new ArgumentOutOfRangeException("Id > int.max");

            if ((int)value.MetricTypeId != 0 && (int)value.MetricTypeId < 0)
                throw new ArgumentOutOfRangeException("MetricTypeId < 0");

            if ((int)value.MetricTypeId > 218)
                throw new ArgumentOutOfRangeException("MetricTypeId > 218");

            // Any non-zero value below 1 is rejected, so together with the next check
            // MonitorTypeBitFlags must lie in 0 to 17179869183.
            if ((long)value.MonitorTypeBitFlags != 0 && (long)value.MonitorTypeBitFlags < 1)
                throw new ArgumentOutOfRangeException("MonitorTypeBitFlags < 1");

            // 17179869183 equals 2^34 − 1, so any combination of the lowest 34 bits passes, while
            // 17179869184, which has bit 34 set, throws.
            if ((long)value.MonitorTypeBitFlags > 17179869183)
                throw new ArgumentOutOfRangeException("MonitorTypeBitFlags > 17179869183");

            if ((int)value.NodeThresholdTypeId != 0 && (int)value.NodeThresholdTypeId < 0)
                throw new ArgumentOutOfRangeException("NodeThresholdTypeId < 0");

            if ((int)value.NodeThresholdTypeId > 2)
                throw new ArgumentOutOfRangeException("NodeThresholdTypeId > 2");

            if ((int)value.NotificationTypeId != 0 && (int)value.NotificationTypeId < 0)
                throw new ArgumentOutOfRangeException("NotificationTypeId < 0");

            if ((int)value.NotificationTypeId > 3)
                throw new ArgumentOutOfRangeException("NotificationTypeId > 3");

            // Reminder intervals may not exceed short.MaxValue, 32767; the warning interval below
            // follows the same limit.
            if (value.ReminderFreqMinutesCritical != 0 && value.ReminderFreqMinutesCritical < short.MinValue)
                throw new ArgumentOutOfRangeException("ReminderFreqMinutesCritical < short.min");

            if (value.ReminderFreqMinutesCritical > short.MaxValue)
                throw new ArgumentOutOfRangeException("ReminderFreqMinutesCritical > short.max");

            if (value.ReminderFreqMinutesWarning != 0 && value.ReminderFreqMinutesWarning < short.MinValue)
                throw new ArgumentOutOfRangeException("ReminderFreqMinutesWarning < short.min");

            if (value.ReminderFreqMinutesWarning > short.MaxValue)
                throw new ArgumentOutOfRangeException("ReminderFreqMinutesWarning > short.max");

            if ((int)value.ReportPriorityId != 0 && (int)value.ReportPriorityId < 0)
                throw new ArgumentOutOfRangeException("ReportPriorityId < 0");

            if ((int)value.ReportPriorityId > 2)
                throw new ArgumentOutOfRangeException("ReportPriorityId > 2");

            if ((int)value.ReportTypeId != 0 && (int)value.ReportTypeId < 0)
                throw new ArgumentOutOfRangeException("ReportTypeId < 0");

            // ReportTypeId accepts 0 to 31.
            if ((int)value.ReportTypeId > 31)
                throw new ArgumentOutOfRangeException("ReportTypeId > 31");

            // 4095 equals 2^12 − 1, so any combination of the lowest 12 bits passes, while 4096
            // and above throw.
            if ((int)value.SyntheticErrorTypeBitFlags != 0 && (int)value.SyntheticErrorTypeBitFlags < 0)
                throw new ArgumentOutOfRangeException("SyntheticErrorTypeBitFlags < 0");

            if ((int)value.SyntheticErrorTypeBitFlags > 4095)
                throw new ArgumentOutOfRangeException("SyntheticErrorTypeBitFlags > 4095");

            if (value.Threshold != 0 && value.Threshold < long.MinValue)
                throw new ArgumentOutOfRangeException("Threshold < long.min");

            if (value.Threshold > long.MaxValue)
                throw new ArgumentOutOfRangeException("Threshold > long.max");

            if ((long)value.ThresholdPercentage != 0 && (long)value.ThresholdPercentage < float.MinValue)
                throw new ArgumentOutOfRangeException("ThresholdPercentage < float.min");

            if ((long)value.ThresholdPercentage != 0 && (long)value.ThresholdPercentage > float.MaxValue)
                throw new ArgumentOutOfRangeException("ThresholdPercentage > float.max");

            if (value.ThresholdReportTimeIntervalCount != 0 && value.ThresholdReportTimeIntervalCount < short.MinValue)
                throw new ArgumentOutOfRangeException("ThresholdReportTimeIntervalCount < short.min");

            if (value.ThresholdReportTimeIntervalCount > short.MaxValue)
                throw new ArgumentOutOfRangeException("ThresholdReportTimeIntervalCount > short.max");

            if (value.TriggerConsecutiveRuns != 0 && value.TriggerConsecutiveRuns < int.MinValue)
                throw new ArgumentOutOfRangeException("TriggerConsecutiveRuns < int.min");

            if (value.TriggerConsecutiveRuns != 0 && value.TriggerConsecutiveRuns > int.MaxValue)
                throw new ArgumentOutOfRangeException("TriggerConsecutiveRuns > int.max");

            if ((int)value.TriggerOperatorTypeId != 0 && (int)value.TriggerOperatorTypeId < 0)
                throw new ArgumentOutOfRangeException("TriggerOperatorTypeId < 0");

            // TriggerOperatorTypeId accepts 0 to 7. An out-of-range value stops validation here,
            // so the trigger range fields after it are not examined.
            if ((int)value.TriggerOperatorTypeId > 7)
                throw new ArgumentOutOfRangeException("TriggerOperatorTypeId > 7");

            if ((long)value.TriggerRangeEnd != 0 && (long)value.TriggerRangeEnd < float.MinValue)
                throw new ArgumentOutOfRangeException("TriggerRangeEnd < float.min");

            if ((long)value.TriggerRangeEnd != 0 && (long)value.TriggerRangeEnd > float.MaxValue)
                throw new ArgumentOutOfRangeException("TriggerRangeEnd > float.max");

            if ((long)value.TriggerRangeStart != 0 && (long)value.TriggerRangeStart < float.MinValue)
                throw new ArgumentOutOfRangeException("TriggerRangeStart < float.min");

            if ((long)value.TriggerRangeStart != 0 && (long)value.TriggerRangeStart > float.MaxValue)
                throw new ArgumentOutOfRangeException("TriggerRangeStart > float.max");

            // This is the last check: a regex of up to 255 characters passes, and null passes as
            // length 0. Reaching the end without an exception means the item is accepted.
            if ((value.TriggerRegexMatch?.Length ?? 0) > 255)
                throw new ArgumentOutOfRangeException("TriggerRegexMatch > byte.max");
        }
    }
}
