/*
 * An alert item held by TestInfoApiWebhook: each field is at least as wide as its counterpart in
 * TestInfoAlertGroupItem (long bit flags and subtype, int type ids), and it holds no filter value,
 * regex match, monitor flags or synthetic error flags.
 */
namespace MivoRia.Agent.Monitor.Domain.Entities
{
    public class TestInfoWebhookAlertGroupItem
    {
        public TestInfoWebhookAlertGroupItem()
        {
        }

        /// <summary>
        /// Parameter order differs from property order, and several neighbours share a type (the
        /// two float? range ends, several ints), so positional calls must match this list exactly.
        /// </summary>
        public TestInfoWebhookAlertGroupItem(
            long alertGroupItemBitFlags,
            long alertSubtypeId,
            int alertTriggerLevelId,
            int alertTypeId,
            short alertTriggerTypeId,
            int associatedObjectId,
            int filterType,
            int id,
            bool isActive,
            short metricTypeId,
            int triggerOperatorTypeId,
            float? triggerRangeStart,
            float? triggerRangeEnd)
        {
            AlertGroupItemBitFlags = alertGroupItemBitFlags;
            AlertSubtypeId = alertSubtypeId;
            AlertTriggerLevelId = alertTriggerLevelId;
            AlertTriggerTypeId = alertTriggerTypeId;
            AlertTypeId = alertTypeId;
            AssociatedObjectId = associatedObjectId;
            IsActive = isActive;
            MetricTypeId = metricTypeId;
            TriggerOperatorTypeId = triggerOperatorTypeId;
            TriggerRangeEnd = triggerRangeEnd;
            TriggerRangeStart = triggerRangeStart;
        }

        public long AlertGroupItemBitFlags { get; set; }
        public long AlertSubtypeId { get; set; }
        public int AlertTriggerLevelId { get; set; }
        public short AlertTriggerTypeId { get; set; }
        public int AlertTypeId { get; set; }
        public int AssociatedObjectId { get; set; }
        public bool IsActive { get; set; }
        public short MetricTypeId { get; set; }
        public int TriggerOperatorTypeId { get; set; }
        /// <summary>
        /// Null range ends mean no value was given, distinct from 0.
        /// </summary>
        public float? TriggerRangeEnd { get; set; }
        public float? TriggerRangeStart { get; set; }
    }
}
