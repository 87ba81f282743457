using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Defines fields that will be used in Light Mode reports
    /// </summary>
    [Table("light_custom_report_template_field")]
    public class LightCustomReportTemplateField : IDataObject, IChangeAndCreateDate
    {
        #region mapping

        /// <summary>
        /// The key is a long, and ChangeLogId below returns it without any widening.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        /// <summary>
        /// Points to the owning template.
        /// </summary>
        [Column("template_id")]
        public long TemplateId { get; set; }

        /// <summary>
        /// Denotes the <see cref="MonitorType" /> id for the Type that the <see cref="SystemMetricType" /> measured. This will only apply to
        /// tests that denote a Monitor Type. Can be empty for CustomTestData
        /// </summary>
        [Column("monitor_type_bit_flags")]
        public long MonitorTypeBitFlags { get; set; }

        /// <summary>
        /// See <see cref="LightCustomReportTemplateField.ReportMetricType" />. Nullable
        /// purely for graceful handling of removed enums.
        /// </summary>
        [Column("metric_type_id")]
        public short? MetricTypeId { get; set; }

        /// <summary>
        /// See <see cref="ItemDataViewData.DataType">
        /// Report data type</see>
        /// </summary>
        [Column("data_type_id")]
        public byte DataTypeId { get; set; }

        /// <summary>
        /// Percentage increase/decrease -used in context of threshold alerting
        /// </summary>
        [Column("data_type_modifier")]
        public float? DataTypeModifier { get; set; }

        /// <summary>
        /// CustomTestDataElementId and CustomTestDataElementKey are both optional, and both refer
        /// to a custom test data element.
        /// </summary>
        [Column("custom_test_data_element_id")]
        public int? CustomTestDataElementId { get; set; }

        [Column("custom_test_data_element_key")]
        public string CustomTestDataElementKey { get; set; }

        /// <summary>
        /// (single|bit flag). Assigns this item to be part of an item group united by a matching
        /// UoM that was not from a requested metrics list. As such, it will not aggregate into
        /// the column summary (cumulative metrics, eg average response time, would not be good to include in
        /// like summary columns)
        /// </summary>
        [Column("is_additional_summary")]
        public bool IsAdditionalSummary { get; set; }

        /// <summary>
        /// Base order display to Report Request objet
        /// </summary>
        [Column("order_number")]
        public byte OrderNumber { get; set; }

        /// <summary>
        /// Derivative Type (ie Difference or Sum of associated Monitor throughput
        /// type and data type) Desired result for denoted Results
        /// </summary>
        /// <remarks>For use only when column2Type == differential</remarks>
        [Column("derivative_type_id")]
        public byte? DerivativeTypeId { get; set; }

        /// <summary>
        /// Custom report request field flags
        /// </summary>
        [Column("field_bit_flags")]
        public int? FieldBitFlags { get; set; }

        /// <summary>
        /// <see cref="LightCustomReportTemplateField.DateType">Aggregation distinction of rate histogram column</see>
        /// </summary>
        [Column("rate_histogram_data_type_id")]
        public byte? HistogramDataTypeId { get; set; }

        /// <summary>
        /// The change and create columns below follow the same pattern as the other tracked
        /// entities.
        /// </summary>
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
        #endregion

        /// <summary>
        /// Use to record account info changes.
        /// </summary>
        public long ChangeLogId
        {
            get
            {
                return Id;
            }
        }
    }
}
