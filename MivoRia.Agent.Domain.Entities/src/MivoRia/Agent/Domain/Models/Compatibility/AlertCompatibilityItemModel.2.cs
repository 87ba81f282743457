/*
 * Holds one alert group item as plain numbers and strings, with the same property names as
 * AlertGroupItem but byte, short and int values where that class uses enumerations. The internal
 * setters let only this assembly and its friend assemblies fill it in, so other code can only read
 * it.
 */
namespace MivoRia.Agent.Domain.Models.Compatibility
{
    public class AlertCompatibilityItemModel
    {
        public int AlertGroupItemBitFlags { get; internal set; }

        public byte AlertSubtypeId { get; internal set; }

        public byte AlertTriggerLevelId { get; internal set; }

        public byte AlertTypeId { get; internal set; }

        public byte AlertTriggerTypeId { get; internal set; }

        public int AssociatedObjectId { get; internal set; }

        public byte FilterType { get; internal set; }

        public string FilterTypeValue { get; internal set; }

        public int Id { get; internal set; }

        public bool IsActive { get; internal set; }

        public short MetricTypeId { get; internal set; }

        /// <summary>
        /// Nullable, so an unset flag value stays distinct from zero.
        /// </summary>
        public int? SyntheticErrorTypeBitFlags { get; internal set; }

        public byte TriggerOperatorTypeId { get; internal set; }

        public float? TriggerRangeStart { get; internal set; }

        public float? TriggerRangeEnd { get; internal set; }

        public string TriggerRegexMatch { get; internal set; }
    }
}
