/*
 * Turns an int-keyed field dictionary into a feeder alert-group item, one optional key per
 * property. Each present key is handled in one of three ways. Numbers go through System.Convert
 * into the property's width. Strings and booleans are cast straight from the boxed value.
 * Enum-typed and list properties go back through context.Mapper, so the enum and collection maps
 * set up on the same mapper decide those values. Keys not checked here, such as 12, 22 or 32, are
 * ignored. Absent keys leave the destination untouched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using AutoMapper;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using ENs = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using DTOs = MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;


namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
  public class FeederAlertGroupItemConverter : ITypeConverter<IDictionary<int, object>, IFeederAlertGroupItem>
  {
     /// <summary>
     /// Holds the scope passed to the constructor. New destinations are resolved from it when
     /// AutoMapper passes none.
     /// </summary>
     private ILifetimeScope _globalScope = null;

    public FeederAlertGroupItemConverter(ILifetimeScope globalScope)
    {
      _globalScope = globalScope;
    }

    public IFeederAlertGroupItem Convert(IDictionary<int, object> src, IFeederAlertGroupItem dst, ResolutionContext context)
    {
      // A null destination means AutoMapper wants a new object, so one is resolved from the
      // container. A non-null one is overwritten field by field.
      dst = dst ?? _globalScope.Resolve<IFeederAlertGroupItem>();

      // Assignments go through the mutable interface. An instance that lacks it makes this cast
      // throw InvalidCastException.
      var dstMutable = ((IFeederAlertGroupItemMutable)dst);

      // Convert.ToInt32 returns 0 for a null value and rounds fractional input to the nearest even
      // number, so 2.5 gives 2 and 3.5 gives 4. Values outside the Int32 range throw
      // OverflowException.
      if(src.TryGetValue(1, out var alertGroupIdValue))
        dstMutable.AlertGroupId = System.Convert.ToInt32(alertGroupIdValue);

      // The raw value is passed as-is to AutoMapper. How an integer becomes this flags enum
      // depends on the maps configured for it.
      if(src.TryGetValue(3, out var alertGroupItemBitFlagsValue))
        dstMutable.AlertGroupItemBitFlags= context.Mapper.Map<ENs.AvailableAlertGroupItemFlags>(alertGroupItemBitFlagsValue);

      if(src.TryGetValue(4, out var alertSubtypeIdValue))
        dstMutable.AlertSubtypeId = context.Mapper.Map<ENs.AvailableAlertSubtype>(alertSubtypeIdValue);

      if(src.TryGetValue(5, out var alertTriggerLevelIdValue))
        dstMutable.AlertTriggerLevelId = context.Mapper.Map<ENs.AvailableAlertTriggerLevel>(alertTriggerLevelIdValue);

      if(src.TryGetValue(6, out var alertTriggerTypeIdValue))
        dstMutable.AlertTriggerTypeId = context.Mapper.Map<ENs.AvailableAlertTriggerType>(alertTriggerTypeIdValue);

      if(src.TryGetValue(7, out var alertTypeIdValue))
        dstMutable.AlertTypeId = context.Mapper.Map<ENs.AvailableAlertType>(alertTypeIdValue);

      if(src.TryGetValue(8, out var associatedObjectIdValue))
        dstMutable.AssociatedObjectId = System.Convert.ToInt32(associatedObjectIdValue);

      // The value must be a 64-bit ToBinary form. FromBinary keeps both the Kind and the ticks.
      if(src.TryGetValue(9, out var changeDateValue))
        dstMutable.ChangeDate = DateTime.FromBinary(System.Convert.ToInt64(changeDateValue));

      // ToByte accepts only 0 to 255. A value such as 300 throws OverflowException instead of
      // wrapping.
      if(src.TryGetValue(10, out var dataTypeIdForSerializationValue))
        dstMutable.DataTypeIdForSerialization = System.Convert.ToByte(dataTypeIdForSerializationValue);

      // ToSingle narrows any double to float precision, so small differences beyond about seven
      // significant digits are lost.
      if(src.TryGetValue(11, out var dataTypeModifierValue))
        dstMutable.DataTypeModifier = System.Convert.ToSingle(dataTypeModifierValue);

      // A direct cast accepts null and strings only. Any other boxed type throws
      // InvalidCastException.
      if(src.TryGetValue(13, out var dnsNameFilterValue))
        dstMutable.DnsNameFilter = (string)dnsNameFilterValue;

      if(src.TryGetValue(14, out var dnsRecordTypeIdValue))
        dstMutable.DnsRecordTypeId = context.Mapper.Map<ENs.AvailableDnsTraceType>(dnsRecordTypeIdValue);

      if(src.TryGetValue(15, out var dnsTtlValue))
        dstMutable.DnsTtl = System.Convert.ToInt64(dnsTtlValue);

      if(src.TryGetValue(16, out var endpointNotificationTypeIdValue))
        dstMutable.EndpointNotificationTypeId = context.Mapper.Map<ENs.AvailableNotificationType>(endpointNotificationTypeIdValue);

      if(src.TryGetValue(17, out var filterTypeValue))
        dstMutable.FilterType = context.Mapper.Map<ENs.AvailableAlertGroupItemFilterType>(filterTypeValue);

      if(src.TryGetValue(18, out var filterTypeValue_1))
        dstMutable.FilterTypeValue = (string)filterTypeValue_1;

      // The Int16 conversion throws OverflowException above 32767. For example, 40000 fails
      // instead of truncating.
      if(src.TryGetValue(19, out var historicalReportTimeIntervalCountValue))
        dstMutable.HistoricalReportTimeIntervalCount = System.Convert.ToInt16(historicalReportTimeIntervalCountValue);

      if(src.TryGetValue(20, out var idValue))
        dstMutable.Id = System.Convert.ToInt32(idValue);

      // Unboxing needs an actual boxed bool. A null value throws NullReferenceException, and a
      // number such as 1 throws InvalidCastException.
      if(src.TryGetValue(21, out var isActiveValue))
        dstMutable.IsActive = (bool)isActiveValue;

      if(src.TryGetValue(23, out var listNotificationGroupIdsValue))
      {
        // Each element is converted with ToInt32, which accepts any numeric width that comes back
        // from deserialization. Select is lazy, so the conversions, and any OverflowException,
        // happen while the mapper enumerates the sequence.
        var val = ((IList<object>)listNotificationGroupIdsValue).Cast<Object>().Select(c => System.Convert.ToInt32(c));

        // The mapper turns the lazy sequence into a concrete List<Int32> before it is assigned.
        dstMutable.ListNotificationGroupIds = context.Mapper.Map<List<Int32>>(val);
      }

      if(src.TryGetValue(24, out var metricTypeIdValue))
        dstMutable.MetricTypeId = context.Mapper.Map<ENs.AvailablePartitionTestReportMetricType>(metricTypeIdValue);

      if(src.TryGetValue(25, out var monitorTypeBitFlagsValue))
        dstMutable.MonitorTypeBitFlags= context.Mapper.Map<ENs.AvailableMonitorTypeFlags>(monitorTypeBitFlagsValue);

      if(src.TryGetValue(26, out var nodeThresholdTypeIdValue))
        dstMutable.NodeThresholdTypeId = context.Mapper.Map<ENs.AvailableNodeThresholdType>(nodeThresholdTypeIdValue);

      if(src.TryGetValue(27, out var notificationTypeIdValue))
        dstMutable.NotificationTypeId = context.Mapper.Map<ENs.AvailableNotificationType>(notificationTypeIdValue);

      if(src.TryGetValue(28, out var reminderFreqMinutesCriticalValue))
        dstMutable.ReminderFreqMinutesCritical = System.Convert.ToInt16(reminderFreqMinutesCriticalValue);

      if(src.TryGetValue(29, out var reminderFreqMinutesWarningValue))
        dstMutable.ReminderFreqMinutesWarning = System.Convert.ToInt16(reminderFreqMinutesWarningValue);

      if(src.TryGetValue(30, out var reportPriorityIdValue))
        dstMutable.ReportPriorityId = context.Mapper.Map<ENs.AvailableReportPriority>(reportPriorityIdValue);

      if(src.TryGetValue(31, out var reportTypeIdValue))
        dstMutable.ReportTypeId = context.Mapper.Map<ENs.AvailablePartitionTestReportType>(reportTypeIdValue);

      if(src.TryGetValue(33, out var syntheticErrorTypeBitFlagsValue))
        dstMutable.SyntheticErrorTypeBitFlags= context.Mapper.Map<ENs.AvailableSyntheticErrorTypeFlags>(syntheticErrorTypeBitFlagsValue);

      if(src.TryGetValue(34, out var thresholdValue))
        dstMutable.Threshold = System.Convert.ToInt64(thresholdValue);

      if(src.TryGetValue(35, out var thresholdPercentageValue))
        dstMutable.ThresholdPercentage = System.Convert.ToSingle(thresholdPercentageValue);

      if(src.TryGetValue(36, out var thresholdReportTimeIntervalCountValue))
        dstMutable.ThresholdReportTimeIntervalCount = System.Convert.ToInt16(thresholdReportTimeIntervalCountValue);

      if(src.TryGetValue(37, out var thresholdUsesOrOperatorValue))
        dstMutable.ThresholdUsesOrOperator = (bool)thresholdUsesOrOperatorValue;

      if(src.TryGetValue(38, out var triggerConsecutiveRunsValue))
        dstMutable.TriggerConsecutiveRuns = System.Convert.ToInt32(triggerConsecutiveRunsValue);

      if(src.TryGetValue(39, out var triggerOperatorTypeIdValue))
        dstMutable.TriggerOperatorTypeId = context.Mapper.Map<ENs.AvailableOperatorType>(triggerOperatorTypeIdValue);

      if(src.TryGetValue(40, out var triggerRangeEndValue))
        dstMutable.TriggerRangeEnd = System.Convert.ToSingle(triggerRangeEndValue);

      if(src.TryGetValue(41, out var triggerRangeStartValue))
        dstMutable.TriggerRangeStart = System.Convert.ToSingle(triggerRangeStartValue);

      if(src.TryGetValue(42, out var triggerRegexMatchValue))
        dstMutable.TriggerRegexMatch = (string)triggerRegexMatchValue;

      // The same instance is returned, whether it was passed in or newly resolved, so the caller's
      // object carries every field that was set.
      return dst;
    }
  }
}
