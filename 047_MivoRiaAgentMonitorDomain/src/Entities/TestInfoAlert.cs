/*
 * Holds alert settings for a test: a set of alert group items plus ping values, where each item
 * carries type ids, flags, filter and trigger settings. Both classes have a parameterless
 * constructor for filling properties one by one, and a full constructor that assigns the
 * properties directly from its arguments.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Domain.Entities
{
    public class TestInfoAlert
    {
        public TestInfoAlert ()
        {
        }
        
        public TestInfoAlert (List<TestInfoAlertGroupItem> alertGroupItems, string pingOverride, short pingAttempts, short pingBufferSize)
        {
            // ToArray takes a snapshot, so later changes to the caller's list do not reach
            // AlertGroupItems; a null list throws NullReferenceException here.
            this.AlertGroupItems = alertGroupItems.ToArray();
            this.PingOverride = pingOverride;
            this.PingAttempts = pingAttempts;
            this.PingBufferSize = pingBufferSize;
        }
        
        public TestInfoAlertGroupItem[] AlertGroupItems { get; set; }
        public string PingOverride { get; set; }
        public short PingAttempts { get; set; }
        public short PingBufferSize { get; set; }
    }
    
    public class TestInfoAlertGroupItem
    {
        public TestInfoAlertGroupItem ()
        {
        }
        
        /// <summary>
        /// The parameter alertGroupItemBigFlags feeds AlertGroupItemBitFlags, and
        /// alertTriggerLevelId feeds AlertTriggerTypeLevel. Parameter order differs from assignment
        /// order, so match arguments by name when calling.
        /// </summary>
        public TestInfoAlertGroupItem (int alertGroupItemBigFlags, byte alertSubtypeId, byte alertTriggerLevelId, 
            byte alertTypeId, byte alertTriggerTypeId, int associatedObjectId, bool isActive, short metricTypeId, 
            long monitorTypeBitFlags, byte filterType, string filterTypeValue, int id, int? syntheticErrorTypeBitFlags,
            byte triggerOperatorTypeId, string triggerRegexMatch, float? triggerRangeStart, float? triggerRangeEnd)
        {
            this.AlertGroupItemBitFlags = alertGroupItemBigFlags;
            this.AlertSubtypeId = alertSubtypeId;
            this.AlertTypeId = alertTypeId;
            this.AlertTriggerTypeLevel = alertTriggerLevelId;
            this.AlertTriggerTypeId = alertTriggerTypeId;
            this.AssociatedObjectId = associatedObjectId;
            this.FilterType = filterType;
            this.FilterTypeValue = filterTypeValue;
            this.Id = id;
            this.IsActive = isActive;
            this.MetricTypeId = metricTypeId;
            this.MonitorTypeBitFlags = monitorTypeBitFlags;
            this.SyntheticErrorTypeBitFlags = syntheticErrorTypeBitFlags;
            this.TriggerOperatorTypeId = triggerOperatorTypeId;
            this.TriggerRangeEnd = triggerRangeEnd;
            this.TriggerRangeStart = triggerRangeStart;
            this.TriggerRegexMatch = triggerRegexMatch;
        }

        public int AlertGroupItemBitFlags { get; set; }
        public byte AlertSubtypeId { get; set; }
        public byte AlertTypeId { get; set; }
        public byte AlertTriggerTypeLevel { get; set; }
        public byte AlertTriggerTypeId { get; set; }
        public int AssociatedObjectId { get; set; }
        public short MetricTypeId { get; set; }
        public long MonitorTypeBitFlags { get; set; }
        public byte FilterType { get; set; }
        public string FilterTypeValue { get; set; }
        public int Id { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// The nullable values below are copied as given; null is kept rather than replaced with a
        /// default.
        /// </summary>
        public int? SyntheticErrorTypeBitFlags { get; set; }
        public byte TriggerOperatorTypeId { get; set; }
        public float? TriggerRangeEnd { get; set; }
        public float? TriggerRangeStart { get; set; }
        public string TriggerRegexMatch { get; set; }
    }
}
