/*
 * Describes one alert group item attached to a webhook, with ids, flags, a trigger operator and an
 * optional numeric trigger range. Several field types differ from TestInfoAlertGroupItem's, such
 * as long flags and a long subtype id, so values do not move between the two without conversion.
 * Properties stay at their defaults until the constructor or a caller sets them.
 */
namespace MivoRia.Agent.Monitor.Domain.Entities
{
    public class TestInfoWebhookAlertGroupItem
    {
        public TestInfoWebhookAlertGroupItem ()
        {
        }
        
        /// <summary>
        /// Here alertTriggerLevelId goes to AlertTriggerLevelId, whereas TestInfoAlertGroupItem
        /// stores the level in AlertTriggerTypeLevel.
        /// </summary>
        public TestInfoWebhookAlertGroupItem (long alertGroupItemBitFlags, long alertSubtypeId, int alertTriggerLevelId, 
            int alertTypeId, short alertTriggerTypeId, int associatedObjectId, int filterType, int id, bool isActive, short metricTypeId,
            int triggerOperatorTypeId, float? triggerRangeStart, float? triggerRangeEnd)
        {
            this.AlertGroupItemBitFlags = alertGroupItemBitFlags;
            this.AlertSubtypeId = alertSubtypeId;
            this.AlertTriggerLevelId = alertTriggerLevelId;
            this.AlertTriggerTypeId = alertTriggerTypeId;
            this.AlertTypeId = alertTypeId;
            this.AssociatedObjectId = associatedObjectId;
            this.IsActive = isActive;
            this.MetricTypeId = metricTypeId;
            this.TriggerOperatorTypeId = triggerOperatorTypeId;
            this.TriggerRangeEnd = triggerRangeEnd;
            this.TriggerRangeStart = triggerRangeStart;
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
        /// Both bounds are nullable and copied as given, so either end of the range can be absent.
        /// </summary>
        public float? TriggerRangeEnd { get; set; }
        public float? TriggerRangeStart { get; set; }
    }
}
