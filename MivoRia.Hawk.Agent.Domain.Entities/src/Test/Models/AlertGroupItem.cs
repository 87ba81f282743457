/*
 * Holds one alert group item as a plain data store: the item's id, alert type, subtype, trigger
 * level and trigger type, the object it is tied to, its filter and metric, its operator and regex
 * trigger, and whether it is active. A second block implements IAlertGroupItemMutable explicitly.
 * Each of those members reads and writes the public property of the same name, so a value assigned
 * through the interface is the value later read from the class, and the two views always stay in
 * step. No member validates, converts or orders anything, so the properties can be set in any
 * order.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    /// <summary>
    /// No constructor assigns anything. The ints and enums start at zero, IsActive starts at false,
    /// and both strings start at null until they are assigned.
    /// </summary>
    internal class AlertGroupItem : IAlertGroupItem, IAlertGroupItemMutable
    {
        #region Public Properties

        /// <summary>size=0x4
        ///  type=int
        ///  offset=0x0</summary>
        public AvailableAlertGroupItemFlags AlertGroupItemBitFlags { get; set; }

        /// <summary>size=0x4
        ///  type=AlertSubtypeId|int
        ///  offset=0x4</summary>
        public AvailableAlertSubtype AlertSubtypeId { get; set; }

        /// <summary>size=0x4
        ///  type=AlertTriggerLevelId|int
        ///  offset=0x8</summary>
        public AvailableAlertTriggerLevel AlertTriggerLevelId { get; set; }

        /// <summary>size=0x4
        ///  type=AlertTriggerTypeId|int
        ///  offset=0xc</summary>
        public AvailableAlertTriggerType AlertTriggerTypeId { get; set; }

        /// <summary>size=0x4
        ///  type=AlertTypeId|int
        ///  offset=0x10</summary>
        public AvailableAlertType AlertTypeId { get; set; }

        /// <summary>size=0x4
        ///  type=int
        ///  offset=0x14</summary>
        public int AssociatedObjectId { get; set; }

        /// <summary>size=0x4
        ///  type=FilterType|int
        ///  offset=0x18</summary>
        public AvailableAlertGroupItemFilterType FilterType { get; set; }

        /// <summary>size=0x4
        ///  type=string
        ///  offset=0x20</summary>
        public string FilterTypeValue { get; set; }

        /// <summary>size=0x4
        ///  type=int
        ///  offset=0x0</summary>
        public int Id { get; set; }

        /// <summary>size=0x4
        ///  type=int
        ///  offset=0xf</summary>
        public bool IsActive { get; set; }

        /// <summary>size=0x4
        ///  type=MetricTypeId|int
        ///  offset=0x1c</summary>
        public AvailablePartitionTestReportMetricType MetricTypeId { get; set; }

        /// <summary>size=0x4
        ///  type=ShortErrorTypeString|int
        ///  offset=0x28</summary>
        public AvailableSyntheticErrorTypeFlags SyntheticErrorTypeBitFlags { get; set; }

        /// <summary>size=0x4
        ///  type=TriggerOperatorTypeId|int
        ///  offset=0x2c</summary>
        public AvailableOperatorType TriggerOperatorTypeId { get; set; }

        /// <summary>size=0x4
        ///  type=TriggerRegexMatch|string
        ///  offset=0x24</summary>
        public string TriggerRegexMatch { get; set; }

        #endregion Public Properties
        #region Explicit Interface Properties

        /// <summary>
        /// Explicit members can only be reached through an IAlertGroupItemMutable reference. The
        /// getter and setter pass straight through to the public auto-property, so there is one
        /// stored value, not two.
        /// </summary>
        AvailableAlertGroupItemFlags IAlertGroupItemMutable.AlertGroupItemBitFlags
        {
            get { return AlertGroupItemBitFlags; }
            set { AlertGroupItemBitFlags = value; }
        }

        AvailableAlertSubtype IAlertGroupItemMutable.AlertSubtypeId
        {
            get { return AlertSubtypeId; }
            set { AlertSubtypeId = value; }
        }

        AvailableAlertTriggerLevel IAlertGroupItemMutable.AlertTriggerLevelId
        {
            get { return AlertTriggerLevelId; }
            set { AlertTriggerLevelId = value; }
        }

        AvailableAlertTriggerType IAlertGroupItemMutable.AlertTriggerTypeId
        {
            get { return AlertTriggerTypeId; }
            set { AlertTriggerTypeId = value; }
        }

        AvailableAlertType IAlertGroupItemMutable.AlertTypeId
        {
            get { return AlertTypeId; }
            set { AlertTypeId = value; }
        }

        /// <summary>
        /// The number is stored as given and defaults to zero. Nothing here checks that it refers
        /// to an existing object.
        /// </summary>
        int IAlertGroupItemMutable.AssociatedObjectId
        {
            get { return AssociatedObjectId; }
            set { AssociatedObjectId = value; }
        }

        AvailableAlertGroupItemFilterType IAlertGroupItemMutable.FilterType
        {
            get { return FilterType; }
            set { FilterType = value; }
        }

        /// <summary>
        /// Null and empty strings are stored unchanged, and nothing here trims or parses the value.
        /// </summary>
        string IAlertGroupItemMutable.FilterTypeValue
        {
            get { return FilterTypeValue; }
            set { FilterTypeValue = value; }
        }

        /// <summary>
        /// Writing Id through the interface replaces the same value that the public Id returns.
        /// </summary>
        int IAlertGroupItemMutable.Id
        {
            get { return Id; }
            set { Id = value; }
        }

        /// <summary>
        /// A new item reads as inactive until something sets this to true.
        /// </summary>
        bool IAlertGroupItemMutable.IsActive
        {
            get { return IsActive; }
            set { IsActive = value; }
        }

        AvailablePartitionTestReportMetricType IAlertGroupItemMutable.MetricTypeId
        {
            get { return MetricTypeId; }
            set { MetricTypeId = value; }
        }

        /// <summary>
        /// Any integer cast to the enum is accepted, and neither accessor checks its range.
        /// </summary>
        AvailableSyntheticErrorTypeFlags IAlertGroupItemMutable.SyntheticErrorTypeBitFlags
        {
            get { return SyntheticErrorTypeBitFlags; }
            set { SyntheticErrorTypeBitFlags = value; }
        }

        AvailableOperatorType IAlertGroupItemMutable.TriggerOperatorTypeId
        {
            get { return TriggerOperatorTypeId; }
            set { TriggerOperatorTypeId = value; }
        }

        /// <summary>
        /// The text is stored as it is. It is not compiled or checked as a pattern when assigned,
        /// so a malformed expression is accepted here.
        /// </summary>
        string IAlertGroupItemMutable.TriggerRegexMatch
        {
            get { return TriggerRegexMatch; }
            set { TriggerRegexMatch = value; }
        }

        #endregion Explicit Interface Properties
    }
}
