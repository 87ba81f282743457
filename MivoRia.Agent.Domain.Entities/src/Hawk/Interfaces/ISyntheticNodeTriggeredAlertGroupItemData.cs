/*
 * Describes one triggered alert group item: alert type and sub-type ids, error code, key, value
 * and address, host failures, bottleneck entries, a transaction step, a trigger value and a
 * critical flag, in read-only and settable forms.
 */
using System.Net;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces {
    public interface ISyntheticNodeTriggeredAlertGroupItemData {
        int AlertGroupItemId { get; }
        /// <summary>
        /// AlertSubTypeId is a ushort from 0 to 65,535 while AlertSubTypeIdOld is a byte from 0 to
        /// 255, so a sub-type id of 300 fits only the newer member.
        /// </summary>
        ushort AlertSubTypeId { get; }
        byte AlertSubTypeIdOld { get; }
        byte AlertTypeId { get; }
        IPAddress ErrorAddress { get; }
        ushort ErrorCode { get; }
        string ErrorKey { get; }
        string ErrorValue { get; }
        /// <summary>
        /// TriggerValue is a non-nullable float, so an absent value cannot show as null;
        /// HasTriggerValue is the separate bool kept beside it.
        /// </summary>
        bool HasTriggerValue { get; }
        IHostFailureData HostFailures { get; }
        bool IsCritical { get; }
        IReadOnlyList<ISyntheticNodeTriggeredAlertBottleneckData> ListBottleneckData { get; }
        /// <summary>
        /// TransactionStepIndex is a byte, so step indexes run from 0 to 255.
        /// </summary>
        byte TransactionStepIndex { get; }
        string TransactionStepName { get; }
        float TriggerValue { get; }
        byte Version { get; }
    }

    public interface ISyntheticNodeTriggeredAlertGroupItemDataMutable {
        int AlertGroupItemId { get; set; }
        ushort AlertSubTypeId { get; set; }
        byte AlertSubTypeIdOld { get; set; }
        byte AlertTypeId { get; set; }
        IPAddress ErrorAddress { get; set; }
        ushort ErrorCode { get; set; }
        string ErrorKey { get; set; }
        string ErrorValue { get; set; }
        bool HasTriggerValue { get; set; }
        IHostFailureData HostFailures { get; set; }
        bool IsCritical { get; set; }
        IList<ISyntheticNodeTriggeredAlertBottleneckData> ListBottleneckData { get; set; }
        byte TransactionStepIndex { get; set; }
        string TransactionStepName { get; set; }
        float TriggerValue { get; set; }
        byte Version { get; set; }
    }
}
