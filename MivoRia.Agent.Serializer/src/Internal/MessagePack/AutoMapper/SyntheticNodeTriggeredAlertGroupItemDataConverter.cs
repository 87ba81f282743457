/*
 * Rebuilds one triggered-alert group item from an integer-keyed map of boxed values. The item is
 * created by the factory when the caller supplies no destination. Every recognised key from 0 to
 * 15 is read on its own, converted through the AutoMapper context and written through the mutable
 * interface. Scalars such as ids, flags and the trigger value are converted directly. The host
 * failures at key 14 and the bottleneck list at key 9 are handed to the mapper as nested objects.
 */
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;
using System.Collections.Generic;
using System.Net;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

public class SyntheticNodeTriggeredAlertGroupItemDataConverter :
    ITypeConverter<object, ISyntheticNodeTriggeredAlertGroupItemData> {
    #region Properties

    protected IDtoEntityFactory Factory { get; }

    #endregion

    #region Constructor

    public SyntheticNodeTriggeredAlertGroupItemDataConverter(IDtoEntityFactory factory)
        => Factory = factory;

    #endregion

    public ISyntheticNodeTriggeredAlertGroupItemData Convert(object src, ISyntheticNodeTriggeredAlertGroupItemData dst,
        ResolutionContext context) {
        var source = (IDictionary<int, object>)src;

        // Only a null dst triggers creation; an existing item keeps any property whose key is
        // absent from the map.
        if (dst == null) dst = Factory.Create<ISyntheticNodeTriggeredAlertGroupItemData>();

        // Fails with InvalidCastException if the created or supplied object does not expose the
        // mutable setters.
        var dest = (ISyntheticNodeTriggeredAlertGroupItemDataMutable)dst;

        #region structMembers

        if (source.TryGetValue(6, out var xAlertGroupItemId)) {
            var tAlertGroupItemId = false;
            if (tAlertGroupItemId == false) dest.AlertGroupItemId = context.Mapper.Map<int>(xAlertGroupItemId);
        }

        // Key 15 fills the ushort subtype and key 4 the byte one; each is read only from its own
        // key, and neither is derived from the other.
        if (source.TryGetValue(15, out var xAlertSubTypeId)) {
            var tAlertSubTypeId = false;
            if (tAlertSubTypeId == false) dest.AlertSubTypeId = context.Mapper.Map<ushort>(xAlertSubTypeId);
        }

        if (source.TryGetValue(4, out var xAlertSubTypeIdOld)) {
            var tAlertSubTypeIdOld = false;
            if (tAlertSubTypeIdOld == false) dest.AlertSubTypeIdOld = context.Mapper.Map<byte>(xAlertSubTypeIdOld);
        }

        if (source.TryGetValue(3, out var xAlertTypeId)) {
            var tAlertTypeId = false;
            if (tAlertTypeId == false) dest.AlertTypeId = context.Mapper.Map<byte>(xAlertTypeId);
        }

        if (source.TryGetValue(8, out var xErrorAddress)) {
            var tErrorAddress = false;
            // Conversion from the stored value to IPAddress depends on the mapper having a mapping
            // for that type.
            if (tErrorAddress == false) dest.ErrorAddress = context.Mapper.Map<IPAddress>(xErrorAddress);
        }

        if (source.TryGetValue(13, out var xErrorCode)) {
            var tErrorCode = false;
            if (tErrorCode == false) dest.ErrorCode = context.Mapper.Map<ushort>(xErrorCode);
        }

        if (source.TryGetValue(10, out var xErrorKey)) {
            var tErrorKey = false;
            if (tErrorKey == false) dest.ErrorKey = context.Mapper.Map<string>(xErrorKey);
        }

        if (source.TryGetValue(11, out var xErrorValue)) {
            var tErrorValue = false;
            if (tErrorValue == false) dest.ErrorValue = context.Mapper.Map<string>(xErrorValue);
        }

        if (source.TryGetValue(2, out var xHasTriggerValue)) {
            var tHasTriggerValue = false;
            // Stored separately from TriggerValue at key 7, so a map may carry either one without
            // the other.
            if (tHasTriggerValue == false) dest.HasTriggerValue = context.Mapper.Map<bool>(xHasTriggerValue);
        }

        if (source.TryGetValue(14, out var xHostFailures)) {
            var tHostFailures = false;
            if (tHostFailures == false) dest.HostFailures = context.Mapper.Map<IHostFailureData>(xHostFailures);
        }

        if (source.TryGetValue(1, out var xIsCritical)) {
            var tIsCritical = false;
            if (tIsCritical == false) dest.IsCritical = context.Mapper.Map<bool>(xIsCritical);
        }

        if (source.TryGetValue(9, out var xListBottleneckData)) {
            var tListBottleneckData = false;
            // The mapper yields a List whose elements are
            // ISyntheticNodeTriggeredAlertBottleneckData, the type
            // SyntheticNodeTriggeredAlertBottleneckDataConverter produces. List implements IList,
            // so the cast holds.
            if (tListBottleneckData == false) dest.ListBottleneckData = (IList<ISyntheticNodeTriggeredAlertBottleneckData>)context.Mapper.Map<List<ISyntheticNodeTriggeredAlertBottleneckData>>(xListBottleneckData);
        }

        if (source.TryGetValue(5, out var xTransactionStepIndex)) {
            var tTransactionStepIndex = false;
            if (tTransactionStepIndex == false) dest.TransactionStepIndex = context.Mapper.Map<byte>(xTransactionStepIndex);
        }

        if (source.TryGetValue(12, out var xTransactionStepName)) {
            var tTransactionStepName = false;
            if (tTransactionStepName == false) dest.TransactionStepName = context.Mapper.Map<string>(xTransactionStepName);
        }

        if (source.TryGetValue(7, out var xTriggerValue)) {
            var tTriggerValue = false;
            // The stored number is converted to float by the mapper, so any numeric boxed type can
            // be accepted without an exact unbox.
            if (tTriggerValue == false) dest.TriggerValue = context.Mapper.Map<float>(xTriggerValue);
        }

        if (source.TryGetValue(0, out var xVersion)) {
            var tVersion = false;
            if (tVersion == false) dest.Version = context.Mapper.Map<byte>(xVersion);
        }

        #endregion

        return dst;
    }
}
