using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    /// <summary>
    /// Template that defines settings for requested Reports in Light Mode
    /// </summary>
    [Table("light_custom_report_template")]
    public class LightCustomReportTemplate : IDataObject, IChangeAndCreateDate
    {
        #region mapping

        /// <summary>
        /// The key is a long, and ChangeLogId below returns it without any widening.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        [Column("name")]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so a template can exist without a localized name.
        /// </summary>
        [Column("name_string_key_id")]
        public int? NameStringKeyId { get; set; }

        /// <summary>
        /// Nullable, so a template may not be bound to any object type.
        /// </summary>
        [Column("object_type_id")]
        public byte? ObjectTypeId { get; set; }

        /// <summary>
        /// Foreign Key Id for the object this template supports. May be null for templates that can run
        /// for an undefined object types (combined KPIs, for example)
        /// </summary>
        [Column("object_id")]
        public int? ObjectId { get; set; }

        /// <summary>
        /// <see cref="TestType" />
        /// </summary>
        [Column("test_type_display_id")]
        public byte? DisplayTestTypeId { get; set; }

        /// <summary>
        /// <see cref="CustomReportTemplateEnhancementRelation"/>
        /// </summary>
        [Column("feature_flags")]
        public int? FeatureBitFlags { get; set; }

        /// <summary>
        /// When a Template address object types that are associated to a Customer (not null) denotes
        /// whether the Template is enabled for use
        /// </summary>
        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// See <see cref="CustomReportRequest.ReportLevel" />
        /// </summary>
        [Column("report_level_id")]
        public byte ReportLevelId { get; set; }

        /// <summary>
        /// Denotes if a Report Template is used to generate Partition level reports
        /// to be used In Summary reports (different contents than Child Summary reports)
        /// </summary>
        [Column("partition_report_type_id")]
        public byte? PartitionReportTypeId { get; set; }

        /// <summary>
        /// See <see cref="CustomReportRequest.ReportType" />
        /// </summary>
        [Column("report_type_id")]
        public byte ReportTypeId { get; set; }

        /// <summary>
        /// Flags enum for possible UI enhancements
        /// see <see cref="CustomReportRequest.TemplateType" />
        /// </summary>
        [Column("template_bit_flags")]
        public int? TemplateBitFlags { get; set; }

        /// <summary>
        /// Number of buckets to use in histogram
        /// </summary>
        [Column("histogram_intervals")]
        public short? HistogramIntervals { get; set; }    

        /// <summary>
        /// If there is a TestDataHistogram, this determines whether we try to plot the Histogram. If
        /// false, the Histogram data stays available in the Report for a custom use.
        /// </summary>
        [Column("is_chartable")]
        public bool IsChartable { get; set; }

        /// <summary>
        /// Nullable, and declared with set before get, which has no effect on mapping.
        /// </summary>
        [Column("histogram_interval_size")]
        public int? HistogramIntervalSize { set; get; }

        /// <summary>
        /// Required as a byte, so every template must carry an aggregation id.
        /// </summary>
        [Column("report_aggregation_id")]
        public byte ReportAggregationId { get; set; }

        /// <summary>
        /// Holds the query as JSON text, which is stored without being parsed here.
        /// </summary>
        [Column("json_query")]
        public string JsonQuery { get; set; }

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
