/*
 * Mutable alert group item that implements both IAlertGroupItem and IAlertGroupItemMutable. Its
 * public auto-properties hold the state, and the explicit IAlertGroupItemMutable members read and
 * write those same properties. A change made through the mutable interface therefore shows through
 * the class and any other view of it. AlertCompatibilityItemModel carries the same fields as plain
 * numbers and strings.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class AlertGroupItem :
        IAlertGroupItem
      , IAlertGroupItemMutable
    {
        /// <summary>
        /// A flags enumeration here, while both compatibility item models hold this value as a
        /// plain int.
        /// </summary>
        public AvailableAlertGroupItemFlags AlertGroupItemBitFlags { get; set; }
        public AvailableAlertSubtype AlertSubtypeId { get; set; }
        public AvailableAlertTriggerLevel AlertTriggerLevelId { get; set; }
        public AvailableAlertTriggerType AlertTriggerTypeId { get; set; }
        public AvailableAlertType AlertTypeId { get; set; }
        public int AssociatedObjectId { get; set; }
        /// <summary>
        /// AlertCompatibilityItemModel keeps FilterType as a byte and FilterTypeValue as a string,
        /// and SummaryAlertCompatibilityItemModel has neither field.
        /// </summary>
        public AvailableAlertGroupItemFilterType FilterType { get; set; }
        public string FilterTypeValue { get; set; }
        public int Id { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Both compatibility item models store this metric type as a short.
        /// </summary>
        public AvailablePartitionTestReportMetricType MetricTypeId { get; set; }
        /// <summary>
        /// Nullable, so having no flags set is kept apart from a zero value; the summary
        /// compatibility model has no such field.
        /// </summary>
        public AvailableSyntheticErrorTypeFlags? SyntheticErrorTypeBitFlags { get; set; }
        public AvailableOperatorType TriggerOperatorTypeId { get; set; }
        /// <summary>
        /// Both range bounds are optional, and nothing here checks that the start is not above the
        /// end.
        /// </summary>
        public float? TriggerRangeEnd { get; set; }
        public float? TriggerRangeStart { get; set; }
        public string TriggerRegexMatch { get; set; }

        #region IAlertGroupItem Explicit Implementation
        /// <summary>
        /// Each explicit member forwards to the matching public property, so there is one stored
        /// value per field, whichever path sets it.
        /// </summary>
        AvailableAlertGroupItemFlags IAlertGroupItemMutable.AlertGroupItemBitFlags { get => this.AlertGroupItemBitFlags; set => this.AlertGroupItemBitFlags = value; }
        AvailableAlertSubtype IAlertGroupItemMutable.AlertSubtypeId { get => this.AlertSubtypeId; set => this.AlertSubtypeId = value; }
        AvailableAlertTriggerLevel IAlertGroupItemMutable.AlertTriggerLevelId { get => this.AlertTriggerLevelId; set => this.AlertTriggerLevelId = value; }
        AvailableAlertTriggerType IAlertGroupItemMutable.AlertTriggerTypeId { get => this.AlertTriggerTypeId; set => this.AlertTriggerTypeId = value; }
        AvailableAlertType IAlertGroupItemMutable.AlertTypeId { get => this.AlertTypeId; set => this.AlertTypeId = value; }
        int IAlertGroupItemMutable.AssociatedObjectId { get => this.AssociatedObjectId; set => this.AssociatedObjectId = value; }
        AvailableAlertGroupItemFilterType IAlertGroupItemMutable.FilterType { get => this.FilterType; set => this.FilterType = value; }
        string IAlertGroupItemMutable.FilterTypeValue { get => this.FilterTypeValue; set => this.FilterTypeValue = value; }
        int IAlertGroupItemMutable.Id { get => this.Id; set => this.Id = value; }
        bool IAlertGroupItemMutable.IsActive { get => this.IsActive; set => this.IsActive = value; }
        AvailablePartitionTestReportMetricType IAlertGroupItemMutable.MetricTypeId { get => this.MetricTypeId; set => this.MetricTypeId = value; }
        AvailableSyntheticErrorTypeFlags? IAlertGroupItemMutable.SyntheticErrorTypeBitFlags { get => this.SyntheticErrorTypeBitFlags; set => this.SyntheticErrorTypeBitFlags = value; }
        AvailableOperatorType IAlertGroupItemMutable.TriggerOperatorTypeId { get => this.TriggerOperatorTypeId; set => this.TriggerOperatorTypeId = value; }
        string IAlertGroupItemMutable.TriggerRegexMatch { get => this.TriggerRegexMatch; set => this.TriggerRegexMatch = value; }
        float? IAlertGroupItemMutable.TriggerRangeEnd { get => this.TriggerRangeEnd; set => this.TriggerRangeEnd = value; }
        float? IAlertGroupItemMutable.TriggerRangeStart { get => this.TriggerRangeStart; set => this.TriggerRangeStart = value; }
        #endregion IAlertGroupItem Explicit Implementation
    }
}
