/*
 * Maps a dashboard_widget_filter row, linking one filter type to a DashboardWidgetId. The keys are
 * kept as a single denormalized string, together with the audit columns. ChangeLogId returns the
 * long key unchanged.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("dashboard_widget_filter")]
    public class DashboardWidgetFilter : IDataObject, IChangeAndCreateDate
    {
        public long ChangeLogId => Id;

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public long Id { get; set; }
        [Column("dashboard_widget_id")]
        public long DashboardWidgetId { get; set; }
        [Column("filter_type_id")]
        public byte FilterTypeId { get; set; }
        /// <summary>
        /// The keys are stored and read as one opaque string. This class neither parses nor
        /// validates it.
        /// </summary>
        [Column("denormalized_keys")]
        public string DenormalizedKeys { get; set; }
        [Column("change_date")]
        public DateTime ChangeDate { get; set; }
        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }
        [Column("create_date")]
        public DateTime CreateDate { get; set; }
        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
