/*
 * Entity Framework mapping of light_custom_overview_report_template_field rows. Each row ties an
 * optional metric type id to a template by TemplateId, with change and create stamps for
 * IChangeAndCreateDate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("light_custom_overview_report_template_field")]
    public class LightCustomOverviewReportTemplateField : IDataObject, IChangeAndCreateDate
    {
        #region mapping
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }

        [Column("template_id")]
        public long TemplateId { get; set; }

        /// <summary>
        /// A nullable short, so a field row may exist with no metric type set.
        /// </summary>
        [Column("metric_type_id")]
        public short? MetricTypeId { get; set; }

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
            // The long Id is returned as is, with no widening.
            get
            {
                return Id;
            }
        }
    }
}
