/*
 * Carries one alert group item's settings as flat values: type, subtype, trigger level and trigger
 * type ids, the associated object and metric, monitor flags, a filter type and value, an active
 * switch, and a trigger given as an operator id with an optional regex match or numeric range. It
 * is held in the array of TestInfoAlert.
 */
namespace MivoRia.Agent.Monitor.Domain.Entities
{
    public class TestInfoAlertGroupItem
    {
        public TestInfoAlertGroupItem()
        {
        }

        /// <summary>
        /// Many parameters share a type (four Byte ids in a row, the two float? range ends), so a
        /// caller that swaps them still compiles; the parameter order also differs from the
        /// property order below.
        /// </summary>
        public TestInfoAlertGroupItem(int alertGroupItemBigFlags, Byte alertSubtypeId, Byte alertTriggerLevelId, Byte alertTypeId, Byte alertTriggerTypeId, int associatedObjectId, bool isActive, short metricTypeId, long monitorTypeBitFlags, byte filterType, string filterTypeValue,
            int id, int? syntheticErrorTypeBitFlags, byte triggerOperatorTypeId, string triggerRegexMatch, float? triggerRangeStart, float? triggerRangeEnd)
        {
            // The parameter alertGroupItemBigFlags feeds AlertGroupItemBitFlags, and
            // alertTriggerLevelId feeds AlertTriggerTypeLevel.
            AlertGroupItemBitFlags = alertGroupItemBigFlags;
            AlertSubtypeId = alertSubtypeId;
            AlertTypeId = alertTypeId;
            AlertTriggerTypeLevel = alertTriggerLevelId;
            AlertTriggerTypeId = alertTriggerTypeId;
            AssociatedObjectId = associatedObjectId;
            FilterType = filterType;
            FilterTypeValue = filterTypeValue;
            Id = id;
            IsActive = isActive;
            MetricTypeId = metricTypeId;
            MonitorTypeBitFlags = monitorTypeBitFlags;
            SyntheticErrorTypeBitFlags = syntheticErrorTypeBitFlags;
            TriggerOperatorTypeId = triggerOperatorTypeId;
            TriggerRangeEnd = triggerRangeEnd;
            TriggerRangeStart = triggerRangeStart;
            TriggerRegexMatch = triggerRegexMatch;
        }

        public int AlertGroupItemBitFlags { get; set; }
        public Byte AlertSubtypeId { get; set; }
        public Byte AlertTypeId { get; set; }
        public Byte AlertTriggerTypeLevel { get; set; }
        public Byte AlertTriggerTypeId { get; set; }
        public int AssociatedObjectId { get; set; }
        public short MetricTypeId { get; set; }
        public long MonitorTypeBitFlags { get; set; }
        public byte FilterType { get; set; }
        public string FilterTypeValue { get; set; }
        public int Id { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// This and the two trigger range ends are nullable, so null marks an absent value rather
        /// than 0.
        /// </summary>
        public int? SyntheticErrorTypeBitFlags { get; set; }
        public byte TriggerOperatorTypeId { get; set; }
        public float? TriggerRangeEnd { get; set; }
        public float? TriggerRangeStart { get; set; }
        public string TriggerRegexMatch { get; set; }
    }
}
