/*
 * Builds an alert group item from an integer-keyed map. The target is the caller's destination or
 * a new one from the factory, viewed through its mutable interface. Each key the code reads, from
 * 0 to 47, is looked up and, when present, converted by the context's mapper to the property's
 * type: int, short, long, byte, float, bool, string, DateTime, an enum or a list of ints. Keys 2,
 * 12, 22 and 32, and any key outside 0 to 47, are never read, so entries under them have no
 * effect. Assignments run in the order written, not key order, with Version from key 0 last.
 */
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class FeederAlertGroupItemConverter : ITypeConverter<object, IFeederAlertGroupItem>
    {
        /// <summary>
        /// Set once by the constructor and read only in Convert, where it is called only when no
        /// destination is passed. The constructor does not check for null, so a null factory fails
        /// only on that path, with a NullReferenceException.
        /// </summary>
        protected IDtoEntityFactory Factory { get; }

        public FeederAlertGroupItemConverter(IDtoEntityFactory factory)
        {
            this.Factory = factory;
        }

        #region ITypeConverter<object, IFeederAlertGroupItem> Members

        public IFeederAlertGroupItem Convert(object src, IFeederAlertGroupItem? dst, ResolutionContext context)
        {
            // The cast throws InvalidCastException for any other source type. A null source passes
            // the cast and throws at the first TryGetValue.
            IDictionary<int, object?> data = (IDictionary<int, object?>)src;
            // When the caller supplies dst, this converter updates it in place and only keys found
            // in the map overwrite properties. For example, a map holding just keys 0 and 20
            // changes Version and Id and leaves the rest as they were.
            dst ??= this.Factory.Create<IFeederAlertGroupItem>();
            IFeederAlertGroupItemMutable dto = (IFeederAlertGroupItemMutable)dst;
            // Because __release__ is the constant false, !__release__ is true and the value test
            // is never consulted. Each present key is therefore mapped whatever its value, null
            // included.
            if (data.TryGetValue(1, out object? transpose))
            {
                const bool __release__ = false;
                if (!__release__ || transpose is true)
                {
                    dto.AlertGroupId = context.Mapper.Map<int>(transpose);
                }
            }
            // Keys 3, 25 and 33 feed the three flag-enum properties: group item flags, monitor
            // type flags and synthetic error type flags.
            if (data.TryGetValue(3, out object? availableAlertGroupItemFlags))
            {
                const bool __release__ = false;
                if (!__release__ || availableAlertGroupItemFlags is true)
                {
                    dto.AlertGroupItemBitFlags = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertGroupItemFlags>(availableAlertGroupItemFlags);
                }
            }
            // Key 46 fills AlertSubtypeId while key 4 fills AlertSubtypeIdOld. Both convert to
            // AvailableAlertSubtype, and when both are present each is set on its own, neither
            // overriding the other.
            if (data.TryGetValue(46, out object? availableAlertSubtype))
            {
                const bool __release__ = false;
                if (!__release__ || availableAlertSubtype is true)
                {
                    dto.AlertSubtypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertSubtype>(availableAlertSubtype);
                }
            }
            if (data.TryGetValue(4, out object? availableAlertSubtype1))
            {
                const bool __release__ = false;
                if (!__release__ || availableAlertSubtype1 is true)
                {
                    dto.AlertSubtypeIdOld = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertSubtype>(availableAlertSubtype1);
                }
            }
            // Trigger level, trigger type and alert type, keys 5 to 7, each convert to their own
            // enum. If the mapper throws on any value, conversion stops there, and a
            // caller-supplied dst keeps the properties already written before the failure.
            if (data.TryGetValue(5, out object? availableAlertTriggerLevel))
            {
                const bool __release__ = false;
                if (!__release__ || availableAlertTriggerLevel is true)
                {
                    dto.AlertTriggerLevelId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertTriggerLevel>(availableAlertTriggerLevel);
                }
            }
            if (data.TryGetValue(6, out object? availableAlertTriggerType))
            {
                const bool __release__ = false;
                if (!__release__ || availableAlertTriggerType is true)
                {
                    dto.AlertTriggerTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertTriggerType>(availableAlertTriggerType);
                }
            }
            if (data.TryGetValue(7, out object? availableAlertType))
            {
                const bool __release__ = false;
                if (!__release__ || availableAlertType is true)
                {
                    dto.AlertTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertType>(availableAlertType);
                }
            }
            // Key 47 is the highest key read, and AnalyticsMetricTypeId is a plain short rather
            // than an enum.
            if (data.TryGetValue(47, out object? analyticsMetricTypeId))
            {
                const bool __release__ = false;
                if (!__release__ || analyticsMetricTypeId is true)
                {
                    dto.AnalyticsMetricTypeId = context.Mapper.Map<short>(analyticsMetricTypeId);
                }
            }
            if (data.TryGetValue(8, out object? transpose1))
            {
                const bool __release__ = false;
                if (!__release__ || transpose1 is true)
                {
                    dto.AssociatedObjectId = context.Mapper.Map<int>(transpose1);
                }
            }
            // ChangeDate from key 9 converts to System.DateTime. How the raw value is interpreted
            // is left entirely to the mapper's configuration.
            if (data.TryGetValue(9, out object? transpose2))
            {
                const bool __release__ = false;
                if (!__release__ || transpose2 is true)
                {
                    dto.ChangeDate = context.Mapper.Map<System.DateTime>(transpose2);
                }
            }
            // DataTypeIdForSerialization takes a raw byte rather than an enum, and its companion
            // DataTypeModifier from key 11 is a float.
            if (data.TryGetValue(10, out object? transpose3))
            {
                const bool __release__ = false;
                if (!__release__ || transpose3 is true)
                {
                    dto.DataTypeIdForSerialization = context.Mapper.Map<byte>(transpose3);
                }
            }
            if (data.TryGetValue(11, out object? transpose4))
            {
                const bool __release__ = false;
                if (!__release__ || transpose4 is true)
                {
                    dto.DataTypeModifier = context.Mapper.Map<float>(transpose4);
                }
            }
            if (data.TryGetValue(13, out object? transpose5))
            {
                const bool __release__ = false;
                if (!__release__ || transpose5 is true)
                {
                    dto.DnsNameFilter = context.Mapper.Map<string?>(transpose5);
                }
            }
            // DNS record types can arrive twice: key 43 as a long for the bit flag property and
            // key 14 as a single AvailableDnsTraceType. Both are written if present, and nothing
            // here checks that they agree.
            if (data.TryGetValue(43, out object? transpose6))
            {
                const bool __release__ = false;
                if (!__release__ || transpose6 is true)
                {
                    dto.DnsRecordTypeBitFlagsForSerialization = context.Mapper.Map<long>(transpose6);
                }
            }
            if (data.TryGetValue(14, out object? availableDnsTraceType))
            {
                const bool __release__ = false;
                if (!__release__ || availableDnsTraceType is true)
                {
                    dto.DnsRecordTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableDnsTraceType>(availableDnsTraceType);
                }
            }
            // DnsTtl is a long here, while DNS answer records hold TTL as a uint.
            if (data.TryGetValue(15, out object? transpose7))
            {
                const bool __release__ = false;
                if (!__release__ || transpose7 is true)
                {
                    dto.DnsTtl = context.Mapper.Map<long>(transpose7);
                }
            }
            // Keys 16 and 27 both convert to AvailableNotificationType but land in
            // EndpointNotificationTypeId and NotificationTypeId respectively.
            if (data.TryGetValue(16, out object? availableNotificationType))
            {
                const bool __release__ = false;
                if (!__release__ || availableNotificationType is true)
                {
                    dto.EndpointNotificationTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableNotificationType>(availableNotificationType);
                }
            }
            if (data.TryGetValue(17, out object? availableAlertGroupItemFilterType))
            {
                const bool __release__ = false;
                if (!__release__ || availableAlertGroupItemFilterType is true)
                {
                    dto.FilterType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableAlertGroupItemFilterType>(availableAlertGroupItemFilterType);
                }
            }
            // FilterType from key 17 and FilterTypeValue from key 18 are set independently, so a
            // value can arrive without a type or the reverse.
            if (data.TryGetValue(18, out object? transpose8))
            {
                const bool __release__ = false;
                if (!__release__ || transpose8 is true)
                {
                    dto.FilterTypeValue = context.Mapper.Map<string?>(transpose8);
                }
            }
            // Interval counts and reminder frequencies, keys 19, 28, 29 and 36, are all mapped to
            // short.
            if (data.TryGetValue(19, out object? transpose9))
            {
                const bool __release__ = false;
                if (!__release__ || transpose9 is true)
                {
                    dto.HistoricalReportTimeIntervalCount = context.Mapper.Map<short>(transpose9);
                }
            }
            if (data.TryGetValue(20, out object? transpose10))
            {
                const bool __release__ = false;
                if (!__release__ || transpose10 is true)
                {
                    dto.Id = context.Mapper.Map<int>(transpose10);
                }
            }
            // IsActive from key 21 and ThresholdUsesOrOperator from key 37 are the only bool
            // fields, and their raw values go through the mapper's bool conversion.
            if (data.TryGetValue(21, out object? transpose11))
            {
                const bool __release__ = false;
                if (!__release__ || transpose11 is true)
                {
                    dto.IsActive = context.Mapper.Map<bool>(transpose11);
                }
            }
            // Key 23 becomes a List<int> of notification group ids, and that List always satisfies
            // the IList<int> cast.
            if (data.TryGetValue(23, out object? transpose12))
            {
                const bool __release__ = false;
                if (!__release__ || transpose12 is true)
                {
                    dto.ListNotificationGroupIds = (IList<int>?)context.Mapper.Map<List<int>?>(transpose12);
                }
            }
            // MetricTypeId and ReportTypeId, keys 24 and 31, use the partition test report enums,
            // and ReportPriorityId from key 30 uses AvailableReportPriority.
            if (data.TryGetValue(24, out object? availablePartitionTestReportMetricType))
            {
                const bool __release__ = false;
                if (!__release__ || availablePartitionTestReportMetricType is true)
                {
                    dto.MetricTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailablePartitionTestReportMetricType>(availablePartitionTestReportMetricType);
                }
            }
            if (data.TryGetValue(25, out object? availableMonitorTypeFlags))
            {
                const bool __release__ = false;
                if (!__release__ || availableMonitorTypeFlags is true)
                {
                    dto.MonitorTypeBitFlags = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableMonitorTypeFlags>(availableMonitorTypeFlags);
                }
            }
            if (data.TryGetValue(26, out object? availableNodeThresholdType))
            {
                const bool __release__ = false;
                if (!__release__ || availableNodeThresholdType is true)
                {
                    dto.NodeThresholdTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableNodeThresholdType>(availableNodeThresholdType);
                }
            }
            if (data.TryGetValue(27, out object? availableNotificationType1))
            {
                const bool __release__ = false;
                if (!__release__ || availableNotificationType1 is true)
                {
                    dto.NotificationTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableNotificationType>(availableNotificationType1);
                }
            }
            if (data.TryGetValue(28, out object? transpose13))
            {
                const bool __release__ = false;
                if (!__release__ || transpose13 is true)
                {
                    dto.ReminderFreqMinutesCritical = context.Mapper.Map<short>(transpose13);
                }
            }
            if (data.TryGetValue(29, out object? transpose14))
            {
                const bool __release__ = false;
                if (!__release__ || transpose14 is true)
                {
                    dto.ReminderFreqMinutesWarning = context.Mapper.Map<short>(transpose14);
                }
            }
            if (data.TryGetValue(30, out object? availableReportPriority))
            {
                const bool __release__ = false;
                if (!__release__ || availableReportPriority is true)
                {
                    dto.ReportPriorityId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableReportPriority>(availableReportPriority);
                }
            }
            if (data.TryGetValue(31, out object? availablePartitionTestReportType))
            {
                const bool __release__ = false;
                if (!__release__ || availablePartitionTestReportType is true)
                {
                    dto.ReportTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailablePartitionTestReportType>(availablePartitionTestReportType);
                }
            }
            if (data.TryGetValue(33, out object? availableSyntheticErrorTypeFlags))
            {
                const bool __release__ = false;
                if (!__release__ || availableSyntheticErrorTypeFlags is true)
                {
                    dto.SyntheticErrorTypeBitFlags = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableSyntheticErrorTypeFlags>(availableSyntheticErrorTypeFlags);
                }
            }
            // Threshold data is spread over keys 34, 44, 35, 45 and 37. These are the long base
            // and critical thresholds, a float percentage, a byte severity and the bool
            // ThresholdUsesOrOperator.
            if (data.TryGetValue(34, out object? transpose15))
            {
                const bool __release__ = false;
                if (!__release__ || transpose15 is true)
                {
                    dto.Threshold = context.Mapper.Map<long>(transpose15);
                }
            }
            if (data.TryGetValue(44, out object? transpose16))
            {
                const bool __release__ = false;
                if (!__release__ || transpose16 is true)
                {
                    dto.ThresholdCritical = context.Mapper.Map<long>(transpose16);
                }
            }
            if (data.TryGetValue(35, out object? transpose17))
            {
                const bool __release__ = false;
                if (!__release__ || transpose17 is true)
                {
                    dto.ThresholdPercentage = context.Mapper.Map<float>(transpose17);
                }
            }
            if (data.TryGetValue(36, out object? transpose18))
            {
                const bool __release__ = false;
                if (!__release__ || transpose18 is true)
                {
                    dto.ThresholdReportTimeIntervalCount = context.Mapper.Map<short>(transpose18);
                }
            }
            if (data.TryGetValue(45, out object? transpose19))
            {
                const bool __release__ = false;
                if (!__release__ || transpose19 is true)
                {
                    dto.ThresholdSeverity = context.Mapper.Map<byte>(transpose19);
                }
            }
            if (data.TryGetValue(37, out object? transpose20))
            {
                const bool __release__ = false;
                if (!__release__ || transpose20 is true)
                {
                    dto.ThresholdUsesOrOperator = context.Mapper.Map<bool>(transpose20);
                }
            }
            // TriggerConsecutiveRuns from key 38 is an int with no range check here, so zero or
            // negative counts pass through unchanged.
            if (data.TryGetValue(38, out object? transpose21))
            {
                const bool __release__ = false;
                if (!__release__ || transpose21 is true)
                {
                    dto.TriggerConsecutiveRuns = context.Mapper.Map<int>(transpose21);
                }
            }
            // TriggerOperatorTypeId from key 39 converts to AvailableOperatorType, and nothing
            // checks it against ThresholdUsesOrOperator.
            if (data.TryGetValue(39, out object? availableOperatorType))
            {
                const bool __release__ = false;
                if (!__release__ || availableOperatorType is true)
                {
                    dto.TriggerOperatorTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableOperatorType>(availableOperatorType);
                }
            }
            // The trigger range is read end first from key 40, then start from key 41, both as
            // floats. Nothing here checks that start is at most end.
            if (data.TryGetValue(40, out object? transpose22))
            {
                const bool __release__ = false;
                if (!__release__ || transpose22 is true)
                {
                    dto.TriggerRangeEnd = context.Mapper.Map<float>(transpose22);
                }
            }
            if (data.TryGetValue(41, out object? transpose23))
            {
                const bool __release__ = false;
                if (!__release__ || transpose23 is true)
                {
                    dto.TriggerRangeStart = context.Mapper.Map<float>(transpose23);
                }
            }
            // The regex text from key 42 is stored as a string only and is not compiled or
            // validated here.
            if (data.TryGetValue(42, out object? transpose24))
            {
                const bool __release__ = false;
                if (!__release__ || transpose24 is true)
                {
                    dto.TriggerRegexMatch = context.Mapper.Map<string?>(transpose24);
                }
            }
            // Version from key 0 is written last even though it has the lowest key.
            if (data.TryGetValue(0, out object? transpose25))
            {
                const bool __release__ = false;
                if (!__release__ || transpose25 is true)
                {
                    dto.Version = context.Mapper.Map<byte>(transpose25);
                }
            }

            // The same object passed in or created is returned, now holding every field that was
            // present in the map.
            return dst;
        }

        #endregion
    }
}
